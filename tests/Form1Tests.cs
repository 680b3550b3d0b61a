using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace CheckIpTool.Tests
{
    // 需要 stubs/start 启动的替身
    public class Form1Tests
    {
        [Fact]
        public void CheckJob_GivesExitIpAreaAndValidity()
        {
            // The blank line and 'noport' are skipped, so two rows come back, numbered 1 and 2;
            // the second row has a password the proxy is expected to reject.
            List<IpListModel> list = Form1.ParseIpList("localhost:1080:user:pass\r\n\r\nnoport\r\n127.0.0.1:1080:user:wrong");
            list.ForEach(Form1.CheckIp);

            Assert.Equal(new[] { 1, 2 }, list.Select(x => x.order));
            IpListModel good = list[0], bad = list[1];
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", "有效", "北京", "电信" }, new[] { good.ipAddress, good.zsip, good.vaildShow, good.area, good.opera });
            Assert.Equal(1, good.vaild);
            Assert.Equal(good.delay + "ms", good.delayShow);
            // A rejected proxy must give an empty exit IP, which is what sets vaild to 0.
            Assert.Equal(new object[] { 0, "无效", "" }, new object[] { bad.vaild, bad.vaildShow, bad.zsip });
        }

        [Fact]
        public void CheckJob_ReadsReplyLongerThanOneBuffer()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string[] urls = Form1.ipCheckUrlList;
            // ipCheckUrlList is static and shared, so it is restored in finally; otherwise later
            // tests would query a stopped listener.
            Form1.ipCheckUrlList = new[] { "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/ip" };
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // The request is read once and ignored. The reply carries a 600-character
                    // cookie header so the body arrives past a single small read, and the body is
                    // the address the connection came from, which is the proxy's exit address.
                    client.GetStream().Read(new byte[1024], 0, 1024);
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nSet-Cookie: id=" + new string('a', 600) + "\r\n\r\n" + ((IPEndPoint)client.Client.RemoteEndPoint).Address);
                    client.GetStream().Write(reply, 0, reply.Length);
                }
            });
            try
            {
                Assert.Equal("127.0.0.2", BaseTool.SockCheckTool("127.0.0.1", 1080, "user", "pass"));
            }
            finally
            {
                Form1.ipCheckUrlList = urls;
                listener.Stop();
            }
        }

        [Fact]
        public void CountStatic_CountsCheckedRowsAndDistinctAreasAndCSegments()
        {
            List<IpListModel> list = new List<IpListModel>
            {
                new IpListModel { vaild = 1, vaildShow = "有效", zsip = "10.0.0.1", area = "北京" },
                new IpListModel { vaild = 1, vaildShow = "有效", zsip = "10.0.0.2", area = "北京" },
                new IpListModel { vaild = 1, vaildShow = "有效", zsip = "10.0.1.1", area = "上海" },
                new IpListModel { vaild = 0, vaildShow = "无效", zsip = "", area = "广州" },
                new IpListModel(),
            };
            // Four rows have vaildShow, so 4 are checked; 3 are valid and 1 is checked-invalid.
            // Valid areas 北京 and 上海 give 2, since 广州 is on an invalid row. The prefixes 10.0.0 and
            // 10.0.1 give 2 C segments.
            IPStaticDataModel s = Form1.CountStatic(list);

            Assert.Equal(new[] { 5, 4, 3, 1, 2, 2 }, new[] { s.ipSumCount, s.ipCheckCount, s.ipVaildCount, s.ipNoVaildCount, s.ipAreaCount, s.ipCDCount });
        }

        [Fact]
        public void ExportVaildIp_WritesOnlyValidRows()
        {
            string dir = Path.Combine(Application.StartupPath, "Export");
            // The folder is cleared first so that Single() sees only the file from this run.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            List<IpListModel> list = Form1.ParseIpList("127.0.0.1:1081:user:pass\n127.0.0.1:1080:user:wrong");
            list.ForEach(Form1.CheckIp);

            Assert.True(Form1.ExportVaildIp(list));
            Assert.Equal(new[] { "127.0.0.1:1081:user:pass" }, File.ReadAllLines(Directory.GetFiles(dir, "有效IP_*.txt").Single()));
            // Without the valid row the content is empty, so the method returns false and writes
            // nothing.
            Assert.False(Form1.ExportVaildIp(list.Skip(1).ToList()));
        }

        [Fact]
        public void CheckClient_DownloadsNewerClient()
        {
            string file = Path.Combine(Application.StartupPath, "CheckIpTool_1.0.1.exe");
            // The file is deleted first so that File.Exists proves this call produced it; the host
            // is expected to advertise version 1.0.1.
            File.Delete(file);

            Assert.Equal("CheckIpTool_1.0.1.exe", Form1.CheckClient());
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void CheckClient_HostDown_IsLogged()
        {
            string hostUrl = Form1.HostUrl;
            // Nothing is expected to listen on localhost port 9, so the request fails and the
            // catch path logs. HostUrl is shared static state and is restored in finally.
            Form1.HostUrl = "http://localhost:9/";
            try
            {
                Assert.Null(Form1.CheckClient());
            }
            finally
            {
                Form1.HostUrl = hostUrl;
            }
            // The alphabetically last file in Log is taken as the current log, and the failure
            // message is expected on its last line.
            string log = Directory.GetFiles(Path.Combine(Application.StartupPath, "Log")).OrderBy(x => x).Last();
            Assert.Contains("客户端检测失败", File.ReadAllLines(log).Last());
        }
    }
}
