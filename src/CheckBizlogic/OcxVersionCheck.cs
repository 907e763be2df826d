/*
 * A check that ignores its parameter and always reports rtnResut true.
 */
namespace IPCCheckServer.CheckBizlogic
{
    public class OcxVersionCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            ChkMsg chk = new ChkMsg();

            chk.rtnResut = true;
            return chk;
        }
    }
}
