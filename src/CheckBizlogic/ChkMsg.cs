using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 检测信息
    /// </summary>
    public class ChkMsg
    {

        /// <summary>
        /// 消息头
        /// </summary>
        public string msgHead;
        /// <summary>
        /// 消息类型
        /// </summary>
        public string msgType;
        /// <summary>
        /// 检测结果
        /// </summary>
        public bool rtnResut;
        /// <summary>
        /// 返回信息
        /// </summary>
        public string rtnMsg;
        /// <summary>
        /// 扩展数据
        /// </summary>
        public Dictionary<string, string> rtnExtends;

    }
}
