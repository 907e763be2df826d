using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using log4net.Core;

namespace MessageObject
{
    /// <summary>
    /// The tool's settings, read once from the program's App.config.
    /// </summary>
    public class DetectionContext
    {
        private static DetectionContext m_Instance;

        public static DetectionContext Instance
        {
            get
            {
                // Built on first use. Every setting is read then, so a bad setting throws at the
                // first access to Instance.
                if (m_Instance == null)
                {
                    m_Instance = new DetectionContext();
                }
                return m_Instance;
            }
        }

        private DetectionContext()
        {
            NameValueCollection app = ConfigurationManager.AppSettings;
            // The level name must be one the default repository knows, e.g. DEBUG or INFO.
            LogLevel = log4net.LogManager.GetRepository().LevelMap[app["LogLevel"]];
            // A key missing from appSettings leaves its property null.
            TOOL_NAME = app["TOOL_NAME"];
            PRODUCT_NAME_EN = app["PRODUCT_NAME_EN"];
            CAType = app["CAType"];
            HasSign = app["HasSign"];
            HasControl = app["HasControl"];
            LicenseKey = app["LicenseKey"];
            RootCA = app["RootCA"];
            SignatureName = app["SignatureName"];
            SignatureCheckType = app["SignatureCheckType"];
            SpecialCerts = app["SpecialCerts"];
            OcxVersionFileName = app["OcxVersionFileName"];
            OcxVersion = app["OcxVersion"];
            KeyType = app["KeyType"];
            CSPName = app["CSPName"];
            AddressList = SplitList(app["AddressList"]);
            NoCheckDes_CN = SplitList(app["NoCheckDes_CN"]);
            Controls = ReadSection("Controls");
            CheckControls = ReadSection("CheckControls");
            Versions = ReadSection("Versions");
        }

        private static List<string> SplitList(string value)
        {
            // Splits on commas and drops blank entries: " a, ,b" gives [a, b], and null gives an
            // empty list.
            return (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        private static Dictionary<string, string> ReadSection(string name)
        {
            // The section must be read as a NameValueCollection, or the cast throws. A missing
            // section gives an empty dictionary.
            NameValueCollection section = (NameValueCollection)ConfigurationManager.GetSection(name) ?? new NameValueCollection();
            return section.AllKeys.ToDictionary(k => k, k => section[k]);
        }

        /// <summary>
        /// Whether a check (or a row of the check list) is shown: never when its name is in
        /// NoCheckDes_CN; items passed false run only while HasControl is "0".
        /// </summary>
        public static bool IsCheckDes_CN(bool isCACheck, string name)
        {
            // The name must match a trimmed list entry exactly, case included.
            if (Instance.NoCheckDes_CN.Contains(name))
            {
                return false;
            }
            // HasControl must be exactly "0". Null or any other value hides the items passed
            // false.
            return isCACheck || Instance.HasControl == "0";
        }

        public Level LogLevel { get; set; }
        public string TOOL_NAME { get; set; }
        public string PRODUCT_NAME_EN { get; set; }
        public string CAType { get; set; }
        public string HasSign { get; set; }
        public string HasControl { get; set; }
        public string LicenseKey { get; set; }
        public string RootCA { get; set; }
        public string SignatureName { get; set; }
        public string SignatureCheckType { get; set; }
        public string SpecialCerts { get; set; }
        public string OcxVersionFileName { get; set; }
        public string OcxVersion { get; set; }
        public string KeyType { get; set; }
        public string CSPName { get; set; }
        public List<string> AddressList { get; set; }
        public List<string> NoCheckDes_CN { get; set; }
        public Dictionary<string, string> Controls { get; set; }
        public Dictionary<string, string> CheckControls { get; set; }
        public Dictionary<string, string> Versions { get; set; }
    }
}
