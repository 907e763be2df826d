using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MessageObject;
using Xunit;

namespace IPCCheckServer.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The job's answer is DataSet XML and only its first table is read, so an answer holding
        /// no table makes Tables[0] throw.
        /// </summary>
        private static DataTable ReadList(string xml)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(xml));
            return ds.Tables[0];
        }

        [Fact]
        public void GetCheckList_sends_the_attributed_checks_without_those_configured_away()
        {
            var messages = FrontEnd.Run("GetCheckList");
            IpcMsg list = messages.Find("GetCheckList");
            Assert.Equal("1", list.rtnResut);
            var names = ReadList(list.rtnMsg).Rows.Cast<DataRow>().Select(r => (string)r["Des_CN"]).ToList();
            Assert.Contains("证书有效期检测", names);
            Assert.Contains("计算机时间校验", names);

            // The extra NoCheckDes_CN setting names one check: that check must leave the list
            // while the other stays.
            var filtered = FrontEnd.Run("GetCheckList", "NoCheckDes_CN", "证书有效期检测");
            names = ReadList(filtered.Find("GetCheckList").rtnMsg).Rows.Cast<DataRow>().Select(r => (string)r["Des_CN"]).ToList();
            Assert.DoesNotContain("证书有效期检测", names);
            Assert.Contains("计算机时间校验", names);
        }

        [Fact]
        public void IsCheckDes_CN_drops_configured_names_and_needs_HasControl_0_for_the_others()
        {
            DetectionContext context = DetectionContext.Instance;
            string hasControl = context.HasControl;
            List<string> noCheck = context.NoCheckDes_CN;
            // DetectionContext.Instance is shared by every test, so both settings are put back in
            // finally whatever the asserts do.
            try
            {
                context.NoCheckDes_CN = new List<string> { "SignatureCheck" };
                context.HasControl = "0";
                Assert.True(DetectionContext.IsCheckDes_CN(true, "CheckSignData"));
                Assert.True(DetectionContext.IsCheckDes_CN(false, "CheckNetSpeed"));
                // A name in NoCheckDes_CN is refused even when the first argument is true.
                Assert.False(DetectionContext.IsCheckDes_CN(true, "SignatureCheck"));

                // With HasControl "1", only calls whose first argument is true still pass.
                context.HasControl = "1";
                Assert.True(DetectionContext.IsCheckDes_CN(true, "CheckSignData"));
                Assert.False(DetectionContext.IsCheckDes_CN(false, "CheckNetSpeed"));
                Assert.False(DetectionContext.IsCheckDes_CN(false, "SignatureCheck"));
            }
            finally
            {
                context.HasControl = hasControl;
                context.NoCheckDes_CN = noCheck;
            }
        }

        [Fact]
        public void An_unknown_job_ends_with_BADENDTHREAD()
        {
            var messages = FrontEnd.Run("NoSuchJob");
            // An unknown job yields no other message, only BADENDTHREAD.
            Assert.Equal(new[] { "BADENDTHREAD" }, messages.Select(m => m.Key));
        }
    }
}
