using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace IPCCheckServer.Tests
{
    /// <summary>
    /// Test certificates and soft keys, made with openssl.
    /// </summary>
    public static class SoftKey
    {
        /// <summary>
        /// A fresh GUID-named directory per key, so the index, serial and pfx files of two keys
        /// never mix.
        /// </summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "softkey-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Makes dir/name.pfx (no password, PKCS#12 that Mono reads) valid from start to end.
        /// </summary>
        public static X509Certificate2 MakeCert(string dir, string name, string subject, DateTime start, DateTime end)
        {
            // unique_subject=no lets the sign and encrypt certificates share one subject in one
            // database; serials come from -rand_serial.
            File.WriteAllText(Path.Combine(dir, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\nserial=serial\nnew_certs_dir=.\npolicy=p\ndefault_md=sha256\nunique_subject=no\n[p]\ncommonName=supplied\n");
            // Appending nothing creates index.txt when absent and keeps it intact when a second
            // certificate is made in the same directory.
            File.AppendAllText(Path.Combine(dir, "index.txt"), "");
            // openssl ca takes explicit UTC start and end times (14 digits plus Z), so a
            // certificate can lie wholly in the past. The subject sits in single quotes inside a
            // double-quoted bash -c, so it must hold no quotes; the SHA1/3DES PKCS#12 options are
            // what Mono reads, and "pass:" gives the empty password.
            string script = string.Format(
                "openssl req -new -newkey rsa:2048 -nodes -keyout {0}.key -out {0}.csr -subj '{1}'"
                + " && openssl ca -selfsign -batch -config ca.cnf -keyfile {0}.key -in {0}.csr -startdate {2:yyyyMMddHHmmss}Z -enddate {3:yyyyMMddHHmmss}Z -rand_serial -notext -out {0}.crt"
                + " && openssl pkcs12 -export -in {0}.crt -inkey {0}.key -out {0}.pfx -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:",
                name, subject, start.ToUniversalTime(), end.ToUniversalTime());
            ProcessStartInfo info = new ProcessStartInfo("bash", "-c \"" + script + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
                RedirectStandardError = true
            };
            Process openssl = Process.Start(info);
            // Standard error is read to the end before waiting, so a full pipe cannot stall
            // openssl; its text becomes the assert message.
            string errors = openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            Assert.True(openssl.ExitCode == 0, errors);
            return new X509Certificate2(Path.Combine(dir, name + ".pfx"), "");
        }

        /// <summary>
        /// A soft key with PIN 1234 and device number DEV-0001; its certificates end on end.
        /// </summary>
        public static string Make(string dir, DateTime end, string pinLevel = "0")
        {
            // Starting 60 days back keeps the start before an end in the past, such as 30 days
            // ago.
            MakeCert(dir, "sign", "/CN=Soft Key User", DateTime.Now.AddDays(-60), end);
            MakeCert(dir, "encrypt", "/CN=Soft Key User", DateTime.Now.AddDays(-60), end);
            File.WriteAllText(Path.Combine(dir, "key.txt"), "pin=1234\ndevice=DEV-0001\npinlevel=" + pinLevel + "\n");
            return dir;
        }

        public static string Make(DateTime end, string pinLevel = "0")
        {
            return Make(NewDir(), end, pinLevel);
        }
    }
}
