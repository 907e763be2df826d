using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Xunit;

namespace IPCCheckServer.Tests
{
    public class KeyJobTests
    {
        private static X509Certificate2 Pfx(string dir, string name)
        {
            // MakeCert writes every pfx with an empty password.
            return new X509Certificate2(Path.Combine(dir, name + ".pfx"), "");
        }

        [Fact]
        public void GetCertInfo_sends_the_two_certificates_of_the_key()
        {
            FrontEnd.SoftKeyDir = SoftKey.Make(DateTime.Now.AddDays(30));
            var info = FrontEnd.Run("GetCertInfo").Find("GetCertInfo");

            Assert.Equal("1", info.rtnResut);
            // The certificate comes back as ASCII text in rtnExtends; matching thumbprints shows
            // it is the same certificate as the key's pfx.
            Assert.Equal(Pfx(FrontEnd.SoftKeyDir, "sign").Thumbprint, new X509Certificate2(Encoding.ASCII.GetBytes(info.rtnExtends["Sign"])).Thumbprint);
            Assert.Equal(Pfx(FrontEnd.SoftKeyDir, "encrypt").Thumbprint, new X509Certificate2(Encoding.ASCII.GetBytes(info.rtnExtends["Encrypt"])).Thumbprint);
        }

        [Fact]
        public void CheckUserPin_accepts_only_the_key_PIN()
        {
            FrontEnd.SoftKeyDir = SoftKey.Make(DateTime.Now.AddDays(30));

            Assert.Equal("1", FrontEnd.Run("CheckUserPin 1234").Find("CheckUserPin").rtnResut);
            Assert.Equal("0", FrontEnd.Run("CheckUserPin 4321").Find("CheckUserPin").rtnResut);
            // The quoted empty argument sends an empty PIN, which must be refused like a wrong
            // one.
            Assert.Equal("0", FrontEnd.Run("CheckUserPin \"\"").Find("CheckUserPin").rtnResut);
        }

        [Fact]
        public void CheckExistCA_waits_for_a_key_and_answers_its_device_number()
        {
            // The directory starts empty, so the server must still be waiting after 2 s; making
            // the key in that same directory must then let it answer.
            FrontEnd.SoftKeyDir = SoftKey.NewDir();
            var server = FrontEnd.Start("CheckExistCA");
            Assert.False(server.WaitForExit(2000));

            SoftKey.Make(FrontEnd.SoftKeyDir, DateTime.Now.AddDays(30));
            var answer = FrontEnd.Collect(server).Find("CheckExistCA");
            Assert.Equal("1", answer.rtnResut);
            Assert.Equal("DEV-0001", answer.rtnMsg);
        }

        [Fact]
        public void Certificate_checks_follow_the_key_and_the_root_store()
        {
            // Every certificate in the current user's root store is removed, so the test root is
            // missing for the first run.
            X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            root.RemoveRange(new X509Certificate2Collection(root.Certificates));

            FrontEnd.SoftKeyDir = SoftKey.Make(DateTime.Now.AddDays(30), "9");
            var valid = FrontEnd.Run("DoCheckAction_Normal 1234 0");
            Assert.Equal("1", valid.Find("CheckUserPin").rtnResut);
            // DogNum carries the serial number of the sign certificate.
            Assert.Equal(Pfx(FrontEnd.SoftKeyDir, "sign").SerialNumber, valid.Find("CheckInitCheck").rtnExtends["DogNum"]);
            Assert.Equal("1", valid.Find("CheckSignData").rtnResut);
            Assert.Equal("1", valid.Find("CheckEncrypt").rtnResut);
            Assert.Equal("1", valid.Find("CheckCertValidDate").rtnResut);
            Assert.Equal("1", valid.Find("CheckDeviceNum").rtnResut);
            Assert.Equal("0", valid.Find("CheckRootControl").rtnResut);
            Assert.Equal("Test Root CA@#根证书未安装", valid.Find("CheckRootControl").Tip());
            // The key's control refuses the empty licence: the count fails and the signature
            // check, run because of it, fails too.
            Assert.Equal("0", valid.Find("CountOfSignature").rtnResut);
            Assert.StartsWith("error:", valid.Find("CountOfSignature").rtnMsg);
            Assert.Equal("0", valid.Find("SignatureCheck").rtnResut);

            // Installing a root named Test Root CA turns CheckRootControl to 1, and a key whose
            // certificates ended 30 days ago turns CheckCertValidDate to 0.
            root.Add(SoftKey.MakeCert(SoftKey.NewDir(), "root", "/CN=Test Root CA", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30)));
            FrontEnd.SoftKeyDir = SoftKey.Make(DateTime.Now.AddDays(-30));
            // With the signature count configured away, the signature check still runs (and
            // CheckIEVersion is configured away as in the system test).
            var expired = FrontEnd.Run("DoCheckAction_Normal 1234 0", "NoCheckDes_CN", "CountOfSignature,CheckIEVersion");
            Assert.Equal("ENDTHREAD", expired.Last().Key);
            Assert.Equal("1", expired.Find("SignatureCheck").rtnResut);
            Assert.Equal("1", expired.Find("CheckRootControl").rtnResut);
            Assert.Equal("0", expired.Find("CheckCertValidDate").rtnResut);
            Assert.StartsWith("#证书有效期@", expired.Find("CheckCertValidDate").Tip());
            root.RemoveRange(new X509Certificate2Collection(root.Certificates));
            root.Close();
        }
    }
}
