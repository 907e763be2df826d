/*
 * Numbered groups that check classes name in their attribute so they are sorted and shown
 * together.
 */
namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 功能组
    /// </summary>
    public enum CheckGroup
    {
        a建议修复项 = 0,
        b证书检测 = 1,
        e控件检测 = 2,
        h系统检测 = 3
    }
}
