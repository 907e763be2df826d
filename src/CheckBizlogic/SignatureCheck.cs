/*
 * Runs a real signing test only when the CA reports pin level 9; every other level passes at once.
 * The test copies test.pdf from the application folder to a new file in a filetemp subfolder. It
 * then has SignControl sign that copy with the caller's pin and the license key, and returns the
 * outcome.
 */
using IPCCheckServer.SignCheck;
using MessageObject;
using MessageObject.Bizlogic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.b证书检测, Des_CN = "签章检测", Xh = 7)]
    public class SignatureCheck : CheckBase
    {
        private const int HealthCheckPinLevel = 9;

        public override ChkMsg Check(object param)
        {
            string caType = DetectionContext.Instance.CAType;
            // CAType must parse as an integer, or Convert.ToInt32 throws out of Check.
            EpointCaDotNet.CABase ca = EPointCA.GetCAInstance(Convert.ToInt32(caType));
            int pinLevel = ca.CheckPinLevel();
            if (pinLevel != HealthCheckPinLevel)
            {
                return new ChkMsg() { rtnResut = true };
            }
            // param must be a Dictionary<string, string> holding "Pin", or the cast or lookup
            // throws.
            string pin = ((Dictionary<string, string>)param)["Pin"];
            string targetFilePath =  CopyPDFFile(Application.StartupPath, "test.pdf");
            bool signResult = SignControl.Instance.SignCheck(targetFilePath, pin, DetectionContext.Instance.LicenseKey);
            return new ChkMsg() { rtnResut = signResult };

        }

        private string CopyPDFFile(string dicPath, string fileName)
        {
            string sourceFilePath = Path.Combine(dicPath, fileName);
            FileInfo fileinfo = new FileInfo(sourceFilePath);
            if (!Directory.Exists(fileinfo.DirectoryName))//如果不存在就创建文件夹
            {
                Directory.CreateDirectory(fileinfo.DirectoryName);
            }
            FileOpi.CreateDir(fileinfo.DirectoryName + @"\filetemp\", false);
            // A GUID name gives each run its own copy, so test.pdf itself is never signed; the
            // source must exist.
            string targetFilePath = fileinfo.DirectoryName + @"\filetemp\" + Guid.NewGuid() + ".pdf";
            File.Copy(sourceFilePath, targetFilePath);//文件必须存在。
            return targetFilePath;
        }
    }
}
