/*
 * Runs named check classes by reflection and lists the ones that carry a CheckMethodAttribute.
 * GetCheckList scans the assembly that defines CheckBase. AutoCheck and AutoRepair build a full
 * type name from a short class name and create the instance once. They keep it in a static cache
 * that both methods share, so a check object and its state persist between calls. Errors in either
 * method are written to the caller's logger rather than thrown, and Dispose drops that shared
 * cache.
 */
using IPCCheckServer.CheckBizlogic;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;

namespace IPCCheckServer.Bizlogic
{
   public class CheckEngine : IDisposable
    {
        /// <summary>
        /// Creates the single engine on the first call and returns it afterwards. The constructor
        /// is private, so this is the only way to get an engine. The check cache is static either
        /// way.
        /// </summary>
        public static CheckEngine Instance()
        {
            if (m_CheckEngine == null)
            {
                m_CheckEngine = new CheckEngine();
            }
            return m_CheckEngine;
        }

        private CheckEngine()
        {

        }

        /// <summary>
        /// Builds a table with columns CName, GName, Des_CN and Xh. It adds one row per type whose
        /// direct base class is CheckBase, that carries the attribute, and that DetectionContext
        /// accepts. Types that reach CheckBase through another class are skipped, and rows follow
        /// GetTypes order, not Xh. Example: SignatureCheck leaves AreaFlag empty, so it passes true
        /// and "签章检测" to the filter. If accepted, it adds the row
        /// IPCCheckServer.CheckBizlogic.SignatureCheck, b证书检测, 签章检测, 7.
        /// </summary>
        public static DataTable GetCheckList()
        {
            Type baseType = typeof(CheckBase);
            Assembly asb = Assembly.GetAssembly(baseType);
        
            DataTable dtGroupList = new DataTable("ff");
            dtGroupList.Columns.Add("CName", typeof(string));
            dtGroupList.Columns.Add("GName", typeof(string));
            dtGroupList.Columns.Add("Des_CN", typeof(string));
            dtGroupList.Columns.Add("Xh", typeof(int));
            foreach (Type type in asb.GetTypes())
            {
                if (type.BaseType == baseType)
                {
                    // Attributes inherited from base classes are included, and only the first one
                    // returned is read.
                    object[] attris = type.GetCustomAttributes(typeof(CheckMethodAttribute), true);
                    if (attris != null && attris.Length > 0)
                    {
                        CheckMethodAttribute checkMethodAttr = attris[0] as CheckMethodAttribute;
        
                        // The first argument is true unless AreaFlag is "zalratix";
                        // DetectionContext decides from it and Des_CN whether the row is listed.
                        if (MessageObject.DetectionContext.IsCheckDes_CN(!checkMethodAttr.AreaFlag.Equals("zalratix"),checkMethodAttr.Des_CN))
                        {
                            DataRow dr = dtGroupList.NewRow();
                            dr[0] = type.FullName;
                            dr[1] = checkMethodAttr.GName;
                            dr[2] = checkMethodAttr.Des_CN;
                            dr[3] = checkMethodAttr.Xh;
                            dtGroupList.Rows.Add(dr);
                        }
                    }
                }
            }
            return dtGroupList;
        }

        public ChkMsg AutoCheck(ILog logger, string className, object state = null)
        {
            ChkMsg checkResult = new ChkMsg();
            // Callers pass the bare class name, so "SignatureCheck" becomes
            // IPCCheckServer.CheckBizlogic.SignatureCheck. A type name without an assembly name is
            // looked up only in the calling assembly and mscorlib.
            string typeName = "IPCCheckServer.CheckBizlogic." + className;          
            try
            {
                ICheck check = null;
                if (checkJobCache.ContainsKey(typeName))
                {
                    check = checkJobCache[typeName];
                }
                else
                {
                    // A name that does not resolve gives CreateInstance a null type, which throws,
                    // and the catch turns that into a failed result. A created instance is cached
                    // under the full name, so later AutoCheck and AutoRepair calls for it reuse
                    // the same object.
                    check = System.Activator.CreateInstance(Type.GetType(typeName)) as CheckBase;
                    checkJobCache.Add(typeName, check);
                }
                
                checkResult = check.Check(state);
            }
            catch (Exception ex)
            {
                // Any failure returns a fresh ChkMsg with rtnResut false and no message, and the
                // exception details go only to the log.
                logger.Error("AutoCheck " + className, ex);
                ChkMsg msg = new ChkMsg();
                msg.rtnResut = false;
                return msg;
            }

            return checkResult;
        }

        public ChkMsg AutoRepair(ILog logger, string className, object param = null)
        {
            ChkMsg checkResult = new ChkMsg();            
            string typeName = "IPCCheckServer.CheckBizlogic." + className;
            try
            {
                ICheck check = null;
                if (checkJobCache.ContainsKey(typeName))
                {
                    check = checkJobCache[typeName];
                }
                else
                {
                    check = System.Activator.CreateInstance(Type.GetType(typeName)) as CheckBase;
                    checkJobCache.Add(typeName, check);
                }

                // Repair is virtual, so a check that does not override it gets CheckBase's default
                // result.
                checkResult = (check as CheckBase).Repair(param);
            }
            catch (Exception ex)
            {
                // Unlike AutoCheck, a failure here returns the ChkMsg created before the try
                // rather than one with rtnResut set to false.
                logger.Error("AutoRepair " + className, ex);
            }
            return checkResult;
        }

        /// <summary>
        /// Keyed by full type name and static, so every caller shares it. Entries are never removed
        /// one by one; only Dispose drops the whole dictionary.
        /// </summary>
        static Dictionary<string, ICheck> checkJobCache = new Dictionary<string, ICheck>();
        static CheckEngine m_CheckEngine = null;

        public void Dispose()
        {
            // Because the cache is static, this affects every user of the engine. Later AutoCheck
            // and AutoRepair calls then fail inside their try and are logged.
            checkJobCache = null;
        }
    }
}
