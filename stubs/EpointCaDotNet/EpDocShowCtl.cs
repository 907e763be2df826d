// Stand-in for the vendor's PDF signature control in the key library EpointCaDotNet. Both calls
// need the licence of the vendor's control, which this stand-in never grants.
using System;

namespace Epoint.ZTB.WebControls
{
    public class EpDocShowCtl
    {
        public interface IPdf
        {
            int GetImgCnt(string licence);

            bool SignCheck(string pdfPath, string pin, string licence);
        }

        public class PDFDefault : IPdf
        {
            public int GetImgCnt(string licence)
            {
                throw new UnauthorizedAccessException("licence refused");
            }

            public bool SignCheck(string pdfPath, string pin, string licence)
            {
                return false;
            }
        }
    }
}
