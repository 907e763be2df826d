// Stand-in for the front-end DetectionTool2.exe, which is not part of this program. It hosts the
// ChannelQueue at ipc://PRODUCT_NAME_EN/RemoteObjectDT2, starts IPCCheckServer.exe from its own
// folder with its own arguments, waits for it to exit and prints every message it received.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using MessageObject;

namespace DetectionTool2
{
    class Program
    {
        static int Main(string[] args)
        {
            ChannelServices.RegisterChannel(new IpcServerChannel(DetectionContext.Instance.PRODUCT_NAME_EN), false);
            ChannelQueue queue = new ChannelQueue();
            RemotingServices.Marshal(queue, "RemoteObjectDT2");

            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IPCCheckServer.exe");
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            Process.Start(new ProcessStartInfo(server, arguments) { UseShellExecute = false }).WaitForExit();

            KeyValuePair<string, IpcMsg> msg;
            while (queue.TryTake(out msg, TimeSpan.Zero))
            {
                string extends = msg.Value.rtnExtends == null ? "" : string.Join(";", msg.Value.rtnExtends.Select(e => e.Key + "=" + e.Value));
                string line = string.Join("\t", msg.Key, msg.Value.rtnResut, msg.Value.rtnMsg, extends);
                Console.WriteLine(line.Replace("\r", "").Replace("\n", " "));
            }
            return 0;
        }
    }
}
