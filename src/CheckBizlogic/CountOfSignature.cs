/*
 * Returns the signature image count from SignControl for the configured license key as rtnMsg,
 * with rtnResut true. When NoCheckDes_CN contains "SignatureCheck", it returns success with an
 * empty message instead. Exceptions become rtnResut false with "error:", the message and the stack
 * trace. It has no CheckMethodAttribute, so GetCheckList leaves it out, but AutoCheck can still
 * run it by name.
 */
using System;
using System.Linq;

namespace IPCCheckServer.CheckBizlogic
{
    public class CountOfSignature : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                //配置为不检测签章时直接返回
                if (MessageObject.DetectionContext.Instance.NoCheckDes_CN.Contains("SignatureCheck"))
                {
                    ChkMsg chkEnd = new ChkMsg();
                    chkEnd.rtnResut = true;
                    chkEnd.rtnMsg = "";
                    return chkEnd;
                }
                int imgCount = IPCCheckServer.SignCheck.SignControl.Instance.GetImgCnt(MessageObject.DetectionContext.Instance.LicenseKey);
               
                ChkMsg chk = new ChkMsg();
                chk.rtnResut = true;
                chk.rtnMsg = imgCount.ToString();
                return chk;
            }
            catch (Exception ex)
            {
                ChkMsg chkErr = new ChkMsg();
                chkErr.rtnResut = false;
                chkErr.rtnMsg = "error:" + ex.Message + ex.StackTrace;
                return chkErr;
            }
        }
    }
}
