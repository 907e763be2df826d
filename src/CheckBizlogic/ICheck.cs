using IPCCheckServer.CheckBizlogic;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 检查接口
    /// </summary>
    interface ICheck
    {
        /// <summary>
        /// Each check receives its caller's state object and returns its result as a ChkMsg.
        /// </summary>
        ChkMsg Check(object obj);
    }
}

namespace IPCCheckServer.Bizlogic
{
    /// <summary>
    /// 处理方法
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public delegate ChkMsg DoHandler(object obj);

   
}
