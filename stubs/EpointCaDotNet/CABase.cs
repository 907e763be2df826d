// Stand-in for the vendor's USB key library EpointCaDotNet and for the USB key itself, a device
// that is not rebuilt. The key is a soft key: the folder named by SOFTKEY_DIR (default: SoftKey
// beside the program) holds sign.pfx and encrypt.pfx (certificate with private key, no password)
// and key.txt with the lines pin=, device= and pinlevel=. No sign.pfx means no key is inserted.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EpointCaDotNet
{
    public class CABase
    {
        private X509Certificate2 signCert;
        private X509Certificate2 encryptCert;

        private static string KeyDir
        {
            get { return Environment.GetEnvironmentVariable("SOFTKEY_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoftKey"); }
        }

        private static bool Inserted
        {
            get { return File.Exists(Path.Combine(KeyDir, "sign.pfx")); }
        }

        /// <summary>
        /// The value of a line name=value of key.txt, "" when absent.
        /// </summary>
        private static string KeyValue(string name)
        {
            string file = Path.Combine(KeyDir, "key.txt");
            if (!File.Exists(file))
            {
                return "";
            }
            string line = File.ReadAllLines(file).FirstOrDefault(l => l.StartsWith(name + "="));
            return line == null ? "" : line.Substring(name.Length + 1).Trim();
        }

        private static X509Certificate2 LoadPfx(string name)
        {
            return new X509Certificate2(Path.Combine(KeyDir, name), "", X509KeyStorageFlags.Exportable);
        }

        private static string Pem(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return "";
            }
            return "-----BEGIN CERTIFICATE-----\n"
                + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks)
                + "\n-----END CERTIFICATE-----\n";
        }

        public int CAInit()
        {
            return 1;
        }

        public int EpCertInit(int index, string option1, string option2)
        {
            if (!Inserted)
            {
                return 0;
            }
            signCert = LoadPfx("sign.pfx");
            encryptCert = LoadPfx("encrypt.pfx");
            return 1;
        }

        public void EpCAClose()
        {
            signCert = null;
            encryptCert = null;
        }

        public string GetCertConext()
        {
            return Pem(signCert);
        }

        public string GetCertEncrypt()
        {
            return Pem(encryptCert);
        }

        public string GetCertValidDate()
        {
            return signCert == null ? "" : signCert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string GetCertSN()
        {
            return signCert == null ? "" : signCert.SerialNumber;
        }

        /// <summary>
        /// The value of one field of the signing certificate's subject, e.g. "G=".
        /// </summary>
        public string GetCertDN(string field)
        {
            if (signCert == null)
            {
                return "";
            }
            string part = signCert.Subject.Split(',').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith(field));
            return part == null ? "" : part.Substring(field.Length);
        }

        public string EpSignData(string base64Data, int option)
        {
            if (signCert == null)
            {
                return "";
            }
            byte[] signature = signCert.GetRSAPrivateKey().SignData(Convert.FromBase64String(base64Data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }

        public string EpDataVerify(string data, string cert, string sign, int option1, string option2, int option3, int option4)
        {
            X509Certificate2 x509 = new X509Certificate2(Encoding.ASCII.GetBytes(cert));
            bool verified = x509.GetRSAPublicKey().VerifyData(Convert.FromBase64String(data), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return verified ? "1" : "0";
        }

        public string GetEncryptSK(string data, string option)
        {
            byte[] encrypted = encryptCert.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes(data), RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(encrypted);
        }

        public string GetDecryptSK(string data)
        {
            byte[] decrypted = encryptCert.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(data), RSAEncryptionPadding.Pkcs1);
            return Encoding.UTF8.GetString(decrypted);
        }

        /// <summary>
        /// 1 right PIN, 0 wrong; -1 when no key is inserted (a device error).
        /// </summary>
        public int Ep_CheckUserPin(string pin)
        {
            if (!Inserted)
            {
                return -1;
            }
            return KeyValue("pin") == pin ? 1 : 0;
        }

        public bool NeedRootCheck()
        {
            return true;
        }

        public string GetDeviceNum()
        {
            return Inserted ? KeyValue("device") : "";
        }

        public string CheckCert()
        {
            return Inserted ? "1" : "0";
        }

        public int CheckPinLevel()
        {
            int level;
            int.TryParse(KeyValue("pinlevel"), out level);
            return level;
        }

        /// <summary>
        /// Needs the licence of the vendor's control, which this stand-in never grants.
        /// </summary>
        public string GetDeviceNumWithLic(string licence)
        {
            return "";
        }
    }
}
