using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MessageObject;
using Microsoft.Win32;
using Xunit;

namespace IPCCheckServer.Tests
{
    public class SystemJobTests
    {
        private const string Fips = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";
        private const string Policies = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\";

        /// <summary>
        /// CreateSubKey makes any missing keys on the path; Flush writes the value out before the
        /// server process reads it.
        /// </summary>
        private static void Set(RegistryKey root, string path, string name, object value)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }

        private static object Get(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                // Null when the key is missing as well as when the value is.
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Registers a control's ProgID and version in ClassesRoot as its installer would.
        /// </summary>
        private static void Register(string progId, string version)
        {
            // Each call uses a new CLSID, so registering a ProgID again points it at a new version
            // entry.
            string clsid = Guid.NewGuid().ToString("B").ToUpper();
            Set(Registry.ClassesRoot, progId + @"\CLSID", "", clsid);
            Set(Registry.ClassesRoot, @"CLSID\" + clsid + @"\Version", "", version);
        }

        /// <summary>
        /// Answers one NTP request on 127.0.0.1 with the time off by offset.
        /// </summary>
        private static UdpClient ServeNtp(TimeSpan offset)
        {
            // Binds UDP port 123 on loopback, so only one such server can run at a time and the
            // test needs rights to that port; just one request is answered.
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123));
            Task.Run(() =>
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                udp.Receive(ref client);
                byte[] reply = new byte[48];
                // 0x24 is leap indicator 0, version 4, mode 4 (server).
                reply[0] = 0x24;
                // NTP counts seconds from 1900, so an offset of one hour adds 3600 to the value
                // sent.
                ulong ms = (ulong)(DateTime.UtcNow + offset - new DateTime(1900, 1, 1)).TotalMilliseconds;
                byte[] seconds = BitConverter.GetBytes((uint)(ms / 1000));
                // NTP is big-endian; the seconds go into the receive (32) and transmit (40)
                // timestamps with the fractions left zero.
                Array.Reverse(seconds);
                seconds.CopyTo(reply, 32);
                seconds.CopyTo(reply, 40);
                udp.Send(reply, reply.Length, client);
            });
            return udp;
        }

        /// <summary>
        /// Serves an 8 MB file at the configured NetSpeedUrl.
        /// </summary>
        private static HttpListener ServeSpeedFile()
        {
            HttpListener http = new HttpListener();
            // Only one request is served; port 8123 must match the configured NetSpeedUrl.
            http.Prefixes.Add("http://127.0.0.1:8123/");
            http.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = http.GetContext();
                byte[] body = new byte[8 * 1048576];
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            return http;
        }

        [Fact]
        public void DoEnvironmentRepair_Single_turns_FIPS_off()
        {
            // FIPS is switched on first so the repair has something to undo; it must leave the
            // DWORD 0.
            Set(Registry.LocalMachine, Fips, "Enabled", 1);
            var messages = FrontEnd.Run("DoEnvironmentRepair_Single FIPSCheck");

            Assert.Equal(new[] { "FIPSCheck", "ENDTHREAD" }, messages.Select(m => m.Key));
            Assert.Equal("1", messages.Find("FIPSCheck").rtnResut);
            Assert.Equal(0, Get(Registry.LocalMachine, Fips, "Enabled"));
        }

        [Fact]
        public void DoEnvironmentRepair_answers_each_repair_then_ends()
        {
            Set(Registry.LocalMachine, Fips, "Enabled", 1);
            var messages = FrontEnd.Run("DoEnvironmentRepair");

            // The order is checked too: each repair answers, then ENDTHREAD.
            Assert.Equal(new[] { "FIPSCheck", "WordSaveAsPdfCheck", "CommonFontCheck", "ENDTHREAD" }, messages.Select(m => m.Key));
            Assert.Equal("1", messages.Find("FIPSCheck").rtnResut);
            // Neither Microsoft's SaveAsPDF installer nor the two fonts are shipped.
            Assert.Equal("0", messages.Find("WordSaveAsPdfCheck").rtnResut);
            Assert.Equal("0", messages.Find("CommonFontCheck").rtnResut);
        }

        [Fact]
        public void DoEnvironmentRepair_Single_starts_the_Flash_installer_beside_the_program()
        {
            Assert.Equal("0", FrontEnd.Run("DoEnvironmentRepair_Single CheckFlashDrive").Find("CheckFlashDrive").rtnResut);

            string installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flashplayerax_install_cn.exe");
            // This installer is a shell script that touches "installed" in its own directory;
            // chmod makes it runnable.
            File.WriteAllText(installer, "#!/bin/sh\ntouch \"$(dirname \"$0\")/installed\"\n");
            Process.Start("chmod", "+x " + installer).WaitForExit();
            try
            {
                var server = FrontEnd.Start("DoEnvironmentRepair_Single CheckFlashDrive");
                Assert.Equal("1", FrontEnd.Collect(server).Find("CheckFlashDrive").rtnResut);
                string installed = Path.Combine(Path.GetDirectoryName(server.StartInfo.FileName), "installed");
                // The file is polled for up to 5 s rather than checked once.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(installed), 5000));
            }
            finally
            {
                // Deleted in finally so the program directory holds no installer for later tests.
                File.Delete(installer);
            }
        }

        [Fact]
        public void System_checks_set_the_machine_up_and_report_what_they_find()
        {
            // DisableRegistryTools=1 makes the first RegCheck fail; it is reset to 0 before the
            // second run.
            Set(Registry.CurrentUser, Policies, "DisableRegistryTools", 1);
            Register("SoftKey.Signature", "1.0.0.1");
            Register("SoftKey.DocSign", "1.0.0.1");
            Register("SoftKey.KeyObj", "1.0.0.1");
            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            // An expired certificate in My makes ClearCert report leftovers until its repair
            // removes them.
            my.Add(SoftKey.MakeCert(SoftKey.NewDir(), "old", "/CN=Old User", DateTime.Now.AddDays(-60), DateTime.Now.AddDays(-30)));
            my.Close();

            // The first run has the clock an hour off and a speed file to fetch; the second has
            // neither.
            var first = RunChecks(TimeSpan.FromHours(1), true);
            Assert.Equal("0", first.Find("RegCheck").rtnResut);
            // Word is not installed, so it cannot save as PDF.
            Assert.Equal("0", first.Find("WordSaveAsPdfCheck").rtnResut);
            // The check run itself writes these date, time and zone settings.
            Assert.Equal("yyyy-MM-dd", Get(Registry.CurrentUser, @"Control Panel\International", "sShortDate"));
            Assert.Equal("HH:mm:ss", Get(Registry.CurrentUser, @"Control Panel\International", "sTimeFormat"));
            Assert.Equal(2, Get(Registry.CurrentUser, ZoneMap + @"Domains\localhost", "http"));
            Assert.Equal("127.0.0.1", Get(Registry.CurrentUser, ZoneMap + @"Ranges\Range1", ":Range"));
            Assert.Equal(2, Get(Registry.CurrentUser, ZoneMap + @"Ranges\Range1", "http"));
            Assert.Equal(0, Get(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2", "1200"));
            Assert.Equal(3, Get(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2", "2500"));
            Assert.Equal("0", first.Find("ClearCert").rtnResut);
            Assert.Equal("电脑中有证书残留，可能导致CA锁无法正常使用", first.Find("ClearCert").Tip());
            Assert.Equal("1", first.Find("CheckNetSpeed").rtnResut);
            Assert.Equal("0", first.Find("CheckTimeEnvironment").rtnResut);
            // The one-hour offset is reported as 60 minutes.
            Assert.Equal("#系统时间误差@60@#分", first.Find("CheckTimeEnvironment").Tip());
            Assert.Equal("1", first.Find("CheckSignnatureControl").rtnResut);
            Assert.Equal("1", first.Find("CheckDecryptControl").rtnResut);
            Assert.Equal("1", first.Find("CheckKeyControl").rtnResut);

            Assert.Equal("1", FrontEnd.Run("DoEnvironmentRepair_Single ClearCert").Find("ClearCert").rtnResut);
            Set(Registry.CurrentUser, Policies, "DisableRegistryTools", 0);
            Register("SoftKey.DocSign", "2.0.0.0");

            var second = RunChecks(TimeSpan.Zero, false);
            Assert.Equal("1", second.Find("RegCheck").rtnResut);
            Assert.Equal("1", second.Find("ClearCert").rtnResut);
            Assert.Equal("0", second.Find("CheckNetSpeed").rtnResut);
            Assert.Equal("当前网速不满足要求，应达到10Mb/s", second.Find("CheckNetSpeed").Tip());
            Assert.Equal("1", second.Find("CheckTimeEnvironment").rtnResut);
            Assert.Equal("0", second.Find("CheckDecryptControl").rtnResut);
        }

        private static List<KeyValuePair<string, IpcMsg>> RunChecks(TimeSpan ntpOffset, bool serveFile)
        {
            // The NTP socket is disposed on leaving and the HTTP listener is closed in finally, so
            // both ports are free for the next run.
            using (UdpClient ntp = ServeNtp(ntpOffset))
            {
                HttpListener http = serveFile ? ServeSpeedFile() : null;
                try
                {
                    // Without a display, Mono's WebBrowser in CheckIEVersion leaves an object whose
                    // finalizer ends the process at the next garbage collection: configure it away.
                    var messages = FrontEnd.Run("DoCheckAction_Normal \"\" \"\"", "NoCheckDes_CN", "CheckIEVersion");
                    Assert.Equal("ENDTHREAD", messages.Last().Key);
                    return messages;
                }
                finally
                {
                    if (http != null)
                    {
                        http.Close();
                    }
                }
            }
        }
    }
}
