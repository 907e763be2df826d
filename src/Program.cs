/*
 * Runs as a short-lived helper process: Main constructs DoJob, which sets up logging and a
 * remoting proxy to the front-end's IPC server, then invokes the public DoJob method named by the
 * first command-line argument. Each operation reports its results as IpcMsg messages pushed onto
 * that shared ChannelQueue, usually one message per check keyed by its action name. Batch
 * operations finish with an ENDTHREAD message. Check and repair results come from CheckEngine by
 * action name and are also kept in ckMap for the final pass/fail decision. Once the invoked method
 * returns or throws, the process kills IPCCheckServer processes and exits.
 */
using IPCCheckServer.Bizlogic;
using log4net;
using log4net.Config;
using MessageObject;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections.Generic;
using System.Linq;
using IPCCheckServer.CheckBizlogic;
using System.Windows.Forms;
using MessageObject.Bizlogic;
using System.Data;
using MessageObject.Helpers;
using EpointCaDotNet;

namespace IPCCheckServer
{
    /// <summary>
    /// One instance per process; its logger and ChannelQueue proxy are ready once the constructor
    /// returns, and the public methods rely on both.
    /// </summary>
    public class DoJob
    {
        public ILog logger { get; set; }

        public DoJob()
        {
            // Logging is configured before the logger is fetched, so the fetched logger uses the
            // configured level and name.
            LogConfig.InitLog4netCfg(DetectionContext.Instance.LogLevel, DetectionContext.Instance.TOOL_NAME + "IPC");
            logger = LogManager.GetLogger("Logger");
            // Connecting in the constructor means a remoting failure surfaces before Main's try
            // block and reaches the unhandled-exception handler.
            obj = ConnectServer();
        }

        /// <summary>
        /// 用于发送消息
        /// </summary>
        public ChannelQueue obj
        {
            get;
            set;
        }


        #region 证书信息
        public void GetCertInfo()
        {
            string userCertContext = "";
            string signCertContext = "";
            try
            {

                // A CAType that is not an integer throws FormatException here, and the catch
                // reports it as rtnResut "0".
                EPointCA.CAInit(Int32.Parse(DetectionContext.Instance.CAType));
                EPointCA.EpCertInit(0, "", "");
                userCertContext = EPointCA.GetCertConext();
                signCertContext = EPointCA.GetCertEncrypt();

                EPointCA.EpCAClose();

                // The success message carries both certificates in rtnExtends, keyed by the
                // CertType names Sign and Encrypt.
                IpcMsg sendMsg = new IpcMsg
                {
                    msgHead = "CertInfo",
                    msgType = "GetCertInfo",
                    rtnResut = "1",
                    rtnExtends = new Dictionary<string, string>
                    {
                        { CertType.Sign.ToString(), userCertContext },
                        { CertType.Encrypt.ToString(), signCertContext}
                    }
                };

                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("GetCertInfo", sendMsg));
            }
            catch (Exception ex)
            {
                logger.Error(MethodBase.GetCurrentMethod().DeclaringType.ToString(), ex);

                // The failure message has the same head and type, with rtnResut "0", no extends
                // and the exception text, so the front-end still gets a GetCertInfo reply.
                IpcMsg sendMsg = new IpcMsg
                {
                    msgHead = "CertInfo",
                    msgType = "GetCertInfo",
                    rtnResut = "0",
                    rtnExtends = null,
                    rtnMsg = ex.Message
                };

                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("GetCertInfo", sendMsg));
            }
        }

        string GetCertVersion()
        {
            string version = "V3";

            return version;
        }

        #endregion
        /// <summary>
        /// Every message packed by the check and repair helpers is recorded here by action name.
        /// Dictionary.Add throws on a repeated name, so each action can be packed only once per
        /// DoJob.
        /// </summary>
        public Dictionary<string, IpcMsg> ckMap = new Dictionary<string, IpcMsg>();
        /// <summary>
        /// checktype "0" adds the PIN, certificate and signature checks ahead of the control,
        /// system and display checks; any other value, including the default empty string, runs
        /// only the latter. The Pin entry in data is passed as state to the checks that take it.
        /// </summary>
        public bool DoCheckAction_Normal(string m_pin = "", string checktype = "")
        {
            CheckEngine engine = CheckEngine.Instance();

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Pin", m_pin);
            logger.Info("开始检测");
            if (checktype == "0")
            {
                CheckAndPackMsg("CheckUserPin", null, data);
                logger.Info("证书检测");
                logger.Debug("CheckRootControl...");
                CheckAndPackMsg("CheckRootControl");

                logger.Debug("CheckUnitInit...");
                CheckAndPackMsg("CheckUnitInit");

                logger.Debug("CheckCAProjectNum");
                CheckAndPackMsg("CheckCAProjectNum");

                logger.Debug("CheckInitCheck...");
                CheckAndPackMsg("CheckInitCheck");

                logger.Debug("CheckSignData...");
                CheckAndPackMsg("CheckSignData");

                logger.Debug("CheckEncrypt...");
                CheckAndPackMsg("CheckEncrypt");

                logger.Debug("CheckCertValidDate...");
                CheckAndPackMsg("CheckCertValidDate");

                logger.Info("签章检测");
                if (!DetectionContext.Instance.HasSign.Equals("0"))
                {
                    logger.Debug("CountOfSignature...");
                    // The count result is kept because its rtnResut and rtnMsg decide which
                    // SignatureCheck variant below is sent.
                    ChkMsg countMsg = CheckAndPackMsg("CountOfSignature", null, data);

                    logger.Debug("SignatureCheck...");
                    // rtnMsg carries the signature count; a count other than "0" triggers the real
                    // signature check, and so does a count configured away (null).
                    if (countMsg != null && countMsg.rtnResut && !countMsg.rtnMsg.Equals("0"))
                    {
                        //检测签名
                        CheckAndPackMsg("SignatureCheck", null, data);
                    }
                    else if (countMsg == null || countMsg.rtnMsg.Contains("error"))
                    {
                        //如果获取签名个数的方法报异常，也要检测一次签名，防止出现在原有未知BUG
                        CheckAndPackMsg("SignatureCheck", null, data);
                    }
                    else
                    {
                        logger.Info("因为是副锁所以签章检测直接返回成功");
                        // Passing a prebuilt passing ChkMsg makes CheckAndPackMsg send it without
                        // running the engine's SignatureCheck.
                        CheckAndPackMsg("SignatureCheck", new ChkMsg { rtnResut = true, rtnMsg = "" });
                    }
                }

                logger.Debug("CheckDeviceNum...");
                CheckAndPackMsg("CheckDeviceNum");





            }
            logger.Info("控件检测");
            logger.Debug("CheckSignnatureControl...");
            CheckAndPackMsg("CheckSignnatureControl");

            logger.Debug("CheckDecryptControl...");
            CheckAndPackMsg("CheckDecryptControl");

            logger.Debug("CheckKeyControl...");
            CheckAndPackMsg("CheckKeyControl");


            logger.Info("核心组件检测");
            CheckAndPackMsg("CoreDllCheck");
            logger.Info("系统检测");
            logger.Debug("RegCheck...");
            CheckAndPackMsg("RegCheck");

            logger.Debug("FIPSCheck...");
            CheckAndPackMsg("FIPSCheck");

            logger.Debug("SSLCheck...");
            CheckAndPackMsg("SSLCheck");

            logger.Debug("WordSaveAsPdfCheck...");
            CheckAndPackMsg("WordSaveAsPdfCheck");

            logger.Debug("CommonFontCheck...");
            CheckAndPackMsg("CommonFontCheck");


            logger.Debug("CheckTimeEnvironment...");
            CheckAndPackMsg("CheckTimeEnvironment");

            logger.Debug("TimeCheck...");
            CheckAndPackMsg("TimeCheck");


            logger.Debug("CheckAddWebSite...");
            CheckAndPackMsg("CheckAddWebSite");

            logger.Debug("WebSafeSet...");
            CheckAndPackMsg("WebSafeSet");
            logger.Info("环境检测");


            logger.Info("检测完成");

            logger.Info("默认项修复");

            CheckAndPackMsg("BigFileUpOCXOpen");

            logger.Info("默认项修复完成");

            //传给前台显示
            CheckAndPackMsg("CheckControlInit", null, null, false);
            // These display items pass isCACheck false to DetectionContext.IsCheckDes_CN, which
            // decides whether each is run and sent at all.
            CheckAndPackMsg("CheckWebCompView", null, null, false);
            CheckAndPackMsg("CheckVideoExist", null, null, false);
            CheckAndPackMsg("CheckAudioExist", null, null, false);
            CheckAndPackMsg("CheckIEVersion", null, null, false);
            CheckAndPackMsg("CheckNetSpeed", null, null, false);
            CheckAndPackMsg("CheckCardVersion", null, null, false);




            CheckAndPackMsg("CheckSysVersion", null, null, false);

            CheckAndPackMsg("CheckHKWS");

            CheckAndPackMsg("CheckEpdriver");

            CheckAndPackMsg("CheckPhysicalMemory");

            CheckAndPackMsg("CheckFlashDrive");

            CheckAndPackMsg("ClearCert");
            // Closes the CA session only for checktype "0" runs whose HasControl setting is not
            // "0".
            if (!DetectionContext.Instance.HasControl.Equals("0") && checktype == "0")
            {
                EPointCA.EpCAClose();
            }
            System.Threading.Thread.Sleep(500);
            // ENDTHREAD is sent after all check messages, so it marks the end of the batch for the
            // receiver.
            SendEndKeys(obj);

            logger.Info("Send end msg...");
            // Returns false as soon as any recorded IpcMsg reports IsTrue, and true otherwise,
            // including when nothing was recorded.
            foreach (var item in ckMap)
            {
                if (item.Value.IsTrue())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Static, so a caller holding only a ChannelQueue can send it; the key and msgType are
        /// both ENDTHREAD.
        /// </summary>
        public static void SendEndKeys(ChannelQueue obj)
        {

            obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("ENDTHREAD", new IpcMsg
            {
                msgHead = "Check",
                msgType = "ENDTHREAD",
                rtnResut = "1",
                rtnMsg = ""
            }));
        }

        /// <summary>
        /// Main sends this when the invoked method throws; it has the same shape as ENDTHREAD but
        /// uses the BADENDTHREAD key and type.
        /// </summary>
        public void SendExceptionKeys(ChannelQueue obj)
        {

            obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("BADENDTHREAD", new IpcMsg
            {
                msgHead = "Check",
                msgType = "BADENDTHREAD",
                rtnResut = "1",
                rtnMsg = ""
            }));
        }

        public static ChannelQueue ConnectServer()
        {
            IpcClientChannel ch = new IpcClientChannel();
            // Passing false for ensureSecurity registers the channel without requiring security;
            // only the constructor calls this method, so registration happens once per process.
            ChannelServices.RegisterChannel(ch, false);
            ChannelQueue obj = (ChannelQueue)Activator.GetObject(
                typeof(ChannelQueue),
                "ipc://" + DetectionContext.Instance.PRODUCT_NAME_EN + "/RemoteObjectDT2");
            return obj;
        }

        /// <summary>
        /// 检测usbkey状态
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public void CheckUserPin(string pin)
        {
            // Only the PIN length is logged; a null pin throws here, outside the try block.
            logger.Info("DoJob>CheckUserPin" + pin.Length);
            Dictionary<string, string> data = new Dictionary<string, string>();
            try
            {
                data.Add("Pin", pin);

                CheckUserPinMsg(data);
            }
            catch (Exception ex)
            {
                logger.Error("CheckUserPin>>>", ex);
            }
        }


        /// <summary>
        /// 检查是否有锁证书
        /// </summary>
        public void CheckExistCA()
        {
            string result = "";
            try
            {
                // Polls every 500 ms until the CA reports a non-empty device number. There is no
                // timeout, so the loop runs until a device appears or GetDeviceNum throws.
                while (true)
                {
                    result = GetDeviceNum();
                    if (result != null && result != "")
                    {
                        break;

                    }

                    System.Threading.Thread.Sleep(500);

                }

                string projectNum = GetProjectNum();
                // GetProjectNum always returns "1" here, so the region warning is never sent.
                if (!projectNum.Equals("1"))
                {
                    if (projectNum.Equals("0"))//没锁 提示
                    {
                        obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("CheckExistCA", new IpcMsg
                        {
                            msgHead = "ExistCA",
                            msgType = "CheckExistCA",
                            rtnResut = "2",
                            rtnMsg = "非本地区锁"
                        }));
                    }
                }

                // rtnResut "1" carries the device number in rtnMsg; an exception instead sends
                // rtnResut "0" with its message.
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("CheckExistCA", new IpcMsg
                {
                    msgHead = "ExistCA",
                    msgType = "CheckExistCA",
                    rtnResut = "1",
                    rtnMsg = result
                }));
            }
            catch (Exception ex)
            {
                logger.Error("CheckExistCA" + ex.Message + ex.StackTrace);
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("CheckExistCA", new IpcMsg
                {
                    msgHead = "ExistCA",
                    msgType = "CheckExistCA",
                    rtnResut = "0",
                    rtnMsg = ex.Message
                }));
            }

        }

        string GetProjectNum()
        {
            return "1";
        }

        string GetDeviceNum()
        {

            string caType = DetectionContext.Instance.CAType;
            CABase m_ca = EPointCA.GetCAInstance(Convert.ToInt32(caType));
            // A ProgID03 containing OCXTOCHEN in any letter case switches to the variant that
            // passes the license key.
            if (DetectionContext.Instance.Controls["ProgID03"].ToUpper().Contains("OCXTOCHEN"))
            {
                //添加一个参数 授权码
                return m_ca.GetDeviceNumWithLic(DetectionContext.Instance.LicenseKey.ToString());
            }
            else
            {
                return m_ca.GetDeviceNum();
            }
        }

        /// <summary>
        /// Copies the file into a filetemp subfolder of its directory under a fresh GUID name, so
        /// dir\a.pdf becomes dir\filetemp\&lt;guid&gt;.pdf and the original stays in place.
        /// File.Copy throws if the source is missing.
        /// </summary>
        string CopyPDFFile(string dicPath, string fileName)
        {
            string result = Path.Combine(dicPath, fileName);
            FileInfo fileInfo = new FileInfo(result);

            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            FileOpi.CreateDir(fileInfo.DirectoryName + "\\filetemp\\", false);
            string newFileName = fileInfo.DirectoryName + "\\filetemp\\" + Guid.NewGuid().ToString() + ".pdf";
            File.Copy(result, newFileName);

            return newFileName;
        }

        /// <summary>
        /// 默认项修复
        /// </summary>
        /// <param name="ActionName"></param>
        /// <returns></returns>
        ChkMsg RepairAndPackMsg(string ActionName, object state = null)
        {
            // Repairs instead of checking, but packs, records and sends the result the same way
            // CheckAndPackMsg does, so a repaired item reuses its check's action name as key.
            ChkMsg msg = CheckEngine.Instance().AutoRepair(logger, ActionName, state);

            var result = new KeyValuePair<string, IpcMsg>(ActionName, new IpcMsg
            {
                msgHead = "Check",
                msgType = ActionName,
                rtnResut = msg.rtnResut ? "1" : "0",
                rtnMsg = msg.rtnMsg,
                rtnExtends = msg.rtnExtends
            });
            ckMap.Add(result.Key, result.Value);
            obj.SendQueueMsg(result);
            return msg;
        }

        ChkMsg CheckUserPinMsg(object state)
        {
            ChkMsg msg = CheckEngine.Instance().AutoCheck(logger, "CheckUserPin", state);

            // Uses CheckUserPin as msgHead instead of Check, and sends no extends.
            var result = new KeyValuePair<string, IpcMsg>("CheckUserPin", new IpcMsg
            {
                msgHead = "CheckUserPin",
                msgType = "CheckUserPin",
                rtnResut = msg.rtnResut ? "1" : "0",
                rtnMsg = msg.rtnMsg
            });
            ckMap.Add(result.Key, result.Value);
            obj.SendQueueMsg(result);
            return msg;
        }

        ChkMsg CheckAndPackMsg(string ActionName, ChkMsg chkMsg = null, object state = null, bool isCACheck = true)
        {
            // Items that IsCheckDes_CN rejects are not run, sent or recorded; the caller gets back
            // whatever chkMsg it passed, which is null by default.
            if (!DetectionContext.IsCheckDes_CN(isCACheck, ActionName))
            {
                return chkMsg;
            }
            if (chkMsg == null)
            {
                // The engine runs only when the caller has not supplied a result.
                chkMsg = CheckEngine.Instance().AutoCheck(logger, ActionName, state);
            }
           
            // The boolean result becomes the string "1" or "0" for the IPC message.
            var result = new KeyValuePair<string, IpcMsg>(ActionName, new IpcMsg
            {
                msgHead = "Check",
                msgType = ActionName,
                rtnResut = chkMsg.rtnResut ? "1" : "0",
                rtnMsg = chkMsg.rtnMsg,
                rtnExtends = chkMsg.rtnExtends
            });
            ckMap.Add(result.Key, result.Value);
            obj.SendQueueMsg(result);
            return chkMsg;
        }
        /// <summary>
        /// 缺省值修复
        /// </summary>
        public void DoEnvironmentRepair()
        {
            logger.Debug("Start EnvironmentRepair...");

            // Each repair sends its own result, then ENDTHREAD closes the batch.
            RepairAndPackMsg("FIPSCheck");

            RepairAndPackMsg("WordSaveAsPdfCheck");

            RepairAndPackMsg("CommonFontCheck");

            SendEndKeys(obj);
            logger.Debug("Ends of EnvironmentRepair.");
        }



        public void GetCheckList()
        {
            DataTable dataTable = CheckEngine.GetCheckList();
            // Sorting the default view and calling ToTable materialises the rows in GName, then xh
            // order, before serialisation to XML.
            dataTable.DefaultView.Sort = "GName asc ,xh asc";
            dataTable = dataTable.DefaultView.ToTable();
            DataSet ds = new DataSet();
            ds.Tables.Add(dataTable);
            string content = FileOpi.ConvertDataSetToXML(ds);

            obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>("GetCheckList", new IpcMsg
            {
                msgHead = "CheckList",
                msgType = "GetCheckList",
                rtnResut = "1",
                rtnMsg = content
            }));
        }

        public void DoEnvironmentRepair_Single(string checkitem)
        {

            logger.Debug("Start DoEnvironmentRepair_Single...");
            // checkitem is the action name passed in from the command line.
            RepairAndPackMsg(checkitem);
            SendEndKeys(obj);
            logger.Debug("Ends of DoEnvironmentRepair_Single.");
        }
    }

    class Program
    {
        private static ILog loggerMain;

        [STAThread]
        static void Main(string[] args)
        {
            // Hooked first, so exceptions thrown while constructing DoJob, outside the try block,
            // are still logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            DoJob server = new DoJob();
            loggerMain = server.logger;
            try
            {

                Type serverType = server.GetType();

                // args[0] names a public DoJob method and the remaining arguments fill its
                // parameters in order; for example "DoCheckAction_Normal 1234 0" calls
                // DoCheckAction_Normal("1234", "0").
                if (args.Length > 0)
                {
                    // An unknown name leaves method null, so the next line throws and the catch
                    // sends BADENDTHREAD.
                    MethodInfo method = serverType.GetMethod(args[0]);
                    ParameterInfo[] param = method.GetParameters();
                    // Sized by the arguments supplied; a parameter that is neither a string nor a
                    // value type is left null.
                    object[] p = new object[args.Length - 1];
                    for (int i = 0; i < param.Length; i++)
                    {
                        Type pType = param[i].ParameterType;
                        if (pType == typeof(string))
                        {
                            p[i] = Convert.ChangeType(args[i + 1], pType);
                        }
                        else if (!pType.IsInterface && !pType.IsClass)//值类型
                        {
                            p[i] = Convert.ChangeType(args[i + 1], pType);
                        }

                    }

                    method.Invoke(server, p);
                }
                else
                {
                    loggerMain.Error("Server args Exception!");
                }
            }
            catch (Exception ex)
            {
                loggerMain.Error("DoJob Invoke error", ex);
                try
                {
                    // The nested try keeps a failing send from skipping the shutdown below.
                    server.SendExceptionKeys(server.obj);
                }
                catch (Exception ex2)
                {
                    loggerMain.Error("Main SendExceptionKeys error", ex2);
                }

            }
            loggerMain.Info("Exit Server!");
            // Both the success and the caught-failure paths end here, terminating processes named
            // IPCCheckServer through ProcessState and then exiting with code 0.
            ProcessState.KillProce("IPCCheckServer");
            Environment.Exit(0);
        }

        /// <summary>
        /// 当加载 Reflection 指令集时 出现异常，捕获主线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            string message = e.ExceptionObject.ToString();

            // Fires before loggerMain is set if the DoJob constructor throws; the logger is then
            // fetched here.
            (loggerMain ?? LogManager.GetLogger("Logger")).Error("UnhandledException " + message);

            // After logging, shows a fixed message box to the user.
            MessageBox.Show("证书助手运行中...");
        }
    }
}
