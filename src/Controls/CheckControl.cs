/*
 * Detects whether three configured COM controls are registered, reads their versions, and looks
 * for a root certificate by subject text. The singleton lets configuration pick a subclass: a
 * class in this namespace named after SignatureName can override the virtual methods, with the
 * base class as fallback. Each control method reads its ProgID from DetectionContext.Controls
 * under keys ProgID01 to ProgID03 and hands it to the shared private resolve helpers.
 */
using MessageObject;
using MessageObject.Bizlogic;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Reflection;
using System;

namespace IPCCheckServer.Controls
{
    /// <summary>
    /// 控件工厂类
    /// </summary>
    public class CheckControl
    {
        private static CheckControl m_Instance = null;
        /// <summary>
        /// Created on first read. With SignatureName "Abc" the lookup is
        /// IPCCheckServer.Controls.Abc. If that type exists but does not derive from CheckControl,
        /// the as-cast yields null and the lookup repeats on the next read.
        /// </summary>
        public static CheckControl Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    Assembly thisExe = Assembly.GetExecutingAssembly();
                    string signatureName = DetectionContext.Instance.SignatureName;
                    string typeName = "IPCCheckServer.Controls." + signatureName;
                    Type t = thisExe.GetType(typeName);
                    if (t != null)
                    {
                        m_Instance = t.Assembly.CreateInstance(typeName) as CheckControl;
                    }
                    else
                    {
                        m_Instance = new CheckControl();
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// A ProgID counts as installed when RegHelper resolves it to a non-empty class GUID.
        /// </summary>
        private bool Check(string ProgID)
        {
            Guid aguid;

            RegHelper.CLSIDFromProgID(ProgID, out aguid);

            if (aguid != Guid.Empty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The version is looked up by the resolved GUID's string form; an unresolved ProgID yields
        /// an empty string rather than null.
        /// </summary>
        private string GetVersion(string ProgID)
        {
            Guid aguid;

            RegHelper.CLSIDFromProgID(ProgID, out aguid);

            if (aguid != Guid.Empty)
            {
                return RegHelper.GetVersion(aguid.ToString());

            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 数据签名控件-检测函数
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckSignature()
        {
            return Check(DetectionContext.Instance.Controls["ProgID01"]);
        }

        /// <summary>
        /// 数据签名控件-获取版本
        /// </summary>
        /// <returns></returns>
        public virtual string GetSignatureVersion()
        {
            return GetVersion(DetectionContext.Instance.Controls["ProgID01"]);
        }

        /// <summary>
        /// 文档签章{验签}控件-检测函数
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckDecryptObj()
        {
            return Check(DetectionContext.Instance.Controls["ProgID02"]);
        }
        /// <summary>
        /// 文档签章{验签}控件-获取版本
        /// </summary>
        /// <returns></returns>
        public virtual string GetDecryptObjVersion()
        {
            return GetVersion(DetectionContext.Instance.Controls["ProgID02"]);
        }

        /// <summary>
        /// 交易数据保密控件-检测函数
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckKeyObj()
        {
            return Check(DetectionContext.Instance.Controls["ProgID03"]);
        }
        /// <summary>
        /// 交易数据保密控件-获取版本
        /// </summary>
        /// <returns></returns>
        public virtual string GetKeyObjVersion()
        {
            return GetVersion(DetectionContext.Instance.Controls["ProgID03"]);
        }

        /// <summary>
        /// The base class always shows the root check; subclasses can override this.
        /// </summary>
        public virtual bool IsShowRoot()
        {
            return true;
        }
        /// <summary>
        /// 证书根密钥验证
        /// </summary>
        /// <param name="RootName"></param>
        /// <returns></returns>
        public virtual bool CheckRoot(string RootName)
        {
            // Searches only the current user's trusted root store, opened read-only, and closes it
            // on both the match and no-match paths. A match needs RootName at an index above 0 in
            // the Subject.
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (cert.Subject.IndexOf(RootName) > 0)
                {
                    store.Close();
                    return true;
                }
            }
            store.Close();
            return false;
        }
    }
}
