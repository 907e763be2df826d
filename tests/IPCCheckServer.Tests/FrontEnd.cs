using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Xml.Linq;
using MessageObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPCCheckServer.Tests
{
    /// <summary>
    /// Plays the front-end: hosts the ChannelQueue and starts IPCCheckServer.exe the way the
    /// front-end does, from a copy of the build output with the given appSettings changed.
    /// </summary>
    public static class FrontEnd
    {
        /// <summary>
        /// Hosted once per test run, since a channel name cannot be registered twice. Tests run one
        /// at a time because they share this queue.
        /// </summary>
        private static readonly ChannelQueue queue = Host();

        private static ChannelQueue Host()
        {
            ChannelServices.RegisterChannel(new IpcServerChannel(DetectionContext.Instance.PRODUCT_NAME_EN), false);
            ChannelQueue q = new ChannelQueue();
            RemotingServices.Marshal(q, "RemoteObjectDT2");
            return q;
        }

        public static string SoftKeyDir = "";

        public static Process Start(string args, params string[] settings)
        {
            // A new folder per start, so one run's config edits never reach another.
            string dir = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Only files directly in the build folder are copied, not subfolders.
            foreach (string file in Directory.GetFiles(bin).Where(f => !Path.GetFileName(f).Contains("Tests") && !Path.GetFileName(f).Contains("xunit")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            string config = Path.Combine(dir, "IPCCheckServer.exe.config");
            XDocument doc = XDocument.Load(config);
            // settings are key/value pairs, e.g. "HasControl", "0". A key not in the file makes
            // First throw, and an odd count overruns the array.
            for (int i = 0; i < settings.Length; i += 2)
            {
                doc.Descendants("add").First(e => (string)e.Attribute("key") == settings[i]).SetAttributeValue("value", settings[i + 1]);
            }
            doc.Save(config);

            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(dir, "IPCCheckServer.exe"), args)
            {
                UseShellExecute = false,
                WorkingDirectory = dir
            };
            info.EnvironmentVariables.Remove("DISPLAY");
            info.EnvironmentVariables["SOFTKEY_DIR"] = SoftKeyDir;
            return Process.Start(info);
        }

        /// <summary>
        /// The messages the server sent, in order, once it has exited.
        /// </summary>
        public static List<KeyValuePair<string, IpcMsg>> Collect(Process server)
        {
            // 120000 ms is two minutes; a server still running then fails the test.
            Assert.True(server.WaitForExit(120000), "the server did not exit");
            List<KeyValuePair<string, IpcMsg>> messages = new List<KeyValuePair<string, IpcMsg>>();
            KeyValuePair<string, IpcMsg> msg;
            // Stops at the first 200 ms without a message. Messages left by an earlier run that
            // was not collected come back too.
            while (queue.TryTake(out msg, TimeSpan.FromMilliseconds(200)))
            {
                messages.Add(msg);
            }
            return messages;
        }

        public static List<KeyValuePair<string, IpcMsg>> Run(string args, params string[] settings)
        {
            return Collect(Start(args, settings));
        }

        public static IpcMsg Find(this List<KeyValuePair<string, IpcMsg>> messages, string key)
        {
            // Single throws when the key was sent zero times or more than once.
            return messages.Single(m => m.Key == key).Value;
        }

        public static string Tip(this IpcMsg msg)
        {
            return msg.rtnExtends == null || !msg.rtnExtends.ContainsKey("CheckMsgTip") ? null : msg.rtnExtends["CheckMsgTip"];
        }
    }
}
