using System.Collections.Generic;
using Microsoft.Win32;

namespace MessageObject.Bizlogic
{
    /// <summary>
    /// IE security settings of the trusted-sites zone.
    /// </summary>
    public class IESafeSet
    {
        /// <summary>
        /// IE reads a URL action value of 0 as enable and 3 as disable; 1 would mean prompt.
        /// </summary>
        private const int Enable = 0;
        /// <summary>
        /// Hence action 2500 given Disable turns protected mode off.
        /// </summary>
        private const int Disable = 3;

        /// <summary>
        /// Each setting's URL action and the value it is given.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, int>> actions = new Dictionary<string, KeyValuePair<string, int>>
        {
            { "XAML浏览器应用程序", new KeyValuePair<string, int>("2400", Enable) },
            { "ActiveX控件自动提示", new KeyValuePair<string, int>("2201", Enable) },
            { "对标记为可安全执行脚本的ActiveX控件执行脚本", new KeyValuePair<string, int>("1405", Enable) },
            { "对未标记为可安全执行脚本的ActiveX控件初始化并执行脚本", new KeyValuePair<string, int>("1201", Enable) },
            { "下载未签名的ActiveX控件", new KeyValuePair<string, int>("1004", Enable) },
            { "下载已签名的ActiveX控件", new KeyValuePair<string, int>("1001", Enable) },
            { "允许Scriptlet", new KeyValuePair<string, int>("1209", Enable) },
            { "允许运行以前未使用的ActiveX控件而不提示", new KeyValuePair<string, int>("1208", Enable) },
            { "运行ActiveX控件和插件", new KeyValuePair<string, int>("1200", Enable) },
            { "Java小程序脚本", new KeyValuePair<string, int>("1402", Enable) },
            { "活动脚本", new KeyValuePair<string, int>("1400", Enable) },
            { "允许脚本初始化窗口，不受大小或位置限制", new KeyValuePair<string, int>("2102", Enable) },
            { "在IFRAME中加载程序和文件", new KeyValuePair<string, int>("1804", Enable) },
            { "允许网页使用活动内容受限协议", new KeyValuePair<string, int>("2300", Enable) },
            { "仅允许经过批准的域在未经提示的情况下使用ActiveX", new KeyValuePair<string, int>("120B", Disable) },
            { "允许ActiveX筛选", new KeyValuePair<string, int>("2702", Enable) },
            { "在没有使用外部媒体播放机的网页上显示视频和动画", new KeyValuePair<string, int>("120A", Enable) },
            { "在 ActiveX 控件上运行反恶意软件", new KeyValuePair<string, int>("270C", Enable) },
            { "二进制和脚本行为", new KeyValuePair<string, int>("2000", Enable) },
            { "启用保护模式（要求重新启动Internet Explorer）", new KeyValuePair<string, int>("2500", Disable) },
        };

        /// <summary>
        /// The writable key of the trusted-sites zone.
        /// </summary>
        public static RegistryKey InitActiveX()
        {
            // Zone 2 is Trusted sites. CreateSubKey opens the key writable and creates it when
            // missing; the caller owns the key and disposes it.
            return Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2");
        }

        public static void SetActiveX(RegistryKey key, string name)
        {
            // name must be one of the keys in actions; any other name throws KeyNotFoundException.
            KeyValuePair<string, int> action = actions[name];
            // The action code is the value name, e.g. "1200" gets DWORD 0 to run ActiveX controls
            // and plug-ins.
            key.SetValue(action.Key, action.Value, RegistryValueKind.DWord);
            // The caller keeps the key open, so each setting is written through at once.
            key.Flush();
        }
    }
}
