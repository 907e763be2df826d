/*
 * Reports whether the Flash ActiveX class is registered under HKLM, and offers a repair that
 * launches a bundled installer. Check skips the registry test and passes whenever
 * DetectionContext's HasControl is anything but "0". Otherwise it passes only if the class key
 * opens. The class attribute files it under the suggested-repair group with sort index 68.
 */
using System;
using IPCCheckServer.Bizlogic;
using MessageObject;
using Microsoft.Win32;
using System.Diagnostics;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// flash控件检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.a建议修复项, 
        Des_CN = "Flash控件安装检测", 
        Xh = 68, 
        AreaFlag = "zalratix")]
    public class CheckFlashDrive : CheckBase
    {
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override ChkMsg Check(object obj)
        {
            if (!DetectionContext.Instance.HasControl.Equals("0"))//不需要检测
            {
                ChkMsg result = new ChkMsg();
                result.rtnResut = true;

                return result;
            }
            string keyName = @"Software\Classes\ShockwaveFlash.ShockwaveFlash";
            // OpenSubKey returns null when the key is absent, which is the failing case; the key
            // is only tested for existence and none of its values are read.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyName);
            if (regKey == null)
            {
                ChkMsg result = new ChkMsg();
                result.rtnResut = false;
                return result;
            }
            else {
                ChkMsg result = new ChkMsg();
                result.rtnResut = true;
                return result;
            }
        }
        /// <summary>
        /// 修复
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override ChkMsg Repair(object state)
        {
            // The installer sits beside the program, which the front-end starts from its own folder.
            string installerPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "flashplayerax_install_cn.exe");

            // Returns as soon as the installer is launched, reporting success without waiting for
            // it to finish or running Check again.
            Process.Start(installerPath);
            ChkMsg result = new ChkMsg();
            result.rtnResut = true;
            return result;
        }
    }
}
