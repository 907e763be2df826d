using System;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// Marks check classes for GetCheckList; Xh defaults to -1 when unset.
    /// </summary>
    public class CheckMethodAttribute : Attribute
    {
        public CheckGroup GName;
        public string Des_CN = "";
        public int Xh = -1;
        /// <summary>
        /// Only the value "zalratix" changes how the check is filtered in the list.
        /// </summary>
        public string AreaFlag="";
    }
}
