using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace MessageObject.Bizlogic
{
    public class SSLHelper
    {
        public static readonly SSLHelper Instance = new SSLHelper();

        [DllImport("schannel.dll")]
        private static extern bool SslEmptyCache(IntPtr pszTargetName, uint dwFlags);

        /// <summary>
        /// Empties the SSL session cache; false when that cannot be done.
        /// </summary>
        public bool clearSslCatch()
        {
            try
            {
                return SslEmptyCache(IntPtr.Zero, 0);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class TimeHelper
    {
        /// <summary>
        /// Sets the current user's date and time formats that the key software needs.
        /// </summary>
        public static bool SetDateTimeFormat()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\International"))
                {
                    key.SetValue("sShortDate", "yyyy-MM-dd");
                    key.SetValue("sTimeFormat", "HH:mm:ss");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class CheckCommon
    {
        private static X509Store OpenMy(OpenFlags flags)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(flags);
            return store;
        }

        /// <summary>
        /// The number of certificates in the current user's personal store.
        /// </summary>
        public static int GetIECertCount()
        {
            X509Store store = OpenMy(OpenFlags.ReadOnly);
            int count = store.Certificates.Count;
            store.Close();
            return count;
        }

        /// <summary>
        /// True when nothing is left behind in the personal store: with special every certificate
        /// counts as left behind, without it only expired ones.
        /// </summary>
        public static bool HasCertRest(bool special)
        {
            X509Store store = OpenMy(OpenFlags.ReadOnly);
            bool clean = !store.Certificates.Cast<X509Certificate2>().Any(c => special || c.NotAfter < DateTime.Now);
            store.Close();
            return clean;
        }

        /// <summary>
        /// Removes every certificate from the personal store, so nothing is left behind however
        /// HasCertRest counts.
        /// </summary>
        public static void ClearCert()
        {
            X509Store store = OpenMy(OpenFlags.ReadWrite);
            store.RemoveRange(new X509Certificate2Collection(store.Certificates));
            store.Close();
        }
    }

    public class WebDownload
    {
        /// <summary>
        /// Downloads url to path; false when it fails.
        /// </summary>
        public static bool DownLoad(string url, string path)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
