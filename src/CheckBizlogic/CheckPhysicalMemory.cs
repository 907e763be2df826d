/*
 * Passes when WMI reports more than 7,700,000,000 bytes of physical memory, about 7.17 GiB, and
 * otherwise attaches a CheckMsgTip upgrade text. Like the Flash check, it passes without querying
 * when HasControl is not "0". Any WMI or conversion exception becomes a failed result with a
 * "检测失败" tip instead of propagating.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using System;
using System.Collections.Generic;
using System.Management;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 系统内存检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "系统内存检测", Xh = 69, AreaFlag = "zalratix")]
    public class CheckPhysicalMemory : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            if (!DetectionContext.Instance.HasControl.Equals("0"))//不需要检测
            {
                ChkMsg result = new ChkMsg();
                result.rtnResut = true;

                return result;
            }
            long memory = 0;

            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_ComputerSystem"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        // With several instances the last one's value wins; a null property
                        // converts to 0 and therefore fails.
                        memory = Convert.ToInt64(mo["TotalPhysicalMemory"]);
                        mo.Dispose();
                    }
                }
                ChkMsg result = new ChkMsg();
                // Example: an 8 GiB machine reports 8,589,934,592 bytes and passes; a 4 GiB
                // machine reports 4,294,967,296 and fails.
                if (memory > 7700000000L)
                {
                    result.rtnResut = true;
                    return result;
                }
                else
                {
                    result.rtnResut = false;
                    result.rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "当前操作系统无法满足最低需求，请升级！" } };
                    return result;
                }
            }
            catch (Exception)
            {
                ChkMsg result = new ChkMsg();
                result.rtnResut = false;
                result.rtnExtends = new Dictionary<string, string> { { "CheckMsgTip", "检测失败" } };
                return result;
            }
        }
    }
}
