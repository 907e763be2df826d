/*
 * Static helpers that probe the local Windows machine and act on it. They cover WMI queries for
 * processor width and network adapters, and registry lookups for Word, WPS, PDF export support and
 * registered type libraries. They also read Windows service status, start services, and run or
 * copy files from a Driver folder. The Office helpers chain: GetFilter builds on
 * GetSupportOfficePrefx, which builds on GetOfficeVersion, which tries Word first and WPS second.
 * GetWinDir depends on GetSysAddressWidth and feeds RepairDllSysWinDir. On failure some methods
 * return an empty or false value, some rethrow, and the run and copy helpers show a message box.
 */
using Microsoft.Win32;
using System;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace IPCCheckServer.Bizlogic
{
    public class SysUtils
    {

        /// <summary>
        /// 获取系统位数
        /// </summary>
        /// <returns></returns>
        public static int GetSysAddressWidth()
        {
            // Asks WMI for Win32_Processor.AddressWidth; with several processor rows the last one
            // read wins. If the query fails, or no row comes back and int.Parse gets an empty
            // string, the catch falls back to pointer size.
            int addressWidth;
            try
            {
                string result = string.Empty;
                ConnectionOptions options = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\localhost", options);
                ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection collection = mos.Get();
                foreach (ManagementObject mo in collection)
                {
                    result = mo["AddressWidth"].ToString();
                }
                addressWidth = int.Parse(result);
            }
            catch
            {
                // The fallback measures the running process, so a 32-bit process on a 64-bit
                // system gets 32 here.
                if (System.IntPtr.Size == 4)
                {
                    addressWidth = 32;
                }
                else if (System.IntPtr.Size == 8)
                {
                    addressWidth = 64;
                }
                else
                {
                    throw new Exception("未知的操作系统，请联系系统管理员!");
                }
            }
            return addressWidth;
        }

        /// <summary>
        /// 获取系统路径
        /// </summary>
        /// <returns></returns>
        public static string GetWinDir()
        {
            // Each call repeats the WMI query. With windir C:\Windows, a 64-bit result gives
            // C:\Windows\syswow64 and anything else gives C:\Windows\system32.
            if (GetSysAddressWidth() == 64)
            {
                return Environment.GetEnvironmentVariable("windir") + @"\syswow64";
            }

            return Environment.GetEnvironmentVariable("windir") + @"\system32";
        }
        /// <summary>
        /// 获取正在运行的office版本
        /// </summary>
        /// <returns></returns>
        public static string GetOfficeVersion()
        {
            // Word wins when both Word and WPS are found. Results look like "Office13", or "WPS"
            // followed by the first Kingsoft Office subkey name. The result is "" when neither is
            // found, which GetSupportOfficePrefx turns into an empty pattern list.
            string version = SysUtils.GetInstallWordVersion();
            if (!string.IsNullOrEmpty(version))
            {
                return "Office" + version;
            }
            version = SysUtils.GetInstallWPSVersion();
            if (!string.IsNullOrEmpty(version))
            {
                return "WPS" + version;
            }
            return "";
        }

        /// <summary>
        /// 安装Word办公版本
        /// </summary>
        /// <returns>03,07,10,13,16</returns>
        public static string GetInstallWordVersion()
        {
            // Probes in a fixed order and returns at the first hit. The current user's Office 15.0
            // Word key gives "13", then the machine InstallRoot keys for 14.0, 12.0 and 11.0 give
            // "10", "07" and "03". A probe counts only if WINWORD.exe exists at Path plus that
            // name, so Path must end in a backslash. For example, ...\Office14\ gives
            // ...\Office14\WINWORD.exe. A missing Path value becomes "", which File.Exists
            // rejects.
            RegistryKey regHKLM = Registry.LocalMachine;
            //2013 32位、64位
            //HKEY_CURRENT_USER  "Software\Microsoft\office\15.0\word"
            RegistryKey reg2013x32Path = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\15.0\Word");
            if (reg2013x32Path != null)
            {
                string strWordExePath = reg2013x32Path.GetValue("Path") == null ? "" : reg2013x32Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    return "13";

                }
            }
            
            //2010 32位
            RegistryKey reg2010x32Path = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot\");
            if (reg2010x32Path != null)
            {
                string strWordExePath = reg2010x32Path.GetValue("Path") == null ? "" : reg2010x32Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    return "10";

                }
            }
            //2007 32位
            RegistryKey reg2007x32Path = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\Word\InstallRoot\");
            if (reg2007x32Path != null)
            {
                string strWordExePath = reg2007x32Path.GetValue("Path") == null ? "" : reg2007x32Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    return "07";

                }
            }
            //2003 32位
            RegistryKey reg2003x32Path = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Office\11.0\Word\InstallRoot\");
            if (reg2003x32Path != null)
            {
                string strWordExePath = reg2003x32Path.GetValue("Path") == null ? "" : reg2003x32Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    return "03";

                }
            }
            //HKEY_LOCAL_MACHINE "SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe"
            RegistryKey WinName = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe\");
            if (WinName != null)
            {
                string strWordExePath = WinName.GetValue("Path") == null ? "" : WinName.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    // A plain substring test: any "14" anywhere in the path maps to "10", and any
                    // other path falls through to the next blocks.
                    if (WinName.GetValue("Path").ToString().Contains("14"))
                        return "10";

                }
            }
            

            // The next two blocks test the WOW6432Node key, or the native one where it is absent,
            // for "15" and "16".
            RegistryKey regWow64WinName = regHKLM.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe") ?? WinName;
            if (regWow64WinName != null)
            {
                string strWordExePath = regWow64WinName.GetValue("Path") == null ? "" : regWow64WinName.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    // Also a substring test, and it runs before the "16" test below, so a path
                    // containing "15" reports "13" even if it also contains "16".
                    if (regWow64WinName.GetValue("Path").ToString().Contains("15"))
                        return "13";

                }
            }
            regWow64WinName = regHKLM.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe") ?? WinName;
            if (regWow64WinName != null)
            {
                string strWordExePath = regWow64WinName.GetValue("Path") == null ? "" : regWow64WinName.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    if (regWow64WinName.GetValue("Path").ToString().Contains("16"))
                        return "16";

                }
            }

            // No probe matched, so GetOfficeVersion goes on to try WPS.
            return "";            
        }

        /// <summary>
        /// 安装WPS办公版本
        /// </summary>
        /// <returns></returns>
        public static string GetInstallWPSVersion()
        {
            // Returns the first name GetSubKeyNames yields under HKLM Kingsoft\Office, or "" when
            // that key is absent or has no subkeys.
            RegistryKey regHKLM = Registry.LocalMachine;
            RegistryKey reg2013WpsPath = regHKLM.OpenSubKey(@"SOFTWARE\Kingsoft\Office\");
            if (reg2013WpsPath == null || reg2013WpsPath.SubKeyCount == 0)
            {
                return "";
            }
            else
            {
                return reg2013WpsPath.GetSubKeyNames()[0];
            }
        }

        /// <summary>
        /// 组件支持office类型
        /// </summary>
        /// <returns></returns>
        public static string GetSupportOfficePrefx()
        {
            // Office 07, 10, 13 and 16 get doc, docx, xls, xlsx and mpp; Office03 drops the x
            // formats; any WPS result gets the four formats without mpp. Anything else, including
            // "", gives "". Every entry ends in a semicolon, so text appended by GetFilter starts
            // a new pattern.
            string strOffice = SysUtils.GetOfficeVersion();
            if (string.IsNullOrEmpty(strOffice))
            {
                return "";
            }
            if (strOffice == "Office10" || strOffice == "Office07" || strOffice == "Office13" || strOffice == "Office16")
            {
                return "*.doc;*.docx;*.xls;*.xlsx;*.mpp;";
            }
            else if (strOffice == "Office03")
            {
                return "*.doc;*.xls;*.mpp;";
            }
            else if (strOffice.StartsWith("WPS"))
            {
                return "*.doc;*.docx;*.xls;*.xlsx;";
            }
            return "";
        }


        /// <summary>
        /// 加载过滤文件
        /// </summary>
        /// <param name="otherFilter"></param>
        /// <returns></returns>
        public static string GetFilter(string otherFilter)
        {
            // The label shows the patterns with commas and the part after the bar keeps
            // semicolons. For example, Office03 with otherFilter "*.pdf;" gives
            // 支持文件类型(*.doc,*.xls,*.mpp,*.pdf,)|*.doc;*.xls;*.mpp;*.pdf;.
            string strFilter = GetSupportOfficePrefx() + otherFilter;
            return "支持文件类型(" + strFilter.Replace(";", ",") + ")|" + strFilter;
        }

        /// <summary>
        /// Word支持导出PDF
        /// </summary>
        /// <returns></returns>
        public static bool IsWordSaveAsPdf()
        {
            // Returns true at the first Word install whose WINWORD.exe exists and whose paired
            // Installer\Components key is present. The 12.0 InstallRoot pairs with one component
            // key; the 14.0 InstallRoot and the App Paths entry both pair with another. An install
            // without its component key falls through to the next probe, and false means no pair
            // matched.
            RegistryKey regHKLM = Registry.LocalMachine;
            //Office2007
            RegistryKey regOffice2007Path = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\Word\InstallRoot\");
            if (regOffice2007Path != null)
            {
                string strWordExePath = regOffice2007Path.GetValue("Path") == null ? "" : regOffice2007Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    RegistryKey regOffice2007Pdfxps = regHKLM.OpenSubKey(@"SOFTWARE\Classes\Installer\Components\12B306B24E250DD428FC7016B6FB4BD8\");
                    if (regOffice2007Pdfxps != null)
                    {
                        return true;
                    }
                }
            }

            RegistryKey regOffice2010Path = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot\");
            if (regOffice2010Path != null)
            {
                string strWordExePath = regOffice2010Path.GetValue("Path") == null ? "" : regOffice2010Path.GetValue("Path").ToString() + "WINWORD.exe";
                if (File.Exists(strWordExePath))
                {
                    RegistryKey regOffice2010Pdfxps = regHKLM.OpenSubKey(@"SOFTWARE\Classes\Installer\Components\3BB9B602DA94A8B4EA420BA5A73596C5\");
                    if (regOffice2010Pdfxps != null)
                    {
                        return true;
                    }
                }
            }


            RegistryKey regWinNamePath = regHKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe\");
            if (regWinNamePath != null)
            {
                string strWordExePath = regWinNamePath.GetValue("Path") == null ? "" : regWinNamePath.GetValue("Path").ToString() + "WINWORD.exe";

                if (File.Exists(strWordExePath))
                {
                    RegistryKey regWinNamePathPdfxps = regHKLM.OpenSubKey(@"SOFTWARE\Classes\Installer\Components\3BB9B602DA94A8B4EA420BA5A73596C5\");
                    if (regWinNamePathPdfxps != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 检测Access数据库引擎是否注册
        /// </summary>
        /// <returns></returns>
        public static bool IsRegedAccdb()
        {
            // Only the presence of this ProgID key under HKLM\SOFTWARE\Classes decides; no value
            // inside it is read.
            RegistryKey regHKLM = Registry.LocalMachine;
            //检测注册表
            RegistryKey regAccdbPath = regHKLM.OpenSubKey(@"SOFTWARE\Classes\Microsoft.ACE.OLEDB.12.0\");
            if (regAccdbPath != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测SoapSDK
        /// </summary>
        /// <returns></returns>
        public static bool IsSoapSDK()
        {
            // The TypeLib key's presence alone decides; no version or file inside it is checked.
            RegistryKey regHKLM = Registry.LocalMachine;
            //检测注册表
            RegistryKey regSoapSDKPath = regHKLM.OpenSubKey(@"SOFTWARE\\Classes\\TypeLib\\{91147A58-DFE4-47C0-8E76-987FC1A6001B}");
            if (regSoapSDKPath != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测XccedZip
        /// </summary>
        /// <returns></returns>
        public static bool IsXccedZip()
        {
            // Same presence-only test as IsSoapSDK, against another TypeLib key.
            RegistryKey regHKLM = Registry.LocalMachine;
            //检测注册表
            RegistryKey regXccedZip = regHKLM.OpenSubKey(@"SOFTWARE\\Classes\\TypeLib\\{DB797681-40E0-11D2-9BD5-0060082AE372}");
            if (regXccedZip != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测微软Office专用更新
        /// </summary>
        /// <returns></returns>
        public static bool IsOfficePatch()
        {
            RegistryKey regHKLM = Registry.LocalMachine;
            RegistryKey reg = regHKLM.OpenSubKey(@"SOFTWARE\\Classes\\TypeLib\\{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}\\2.5\\0\\win32");
            // A missing key, default value or file counts as not patched.
            if (reg != null)
            {
                if (string.IsNullOrEmpty(Convert.ToString(reg.GetValue(""))) || !File.Exists(reg.GetValue("").ToString()))
                {
                    return false;
                }
                else
                {
                    if (new Version(GetFileVersion(reg.GetValue("").ToString())) < new Version("14.0.6106.5005"))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取操作系统的版本及编译版本号
        /// </summary>
        /// <returns>返回一个操作系统的版本及编译版本号</returns>
        public static string GetProductName()
        {
            // Returns ProductName(CurrentBuild) from the Windows NT CurrentVersion key;
            // ProductName "Windows 10 Pro" with build 19045 gives "Windows 10 Pro(19045)". A
            // missing key or value throws NullReferenceException, which the catch passes on to the
            // caller.
            RegistryKey key;
            string productName = "";
            string currentBuild = "";
            try
            {
                key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                productName = key.GetValue("ProductName").ToString();
                currentBuild = key.GetValue("CurrentBuild").ToString();
            }
            catch (Exception ex)
            {
                //非正常情况获取value失败
                productName = "";
                throw ex;
            }
            return productName +"(" + currentBuild +")";
        }

        /// <summary>
        /// Appends the MacAddress of every adapter whose IPEnabled is true, each followed by three
        /// spaces, so two adapters leave a trailing separator. An empty result means no IP-enabled
        /// adapter was found. WMI errors are rethrown.
        /// </summary>
        public static string GetMac()
        {
            string result = string.Empty;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"])
                        result = result + mo["MacAddress"].ToString() + "   ";
                }
            }
            catch (Exception ex)
            {
                //非正常情况获取value失败
                result = "";
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns the Version value under Software\Microsoft\DataAccess. A missing key or value
        /// gives "" here, because every exception is swallowed, unlike GetProductName.
        /// </summary>
        public static string GetMDAC()
        {
            RegistryKey key;
            string MDAC = "";
            try
            {
                key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\DataAccess");
                MDAC = key.GetValue("Version").ToString();
            }
            catch
            {
                //非正常情况获取value失败
                MDAC = "";
            }
            return MDAC;
        }

        /// <summary>
        /// 获取文件版本
        /// </summary>
        /// <param name="FileName">传入的文件路径</param>
        /// <returns>返回文件的版本</returns>
        public static string GetFileVersion(string FileName)
        {
            // Builds major.minor.build.private from the numeric version fields rather than the
            // FileVersion text, and returns "" for a missing file. IsOfficePatch checks that the
            // file exists before calling.
            if (!File.Exists(FileName))
                return "";
            FileVersionInfo filver = FileVersionInfo.GetVersionInfo(FileName);
            string fileVersion = string.Format("{0}.{1}.{2}.{3}", filver.FileMajorPart, filver.FileMinorPart, filver.FileBuildPart, filver.FilePrivatePart);
            return fileVersion;
        }

        /// <summary>
        /// 判断服务状态function
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns>true：已启动 false：未启动</returns>
        public static bool IsServiceStart(string serviceName)
        {
            
            // Every state other than Stopped counts as started, so StartPending, Paused and
            // StopPending all return true. An unknown service name throws when Status is read, and
            // it is rethrown with only its message.
            ServiceController ctrlService = new ServiceController(serviceName);
            bool bReturn = false;
            try
            {
                if (!ctrlService.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    bReturn = true;
                }
                return bReturn;
            }
            catch (Exception ex)
            {
                throw (new Exception(ex.Message));
            }                       
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StartService(string serviceName)
        {
            // A service that is not installed returns true with nothing done. Otherwise the
            // service is started unless already Running or StartPending, then polled up to 60
            // times. Each round refreshes, sleeps one second, and then tests the state read before
            // the sleep. A service that reaches Running at 3.5 s is seen in the fifth round, about
            // 5 s in. A Start failure is not caught here.
            bool result = true;
            if (ServiceIsExisted(serviceName))
            {
                ServiceController control = new ServiceController(serviceName);
                if (control.Status != ServiceControllerStatus.Running && control.Status != ServiceControllerStatus.StartPending)
                {
                    control.Start();
                }
                //等待60s服务
                for (int i = 0; i < 60; i++)
                {
                    control.Refresh();
                    System.Threading.Thread.Sleep(1000);
                    if (control.Status == ServiceControllerStatus.Running)
                    {
                        break;
                    }

                    // Still not Running after the 60th round means the method returns false.
                    if (i == 59)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 判断服务是否安装
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool ServiceIsExisted(string serviceName)
        {
            // Matches ServiceName exactly and case-sensitively, not the display name. The finally
            // disposes every controller from GetServices, including on the early return.
            ServiceController[] services = ServiceController.GetServices();
            try
            {
                foreach (ServiceController s in services)
                {
                    if (s.ServiceName == serviceName)
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                foreach (ServiceController s in services)
                {
                    s.Dispose();
                }
            }
        }

        /// <summary>
        /// 判断COM组件是否注册
        /// </summary>
        /// <param name="clsid"></param>
        /// <returns></returns>
        public static bool IsRegistered(string clsid)
        {
            // Expects the GUID without braces; the doubled braces in the format emit literal ones,
            // so "abc" becomes CLSID\{abc} under HKEY_CLASSES_ROOT.
            bool bValue = false;
            string comName = string.Format(@"CLSID\{{{0}}}", clsid);
            RegistryKey reg = Registry.ClassesRoot.OpenSubKey(comName);
            if (reg != null)
            {
                bValue = true;
            }
            return bValue;
        }

         /// <summary>
        /// 安装程序
        /// </summary>
        /// <param name="strName">安装文件名</param>
        /// <param name="arguments">运行参数</param>
        /// <returns>
        ///  true 执行成功
        ///  false 执行失败
        /// </returns>
        public static bool InstallProcess(string strName, string arguments)
        {
           
            // explorer.exe and Regsvr32.exe are started by bare name. Any other name is taken from
            // Driver under the startup path, else from Root-微内核框架\Driver two levels up, and is
            // started from there even if missing in both. The call blocks until the process exits,
            // and the exit code is not read. Any exception is shown in a message box and gives
            // false.
            try
            {
                string filePath = strName;
                if (!strName.Equals("explorer.exe") && !strName.Equals("Regsvr32.exe"))
                {
                    filePath = Application.StartupPath + "\\Driver\\" + strName;

                    if (!File.Exists(filePath))
                    {
                        filePath = Application.StartupPath + "\\..\\..\\Root-微内核框架\\Driver\\" + strName;

                    }

                }
                using (Process process = Process.Start(filePath, arguments))
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }  
           

        }

        /// <summary>
        /// 补装程序
        /// </summary>
        /// <param name="strName">文件名</param>
        /// <returns>
        ///  true 执行成功
        ///  false 执行失败
        /// </returns>
        public static bool  RepairDllStatrup(string strName)
        {
            // Copies from Driver under the startup path, or from the Root-微内核框架\Driver fallback
            // two levels up, into the startup folder itself. Any existing file of that name is
            // overwritten.
            try
            {
                string sourcePath = Application.StartupPath + "\\Driver\\" + strName;
                if (!File.Exists(sourcePath))
                {
                    sourcePath = Application.StartupPath + "\\..\\..\\Root-微内核框架\\Driver\\" + strName;
                }

                File.Copy(sourcePath, Application.StartupPath + "\\" + strName, true);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same source lookup, but the target is GetWinDir(): syswow64 when the width reported is
        /// 64, else system32. A failed copy shows a message box and returns false.
        /// </summary>
        public static bool RepairDllSysWinDir(string strName)
        {
            try
            {
                string sourcePath = Application.StartupPath + "\\Driver\\" + strName;
                if (!File.Exists(sourcePath))
                {
                    sourcePath = Application.StartupPath + "\\..\\..\\Root-微内核框架\\Driver\\" + strName;
                }

                File.Copy(sourcePath, GetWinDir() + "\\" + strName, true);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
    }
}
