using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MessageObject
{
    /// <summary>
    /// The front-end's queue, published over .NET Remoting; the check server sends its results
    /// into it.
    /// </summary>
    public class ChannelQueue : MarshalByRefObject
    {
        private readonly BlockingCollection<KeyValuePair<string, IpcMsg>> queue = new BlockingCollection<KeyValuePair<string, IpcMsg>>();

        public void SendQueueMsg(KeyValuePair<string, IpcMsg> msg)
        {
            queue.Add(msg);
        }

        /// <summary>
        /// Takes the next message in the order sent; false when none came within the timeout.
        /// </summary>
        public bool TryTake(out KeyValuePair<string, IpcMsg> msg, TimeSpan timeout)
        {
            return queue.TryTake(out msg, timeout);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
