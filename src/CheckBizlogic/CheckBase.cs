namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 所有操作的积累 方便检查器
    /// </summary>
    public class CheckBase : ICheck
    {
        /// <summary>
        /// 检测方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual ChkMsg Check(object obj)
        {
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = true;
            chkMsg.rtnMsg = "默认返回True请确认是否存在方法";
            return chkMsg;
        }
        /// <summary>
        /// 修复方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual ChkMsg  Repair(object obj)
        {
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = true;
            chkMsg.rtnMsg = "默认返回True请确认是否存在方法";
            return chkMsg;
        }
    }
}
