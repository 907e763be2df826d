/*
 * Environment checks: each class derives from CheckBase, overrides Check and sometimes Repair, and
 * returns a ChkMsg whose rtnResut is true for a pass or false for a problem, sometimes with a
 * CheckMsgTip text in rtnExtends. Most classes carry a CheckMethodAttribute giving a group, a
 * description and an Xh number. Several checks read the shared DetectionContext.Instance, either
 * to skip themselves when HasControl is not "0" or to get the CA type, address list or version
 * data. The probes cover the registry, WMI, DirectShow devices, installed fonts, an NTP server, a
 * configured download and external installers. Many of them turn any exception into a pass.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using IPCCheckServer;
using MessageObject.Helpers;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// Fails only when the FIPS policy key exists and its Enabled value reads "1". A missing key
    /// passes, and so does a missing value, because Convert.ToString of null gives an empty string.
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "FIP验证的加解密算法检测", Xh = 19)]
    public class FIPSCheck : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            Microsoft.Win32.RegistryKey RegKey =
                  Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy", true);

            // The value is compared as a string, so a DWORD 1 and a string "1" are treated the
            // same.
            if (RegKey != null && Convert.ToString(RegKey.GetValue("Enabled")) == "1")
            {
                return new ChkMsg { rtnResut = false };
            }
            return new ChkMsg { rtnResut = true };
        }
        public override ChkMsg Repair(object state)
        {
            Microsoft.Win32.RegistryKey RegKey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy", true);
            if (RegKey != null)
            {
                // Passing an int makes SetValue write a DWORD 0. Repair reports success even when
                // the key is absent and nothing was written.
                RegKey.SetValue("Enabled", 0);
            }

            return new ChkMsg { rtnResut = true };
        }
    }

    /// <summary>
    /// Check and Repair both delegate to SysUtils: the probe decides the result, and Repair reports
    /// whatever the installer launch returns.
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "SaveAsPdf控件检测", Xh = 20)]
    public class WordSaveAsPdfCheck : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            return new ChkMsg { rtnResut = SysUtils.IsWordSaveAsPdf() };
        }
        public override ChkMsg Repair(object state)
        {
            // The installer is named without a directory. The leading space in " /quiet" is kept
            // as part of the argument string.
            return new ChkMsg { rtnResut = SysUtils.InstallProcess("SaveAsPDF.EXE", " /quiet") };
        }
    }

    public class OfficePatchsCheck : CheckBase
    {
        /// <summary>
        /// Fixed download address that Repair hands to explorer.exe as its argument.
        /// </summary>
        private const string patchsPath = "http://download.microsoft.com/download/8/E/F/8EFC0A92-A69A-4520-84EF-520E5FB6BCBF/office2010-kb2584066-fullfile-x86-glb.exe";

        public override ChkMsg Check(object state)
        {
            return new ChkMsg { rtnResut = SysUtils.IsOfficePatch() };
        }
        public override ChkMsg Repair(object state)
        {
            // The result is just whether SysUtils.InstallProcess reported success; the patch probe
            // is not run again afterwards.
            bool result = SysUtils.InstallProcess("explorer.exe", patchsPath);
            if (result)
                return new ChkMsg { rtnResut = true };
            else
                return new ChkMsg { rtnResut = false };
        }
    }
    /// <summary>
    /// Check starts a background scan and returns at once with the base class's Repair result, so
    /// the scan's outcome never reaches the returned ChkMsg.
    /// </summary>
    public class ExecTools_i : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            // Queued on the thread pool, so the tools it launches run after Check has already
            // returned.
            System.Threading.ThreadPool.QueueUserWorkItem(RepairToolReg);
            return base.Repair(state);
        }
        private void RepairToolReg(object state)
        {
            try
            {

                // Every logical drive root is visited in turn, for example "C:\" and then "D:\".
                List<string> drivesList = new List<string>(Directory.GetLogicalDrives());

                foreach (string drivesItem in drivesList)
                {
                    DirectoryInfo dir = new DirectoryInfo(drivesItem + "Alvorio\\");

                    try
                    {
                        // GetDirectories throws when the folder is absent or the drive is
                        // unreadable, and the catch below skips that drive only.
                        DirectoryInfo[] tempDir = dir.GetDirectories();

                        foreach (var item in tempDir)
                        {
                            // Each immediate subfolder is probed for the same executable name;
                            // deeper levels are not searched.
                            var toolPath = drivesItem + "Alvorio\\" + item.ToString() + "\\投标文件制作.exe";
                            if (File.Exists(toolPath))
                            {
                                Process exep;
                                // Each tool is started and then awaited before the next one
                                // starts, so the launches run one at a time.
                                DoActionTool(out exep, toolPath);
                                if (exep != null)
                                {
                                    exep.WaitForExit();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {

            }
            
        }
        /// <summary>
        /// Starts the given executable with the "-i" argument and no window. On any start failure
        /// exep comes back null, which is the caller's signal not to wait on it.
        /// </summary>
        public void DoActionTool(out Process exep, string filePath)
        {
            exep = new Process();
            try
            {
                exep.StartInfo.FileName = filePath;
                exep.StartInfo.Arguments = "-i";     
                exep.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for CreateNoWindow to take effect, and it also
                // makes FileName be run directly as an executable.
                exep.StartInfo.UseShellExecute = false;
                exep.Start();
            }
            catch (Exception )
            {
                exep = null;
            }
        }
        public override ChkMsg Repair(object obj)
        {
            return base.Repair(obj);
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "系统字体环境检测", Xh = 21)]
    public class CommonFontCheck : CheckBase
    {
        #region DllImport
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WriteProfileString", SetLastError = true)]
        private static extern int WriteProfileString(string lpszSection, string lpszKeyName, string lpszString);

        /// <summary>  
        /// 用于通知系统某一windows窗口有变,在本例想通知系统Font Table Directory  
        ///  Changed!!  
        /// </summary>  
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, // handle to destination window   
                                             int Msg, // message   
                                             int wParam, // first message parameter   
                                             int lParam // second message parameter   
            );


        /// <summary>  
        /// 安装字体的关键就是将字体文件拷贝到 C:\Windows\Fonts文件夹下  
        /// 并调用字体API函数AddFontResource()  
        /// </summary>  
        /// <param name="lpFileName"></param>  
        /// <returns></returns>  
        [System.Runtime.InteropServices.DllImport("gdi32", EntryPoint = "AddFontResource")]
        public static extern int AddFontResource(string lpFileName);

        #endregion
        /// <summary>
        /// Passes when both required font families are installed. Otherwise it installs them
        /// through Repair and returns that result, and any exception yields a failure.
        /// </summary>
        public override ChkMsg Check(object state)
        {

            try
            {
                string allFontsName = "";

                System.Drawing.Text.InstalledFontCollection MyFont = new System.Drawing.Text.InstalledFontCollection();
                //获取字体名称  
                System.Drawing.FontFamily[] fontFamilies = MyFont.Families;
                for (int j = 0; j < fontFamilies.Length; j++)
                {
                    // All family names are joined into one string with ";" after each, for example
                    // "Arial;SimSun;".
                    allFontsName += fontFamilies[j].Name + ";";
                }
                // Contains is a substring test on the joined string, so a family whose name merely
                // contains a target name also counts as present.
                if (allFontsName.Contains("方正行楷简体") && allFontsName.Contains("时尚中黑简体"))
                {
                    return new ChkMsg { rtnResut = true };
                }
                else
                {
                    // A missing font triggers an immediate install instead of reporting a failure.
                    // An exception thrown during that install, such as a missing source file, is
                    // caught below and becomes false.
                    return Repair(new object[0]);
                }
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = false };
            }
        }
        /// <summary>
        /// Installs both fonts in a fixed order and always reports true once neither call throws.
        /// Called directly, any exception from the copy propagates to the caller.
        /// </summary>
        public override ChkMsg Repair(object state)
        {
            /*调用函数，参数传入文件名和字体名*/
            InstallFont("FZXKJW.TTF", "方正行楷简体");
            InstallFont("时尚中黑简体.ttf", "时尚中黑简体");
            return new ChkMsg { rtnResut = true };
        }

        /// <summary>
        /// 安装字体
        /// </summary>
        /// <param name="FontFileName"></param>
        /// <param name="FontName"></param>
        private static void InstallFont(string FontFileName, string FontName)
        {
            // The Windows directory comes from the windir environment variable, and fonts go into
            // its fonts subfolder.
            string FontDir = System.Environment.GetEnvironmentVariable("windir") + "\\fonts";//进入字体目录  
            string FontPath = FontDir + "\\" + FontFileName;
            // An existing file in the fonts folder skips the whole install, including font
            // registration.
            if (File.Exists(FontPath) == false)
            {
                string FontSource = Application.StartupPath + "\\" + FontFileName;
                // The source font must sit next to the application executable; File.Copy throws if
                // it is missing.
                File.Copy(FontSource, FontPath);
                AddFontResource(FontPath);
                // WriteProfileString adds a "Name(TrueType)" entry in the fonts section that
                // points to the file name, after AddFontResource has loaded the copied file.
                WriteProfileString("fonts", FontName + "(TrueType)", FontFileName);
            }
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.a建议修复项, Des_CN = "证书残留检测", Xh = 5)]
    public class ClearCert : CheckBase
    {
        /// <summary>
        /// Decides whether certificate remnants should be reported. With no certificates counted it
        /// passes at once; otherwise the special flag is worked out and passed to
        /// CheckCommon.HasCertRest.
        /// </summary>
        public override ChkMsg Check(object state)
        {
            if (MessageObject.Bizlogic.CheckCommon.GetIECertCount() == 0)
            {
                return new ChkMsg { rtnResut = true };
            }

            bool special = true;
            // With SpecialCerts set to "1", the CA device is not consulted and special is false.
            if (MessageObject.DetectionContext.Instance.SpecialCerts == "1")
            {
                special = false;
            }
            else
            {
                string strGDN = "";
                // The CA type string must parse as an integer, or Int32.Parse throws out of Check.
                // The DN is read only when both initialisation calls return 1.
                if (EPointCA.CAInit(Int32.Parse(DetectionContext.Instance.CAType)) == 1
                && EPointCA.EpCertInit(0, "", "") == 1)
                {
                    strGDN = EPointCA.GetCertDN("G=");
                }
                // Close runs whether or not initialisation succeeded, before any of the results
                // below are returned.
                EPointCA.EpCAClose();
                // An unreadable DN, such as a failed init, leaves strGDN empty and the check
                // passes.
                if (strGDN == "")
                {
                    return new ChkMsg { rtnResut = true };
                }
                else if (strGDN.Contains("SCCA"))
                {
                    return new ChkMsg { rtnResut = true };
                }
                else
                {
                    // Any other DN sets special from whether it contains "SM2", for example true
                    // for a DN that includes "SM2".
                    special = strGDN.Contains("SM2");
                }
            }
            // A false from HasCertRest is reported as residue, together with the user tip; a true
            // passes.
            if (!MessageObject.Bizlogic.CheckCommon.HasCertRest(special))
            {
                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> {
                        {"CheckMsgTip", "电脑中有证书残留，可能导致CA锁无法正常使用"},
                    }
                };
            }
            return new ChkMsg { rtnResut = true };
        }

        public override ChkMsg Repair(object state)
        {
            MessageObject.Bizlogic.CheckCommon.ClearCert();
            return new ChkMsg { rtnResut = true };
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "驱动安装检测", Xh = 22,
        AreaFlag = "njggzy")]
    public class CheckControlInit : CheckBase
    {
        /// <summary>
        /// Runs only when HasControl is "0". It reads the processor address width to pick a system
        /// folder, then passes when the version file there contains the expected OCX version text.
        /// </summary>
        public override ChkMsg Check(object param)
        {
            if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
            {
                return new ChkMsg { rtnResut = true };
            }

            string addressWidth = string.Empty;
            System.Management.ConnectionOptions oConn = new System.Management.ConnectionOptions();//连接设置
            // A WMI query against the local machine; when there are several processors, the last
            // AddressWidth read wins.
            System.Management.ManagementScope oMs = new System.Management.ManagementScope("\\\\localhost", oConn);//取得.这个范围内下的内容
            System.Management.ObjectQuery oQuery = new System.Management.ObjectQuery("select AddressWidth from Win32_Processor");//查询Win32_Processor类的AddressWidth属性
            System.Management.ManagementObjectSearcher oSearcher = new System.Management.ManagementObjectSearcher(oMs, oQuery);//查询对象
            System.Management.ManagementObjectCollection oReturnCollection = oSearcher.Get();//返回集合
            foreach (System.Management.ManagementObject oReturn in oReturnCollection)
            {
                addressWidth = oReturn["AddressWidth"].ToString();//输出结果
            }

            string path;
            // Width "32" selects System32; any other value, including an empty string when WMI
            // returned nothing, selects SysWOW64.
            if (addressWidth.Equals("32"))
            {
                path = @"C:\Windows\System32\";
            }
            else
            {
                path = @"C:\Windows\SysWOW64\";
            }

            // A missing version file fails without reading anything.
            if (!File.Exists(path + MessageObject.DetectionContext.Instance.OcxVersionFileName))
            {
                return new ChkMsg { rtnResut = false };
            }
            else
            {
                FileStream fsVersion = File.OpenRead(path + MessageObject.DetectionContext.Instance.OcxVersionFileName);
                StreamReader sreader = new StreamReader(fsVersion);
                string ocxFileVersion = sreader.ReadToEnd();
                sreader.Close();
                // A substring test on the whole file: the expected version only has to appear
                // somewhere in the text.
                if (ocxFileVersion.IndexOf(MessageObject.DetectionContext.Instance.OcxVersion) < 0)
                {
                    return new ChkMsg { rtnResut = false };
                }
                else
                {
                    return new ChkMsg { rtnResut = true };
                }
            }
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "兼容性视图检测", Xh = 23,
        AreaFlag = "njggzy")]
    public class CheckWebCompView : CheckBase
    {
        /// <summary>
        /// Per-user registry key and value holding the browser compatibility-view list, which Check
        /// rewrites with the merged domains.
        /// </summary>
        const string CLEARABLE_LIST_DATA = @"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData";
        const string USERFILTER = "UserFilter";
        /// <summary>
        /// Rebuilt on each Check call; its final contents are the bytes written to UserFilter.
        /// </summary>
        byte[] regbinary = new byte[] { };
        byte[] header = new byte[] { 0x41, 0x1f, 0x00, 0x00, 0x53, 0x08, 0xad, 0xba };
        byte[] checksum = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
        byte[] delim_a = new byte[] { 0x01, 0x00, 0x00, 0x00 };
        byte[] delim_b = new byte[] { 0x0c, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Eight bytes taken from the clock when the instance is created, and reused in every entry
        /// this instance writes.
        /// </summary>
        byte[] filler = BitConverter.GetBytes(DateTime.Now.ToBinary());
        /// <summary>
        /// Reads the existing compatibility-view domains, adds each configured address not already
        /// present, and writes the whole list back as one binary value. Any exception, such as a
        /// registry access failure, fails with a manual-setup tip.
        /// </summary>
        public override ChkMsg Check(object param)
        {
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true };
                }

                // GetDomains also creates the key when it is missing, which is what lets the
                // writable OpenSubKey below return a key rather than null.
                string[] domains = GetDomains();
                var allDomains = new List<string>(domains);

                foreach (var item in MessageObject.DetectionContext.Instance.AddressList)
                {
                    var temp = item.Replace("http://", "");
                    if (!allDomains.Contains(temp))
                        allDomains.Add(temp);
                }

                // Duplicates were filtered above, so count equals the number of entries that
                // follow in domainsBytes.
                int count = allDomains.Count;

                var domainsBytes = new byte[] { };
                foreach (var domain in allDomains)
                {
                    domainsBytes = Combine(domainsBytes, this.GetDomainEntry(domain));
                }

                // The header array itself is never changed, because Combine always returns a new
                // array.
                this.regbinary = this.header;
                // Layout so far: 8 header bytes, a 4-byte count, 4 checksum bytes, 4 delimiter
                // bytes and the count again, 24 bytes in total. That is the offset at which
                // GetDomains(byte[]) starts reading entries.
                this.regbinary = Combine(this.regbinary, BitConverter.GetBytes(count));
                this.regbinary = Combine(this.regbinary, this.checksum);
                this.regbinary = Combine(this.regbinary, this.delim_a);
                this.regbinary = Combine(this.regbinary, BitConverter.GetBytes(count));
                this.regbinary = Combine(this.regbinary, domainsBytes);
                using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CLEARABLE_LIST_DATA, true))
                {
                    regkey.SetValue(USERFILTER, this.regbinary, Microsoft.Win32.RegistryValueKind.Binary);
                }

                return new ChkMsg { rtnResut = true };
            }
            catch (System.Exception)
            {
                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> {
                        {"CheckMsgTip", "请参考解决方案手动设置兼容性视图"},
                    }
                };
            }
        }

        /// <summary>
        /// Returns the domains stored in UserFilter, or an empty array when the value does not
        /// exist yet.
        /// </summary>
        private string[] GetDomains()
        {
            string[] domains = new string[] { };
            // Ensures the key exists so that the read-only open below, and the later writable open
            // in Check, do not get null.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CLEARABLE_LIST_DATA).Close();

            using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CLEARABLE_LIST_DATA))
            {
                object valueData = regkey.GetValue(USERFILTER);
                if (valueData != null)
                {
                    // A value of another registry type becomes null here, and parsing null would
                    // throw into Check's catch.
                    byte[] filter = valueData as byte[];
                    domains = this.GetDomains(filter);
                }
            }
            return domains;
        }

        /// <summary>
        /// Walks the entries that follow the 24-byte prefix. Each entry has 16 bytes before a
        /// 2-byte character count, then that many UTF-16 characters.
        /// </summary>
        private string[] GetDomains(byte[] filter)
        {
            var result = new List<string>();
            ushort wordlength;
            int substart = 24;    // 16 + 8
            int endpos = filter.Length;

            while (substart < endpos)
            {
                // The count sits 16 bytes into the entry, after delim_b, filler and delim_a, which
                // matches the layout GetDomainEntry writes.
                wordlength = BitConverter.ToUInt16(filter, substart + 16);
                result.Add(Encoding.Unicode.GetString(filter, 18 + substart, wordlength * 2));
                // Advances by 18 plus two bytes per character. For example "a.com" has 5
                // characters, so the next entry starts 28 bytes later.
                substart += 18 + (wordlength * 2);
            }

            return result.ToArray();
        }
        /// <summary>
        /// Returns a new array holding a followed by b; neither input is modified.
        /// </summary>
        private byte[] Combine(byte[] a, byte[] b)
        {
            byte[] c = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, c, 0, a.Length);
            Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
            return c;
        }
        /// <summary>
        /// Builds one entry: delim_b, filler, delim_a, the character count as a 2-byte value, then
        /// the UTF-16 text. Its total length is 18 + 2×length.
        /// </summary>
        private byte[] GetDomainEntry(string domain)
        {
            byte[] result = new byte[] { };
            // The count is in characters, not bytes; the reader doubles it when slicing the
            // string.
            byte[] b = BitConverter.GetBytes((ushort)domain.Length);
            byte[] w = Encoding.Unicode.GetBytes(domain);

            result = this.Combine(result, this.delim_b);  // 每个条目之间分隔符
            result = this.Combine(result, this.filler);   // 条目隔开    
            result = this.Combine(result, this.delim_a);  // 每个条目之间分隔符
            result = this.Combine(result, b);       // 域名字符串长度
            result = this.Combine(result, w);       // 域名字符串
            return result;
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.b证书检测, Des_CN = "本系统锁检测", Xh = 25)]
    public class CheckCAProjectNum : CheckBase
    {
        /// <summary>
        /// Asks the CA instance for the configured CA type to check the inserted certificate. Only
        /// the reply "0" fails; "1" and every other reply pass.
        /// </summary>
        public override ChkMsg Check(object param)
        {
            string caType = MessageObject.DetectionContext.Instance.CAType;
            var cabase = EPointCA.GetCAInstance(Convert.ToInt32(caType));

            string rtn = cabase.CheckCert();

            if (rtn.Equals("0"))
            {
                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> {
                        {"CheckMsgTip", "#非本系统锁，请更换锁"},
                    }
                };
            }
            else if (rtn.Equals("1"))
            {
                return new ChkMsg { rtnResut = true };
            }
            else
            {
                return new ChkMsg { rtnResut = true };
            }
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "计算机时间校验", Xh = 26)]
    public class CheckTimeEnvironment : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                DateTime localTime = DateTime.Now;

                // The NTP server comes from the NtpServer app setting and must be an IP literal,
                // because GetNTPTime parses it with IPAddress.Parse.
                DateTime serverTime = GetNTPTime(System.Configuration.ConfigurationManager.AppSettings["NtpServer"], 123);

                // Absolute difference rounded to whole minutes. For example, local 10:00 against
                // server 10:45 gives 45.
                int minute = Convert.ToInt32(Math.Abs((localTime - serverTime).TotalMinutes));//时间相差的分钟数

                // Fixed cutoff date; apiTime is 1 only when the server time is later than it.
                DateTime standTime = Convert.ToDateTime("2018-01-01");
                int apiTime = DateTime.Compare(serverTime, standTime);

                // Passes when the drift is under 30 minutes, or when the server time is not after
                // the cutoff. In the 45-minute example with a current server time, the tip carries
                // "45".
                if (minute >= 0 && minute < 30 || apiTime != 1)
                {
                    return new ChkMsg { rtnResut = true };
                }
                else
                {
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> {
                            {"CheckMsgTip", "#系统时间误差@" + minute +"@#分"},
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any failure, such as no reply within the receive timeout or an unparsable
                // address, counts as a pass.
                return new ChkMsg { rtnResut = true };
            }
        }

        /// <summary>
        /// Sends one 48-byte NTP request and converts the reply's transmit timestamp into local
        /// time.
        /// </summary>
        private DateTime GetNTPTime(string address, int port)
        {
            byte[] message = new byte[48];
            IPAddress ipAddress = IPAddress.Parse(address);
            IPEndPoint ep = new IPEndPoint(ipAddress, port);

            using (System.Net.Sockets.UdpClient ntpSocket = new System.Net.Sockets.UdpClient())
            {

                // Receive gives up after 3000 ms by throwing, which Check turns into a pass.
                ntpSocket.Client.ReceiveTimeout = 3000;
                ntpSocket.Connect(ep);
                //NTP协议  
                message[0] = 27;
                ntpSocket.Send(message, message.Length);

                message = ntpSocket.Receive(ref ep);

                // Replies shorter than 48 bytes, or whose low three bits are not server mode 4,
                // are rejected with an exception.
                if (message.Length < 48 || (message[0] & 0x7) != 4)  // Expect Mode 4 (Server)
                {
                    throw new Exception("接收信息无效：" + address);
                }

                //偏移量  
                ulong intPart = 0;
                // Bytes 32 to 35 are the big-endian whole seconds since the start of 1900.
                for (int i = 0; i < 4; i++)
                {
                    intPart = intPart * 256 + message[32 + i];
                }
                ulong fractPart = 0;
                // Bytes 36 to 39 are the big-endian fraction of a second in units of 1/2^32.
                for (int i = 4; i < 8; i++)
                {
                    fractPart = fractPart * 256 + message[32 + i];
                }
                // The fraction is scaled to milliseconds; for example 0x80000000 gives
                // 2^31×1000/2^32 = 500 ms.
                ulong milliseconds = intPart * 1000 + (fractPart * 1000) / 0x100000000L;

                TimeSpan timeSpan = TimeSpan.FromMilliseconds(milliseconds);
                TimeSpan timeOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                // The timestamp is UTC, so the current local offset is added to make it comparable
                // with DateTime.Now.
                DateTime dateTime = new DateTime(1900, 1, 1) + timeSpan + timeOffset;

                return dateTime;
            }
        }
    }

    public class BigFileUpOCXOpen : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                // Success and failure both return rtnResut true; a failure only adds the exception
                // message and stack trace to rtnMsg.
                RegHelper.OpenBigFileUpOCX();
                return new ChkMsg { rtnResut = true };
            }
            catch (Exception ex)
            {
                ChkMsg Msg = new ChkMsg();
                Msg.rtnResut = true;
                Msg.rtnMsg = "error:" + ex.Message + ex.StackTrace;
                return Msg;
            }
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "摄像头设备检测", Xh = 61, AreaFlag = "njggzy")]
    public class CheckVideoExist : CheckBase
    {
        /// <summary>
        /// Fails only when DirectShow lists no video input device. Skipped checks and exceptions
        /// pass.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true, };
                }
                DirectShowLib.DsDevice[] capDevices;
                // Get the collection of video devices
                capDevices = DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);
                // Any device found, even a single one, passes.
                if (capDevices.Length == 0)
                {
                    // No DirectShow video source devices were found on the system
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "未检测到摄像头" } }
                    };
                }
                return new ChkMsg { rtnResut = true, };
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = true };
            }
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "麦克风设备检测", Xh = 62, AreaFlag = "njggzy")]
    public class CheckAudioExist : CheckBase
    {
        /// <summary>
        /// The same shape as the video check, but over audio input devices.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true, };
                }
                DirectShowLib.DsDevice[] capDevicesaudio;
                // Get the collection of audio devices
                capDevicesaudio = DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.AudioInputDevice);
                //判断目前电脑在使用的音频设备数量
                if (capDevicesaudio.Length == 0)
                {
                    // No DirectShow audio source devices were found on the system
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "未检测到麦克风" } }
                    };
                }
                return new ChkMsg { rtnResut = true, };
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = true };
            }
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "当前IE版本检测", Xh = 63, AreaFlag = "njggzy")]
    public class CheckIEVersion : CheckBase
    {
        /// <summary>
        /// Reads the browser engine version from a WebBrowser control and fails below major version
        /// 11, quoting that number in the tip.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true, };
                }
                // Creating the control off a single-threaded apartment thread throws, and the
                // catch below then passes.
                using (System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser())
                {
                    int IEVersionNum = browser.Version.Major;
                    if (IEVersionNum < 11)
                    {
                        return new ChkMsg
                        {
                            rtnResut = false,
                            rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "版本号：IE" + IEVersionNum + "，请升级IE！" } }
                        };
                    }
                    return new ChkMsg { rtnResut = true };
                }
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = true };
            }
        }
    }


    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "当前带宽检测", Xh = 64, AreaFlag = "njggzy")]
    public class CheckNetSpeed : CheckBase
    {
        /// <summary>
        /// Times a download from the NetSpeedUrl setting into the temp folder and fails when the
        /// rate is below 5 megabytes per second. The downloaded file is always deleted in finally.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            string tempPath = Application.StartupPath + "/temp/";
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true };
                }
                //判断目录是否存在
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                string netSpeedUrl = System.Configuration.ConfigurationManager.AppSettings["NetSpeedUrl"];
                DateTime startTime = DateTime.Now;
                // A false from WebDownload.DownLoad fails with the same tip as a slow download.
                bool returnItem = WebDownload.DownLoad(netSpeedUrl, tempPath + "temp.bak");
                if (!returnItem)
                {
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前网速不满足要求，应达到10Mb/s" } }
                    };
                }
                //或取结束的时间
                DateTime endTime = DateTime.Now;
                // The elapsed time covers the whole DownLoad call, so any connection setup time
                // lowers the measured speed.
                TimeSpan timeSpan = endTime - startTime;//两个时间的时间差
                double seconds = timeSpan.TotalSeconds;//时间差的秒数
                FileInfo fileInfo = new FileInfo(tempPath + "temp.bak");

                // Size in mebibytes. For example, 20 MiB in 5 s gives 4.00 and fails, while 20 MiB
                // in 2 s gives 10.00 and passes.
                double megabytes = fileInfo.Length / 1048576.0;
                double speed = megabytes / seconds;
                speed = Math.Round(speed, 2);
                if (speed < 5)
                {
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前网速不满足要求，应达到10Mb/s" } }
                    };
                }
                return new ChkMsg { rtnResut = true };
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = true };
            }
            finally
            {
                // Runs on every exit path, including the early skip return, so no temp.bak is left
                // behind.
                if (File.Exists(tempPath + "temp.bak"))
                {
                    File.Delete(tempPath + "temp.bak");
                }
            }
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "显卡设备和驱动检测", Xh = 64, AreaFlag = "njggzy")]
    public class CheckCardVersion : CheckBase
    {
        /// <summary>
        /// Passes when any video controller reports at least 1 GiB of adapter RAM, fails when none
        /// does or when none is listed, and passes on any exception.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            try
            {
                if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
                {
                    return new ChkMsg { rtnResut = true, };
                }
                List<string> adapterRams = new List<string>();
                var vap = new System.Management.ManagementObjectSearcher("select * from Win32_VideoController");
                foreach (System.Management.ManagementObject mo in vap.Get())
                {
                    adapterRams.Add(mo["AdapterRAM"].ToString());
                }
                // Integer division by 1024 three times truncates. For example, 536870912 bytes
                // gives 0 and 1073741824 gives 1. A null AdapterRAM, or a value above int.MaxValue
                // that int.Parse rejects, throws into the catch and passes.
                foreach (string item in adapterRams)
                {
                    //字节转换成GB
                    int ramGB = int.Parse(item) / 1024 / 1024 / 1024;
                    if (ramGB > 0)
                    {
                        return new ChkMsg { rtnResut = true };
                    }
                }

                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前显卡设备或者显卡驱动不满足最低要求，可能无法正常浏览网站！" } }
                };
            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = true };
            }
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "操作系统版本检测", Xh = 65, AreaFlag = "njggzy")]
    public class CheckSysVersion : CheckBase
    {
        /// <summary>
        /// Fails only when the OS major version is 5. Unlike most checks here, an exception is also
        /// reported as a failure.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
            {
                return new ChkMsg { rtnResut = true, };
            }
            string sysMjVer = "";
            try
            {
                //获得操作系统信息  
                System.OperatingSystem OS = System.Environment.OSVersion;
                sysMjVer = OS.Version.Major.ToString();
                // Version.Major is an int, so its text is never empty; any major other than 5, for
                // example 6 or 10, passes.
                if (sysMjVer == "" || sysMjVer == "5")
                {
                    return new ChkMsg
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前操作系统无法满足最低需求，请升级！" } }
                    };
                }
                return new ChkMsg { rtnResut = true };
            }
            catch (Exception)
            {
                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前操作系统无法满足最低需求，请升级！" } }
                };
            }

        }
    }


    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "网页视频控件检测", Xh = 66, AreaFlag = "njggzy")]
    public class CheckHKWS : CheckBase
    {
        /// <summary>
        /// Passes when the fixed uninstall key exists in either the native or the WOW6432Node
        /// registry view, and fails when both opens return null.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
            {
                return new ChkMsg { rtnResut = true, };
            }
            string ksLocation = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{4F668D3E-B8D5-4DA6-BC56-469E18DC6EF7}_is1";
            string ks64Location = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{4F668D3E-B8D5-4DA6-BC56-469E18DC6EF7}_is1";
            object getKsLocation = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ksLocation);
            object getKs64Location = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ks64Location);
            if (getKsLocation == null && getKs64Location == null)
            {
                return new ChkMsg { rtnResut = false };
            }
            return new ChkMsg
            {
                rtnResut = true
            };
        }
    }

    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "视频播放控件检测", Xh = 67, AreaFlag = "njggzy")]
    public class CheckEpdriver : CheckBase
    {
        /// <summary>
        /// Same presence test as the check above, using a different fixed uninstall key in the same
        /// two registry views.
        /// </summary>
        public override ChkMsg Check(object obj)
        {
            if (!MessageObject.DetectionContext.Instance.HasControl.Equals("0"))
            {
                return new ChkMsg { rtnResut = true, };
            }
            string epdLocation = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{E4376B64-DEE7-419D-85FE-F140D133AFE5}";
            string epd64Location = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{E4376B64-DEE7-419D-85FE-F140D133AFE5}";
            object getEpdLocation = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(epdLocation);
            object getEpd64Location = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(epd64Location);
            if (getEpdLocation == null && getEpd64Location == null)
            {
                return new ChkMsg { rtnResut = false };
            }
            return new ChkMsg
            {
                rtnResut = true
            };
        }
    }

}
