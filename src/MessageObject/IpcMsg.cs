using System;
using System.Collections.Generic;

namespace MessageObject
{
    /// <summary>
    /// One result sent to the front-end.
    /// </summary>
    [Serializable]
    public class IpcMsg
    {
        public string msgHead;
        public string msgType;
        public string rtnResut;
        public string rtnMsg;
        public Dictionary<string, string> rtnExtends;

        public bool IsTrue()
        {
            // Only the exact string "1" counts; null, "0" or any other text is false.
            return rtnResut == "1";
        }
    }

    public enum CertType
    {
        Sign,
        Encrypt
    }
}
