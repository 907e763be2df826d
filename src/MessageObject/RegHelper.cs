using System;
using Microsoft.Win32;

namespace MessageObject.Bizlogic
{
    public class RegHelper
    {
        /// <summary>
        /// Whether root\path has the subkey name.
        /// </summary>
        public static bool IsRegistryExist(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path + "\\" + name))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The CLSID a ProgID is registered under (HKEY_CLASSES_ROOT\progId\CLSID), Guid.Empty
        /// when it is not registered.
        /// </summary>
        public static void CLSIDFromProgID(string progId, out Guid clsid)
        {
            clsid = Guid.Empty;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + "\\CLSID"))
            {
                string value = key == null ? null : key.GetValue("") as string;
                if (value != null)
                {
                    clsid = new Guid(value);
                }
            }
        }

        /// <summary>
        /// The control's version, HKEY_CLASSES_ROOT\CLSID\{clsid}\Version; "" when absent.
        /// </summary>
        public static string GetVersion(string clsid)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + clsid + "}\\Version"))
            {
                return key == null ? "" : (key.GetValue("") ?? "").ToString();
            }
        }

        /// <summary>
        /// Whether the registry editor is turned off by policy (DisableRegistryTools 1).
        /// </summary>
        public static bool regIslocked()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                return key != null && Convert.ToInt32(key.GetValue("DisableRegistryTools", 0)) == 1;
            }
        }

        /// <summary>
        /// Turns on, for IE, the big-file upload control named by Controls["BigFileUpOCX"].
        /// </summary>
        public static void OpenBigFileUpOCX()
        {
            Guid clsid;
            CLSIDFromProgID(DetectionContext.Instance.Controls["BigFileUpOCX"], out clsid);
            if (clsid == Guid.Empty)
            {
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Ext\Settings\" + clsid.ToString("B").ToUpper()))
            {
                key.SetValue("Flags", 0, RegistryValueKind.DWord);
            }
        }
    }
}
