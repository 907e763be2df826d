/*
 * Checks a PIN against the inserted key through the DocEdit ActiveX control. The control is hosted
 * in a Form that is never shown, so the control gets initialised inside a container.
 */
using System;
using System.Windows.Forms;
namespace IPCCheckServer.Helpers
{
    public class IWebOAHelper
    {
        public static bool CheckUserPin(string pin)
        {
            //检测用户是否插了对的key
            AxIWEBOALib.AxDocEdit axDocEdit = new AxIWEBOALib.AxDocEdit();
            // Disposing the form disposes the hosted control with it.
            using (Form form = new Form())
            {
                ((System.ComponentModel.ISupportInitialize)(axDocEdit)).BeginInit();
                form.Controls.Add(axDocEdit);
                ((System.ComponentModel.ISupportInitialize)(axDocEdit)).EndInit();
                string keyType = MessageObject.DetectionContext.Instance.KeyType;
                string cspName = MessageObject.DetectionContext.Instance.CSPName;
                // KeyType must parse as an integer, and only a return of 1 counts as a correct
                // PIN.
                int result = axDocEdit.CheckUserPin(Convert.ToInt32(keyType), pin, cspName);
                if (result == 1)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
