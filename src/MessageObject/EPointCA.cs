using System.Collections.Generic;
using EpointCaDotNet;

namespace MessageObject.Bizlogic
{
    /// <summary>
    /// Hands the checks' calls on to the key library: one CABase per CA type for the life of the
    /// process, and the calls without a type go to the one last given to CAInit or Ep_CheckUserPin.
    /// </summary>
    public static class EPointCA
    {
        /// <summary>
        /// One CABase per type is kept for the process, so state an instance holds survives from
        /// one check to the next.
        /// </summary>
        private static readonly Dictionary<int, CABase> instances = new Dictionary<int, CABase>();
        /// <summary>
        /// Null until CAInit or Ep_CheckUserPin runs. The other calls dereference it, so before
        /// that they throw NullReferenceException.
        /// </summary>
        private static CABase current;

        public static CABase GetCAInstance(int caType)
        {
            CABase ca;
            if (!instances.TryGetValue(caType, out ca))
            {
                ca = new CABase();
                instances.Add(caType, ca);
            }
            return ca;
        }

        public static int CAInit(int caType)
        {
            current = GetCAInstance(caType);
            return current.CAInit();
        }

        public static int Ep_CheckUserPin(int caType, string pin)
        {
            // current moves before the check, so it changes even when the PIN is wrong.
            current = GetCAInstance(caType);
            return current.Ep_CheckUserPin(pin);
        }

        public static int EpCertInit(int index, string option1, string option2)
        {
            // Acts on the type selected last. Selecting another type after EpCertInit makes the
            // getters read a different instance.
            return current.EpCertInit(index, option1, option2);
        }

        public static void EpCAClose()
        {
            current.EpCAClose();
        }

        public static string GetCertConext()
        {
            return current.GetCertConext();
        }

        public static string GetCertEncrypt()
        {
            return current.GetCertEncrypt();
        }

        public static string GetCertValidDate()
        {
            return current.GetCertValidDate();
        }

        public static string GetCertSN()
        {
            return current.GetCertSN();
        }

        public static string GetCertDN(string field)
        {
            return current.GetCertDN(field);
        }

        public static string EpSignData(string base64Data, int option)
        {
            return current.EpSignData(base64Data, option);
        }

        public static string EpDataVerify(string data, string cert, string sign, int option1, string option2, int option3, int option4)
        {
            return current.EpDataVerify(data, cert, sign, option1, option2, option3, option4);
        }

        public static string GetEncryptSK(string data, string option)
        {
            return current.GetEncryptSK(data, option);
        }

        public static string GetDecryptSK(string data)
        {
            return current.GetDecryptSK(data);
        }
    }
}
