using IPCCheckServer.CheckBizlogic;
using System;
using System.Threading;

namespace IPCCheckServer.Bizlogic
{
    /// <summary>
    /// Runs doHandler on a thread-pool thread and waits at most a given time for its result.
    /// </summary>
    public class CheckHandle
    { 
        public DoHandler doHandler;//操作对象
        private ChkMsg chkMsg; //操作返回结果
        // 异步操作的状态参数
        ManualResetEvent CheckTimeOut;
        public  CheckHandle()
        {
            // Starts signalled; DoWithTimeOut replaces it before each call.
            this.CheckTimeOut = new ManualResetEvent(true);
        }

        /// <summary>
        /// 指定时间内做操作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public ChkMsg DoWithTimeOut(object obj, TimeSpan timeSpan)
        {
            // With no handler set, the check counts as passed.
            if (doHandler == null)
            {
                ChkMsg  chkm = new ChkMsg();
                chkm.rtnResut = true;
                return chkm;
            }
            // Each call waits on its own event, which it hands to its callback.
            CheckTimeOut = new ManualResetEvent(false);
            // 异步调用需要长时间运行的方法
            doHandler.BeginInvoke(obj, DoAsyncCallBack, CheckTimeOut);
            // 最长等待时间
            if (!CheckTimeOut.WaitOne(timeSpan, false))
            {
                //响应超时
                this.chkMsg = new ChkMsg() { rtnResut = false, rtnMsg = "响应超时" };
            }
            // On timeout the worker keeps running; its late callback leaves later calls alone.
            return chkMsg;
        }

        /// <summary>
        /// 异步回调函数
        /// </summary>
        /// <param name="result"></param>
        private void DoAsyncCallBack(IAsyncResult result)
        {
            // A call that already timed out leaves the result and event of a later call alone.
            if (result.AsyncState != CheckTimeOut)
            {
                return;
            }
            try
            {
                // EndInvoke rethrows any exception from the handler, which is turned into a failed
                // result here.
                this.chkMsg = this.doHandler.EndInvoke(result);
            }
            catch (Exception ex)
            {
                this.chkMsg = new ChkMsg() { rtnResut = false, rtnMsg = ex.Message + ex.StackTrace };
            }
            finally
            {
                // Signalled in finally so the waiter wakes even when the handler throws.
                ((ManualResetEvent)result.AsyncState).Set();
            }
        }

    }
}
