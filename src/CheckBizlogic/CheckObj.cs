/*
 * Plain holder pairing a pass/fail flag with its text.
 */
namespace IPCCheckServer.CheckBizlogic
{
    public class CheckObj
    {
        public bool Result { get; set; }
        public string ResultInfo { get; set; }
    }
}
