// Stand-in for the ActiveX wrapper AxIWEBOALib.AxDocEdit of the vendor's document control: it
// checks the PIN against the soft key of the EpointCaDotNet stand-in.
using System.ComponentModel;
using System.Windows.Forms;
using EpointCaDotNet;

namespace AxIWEBOALib
{
    public class AxDocEdit : Control, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// 1 when the PIN is the key's, else 0.
        /// </summary>
        public int CheckUserPin(int keyType, string pin, string cspName)
        {
            return new CABase().Ep_CheckUserPin(pin) == 1 ? 1 : 0;
        }
    }
}
