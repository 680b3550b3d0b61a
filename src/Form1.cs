/*
 * Checks a pasted list of proxies and reports which ones work. On load it makes sure a shortcut
 * exists and asks the host server at HostUrl for a newer client version. The Check button parses
 * each address:port:account:password line into IpListModel rows, binds them to the grid, and runs
 * CheckIp over them one by one on a background task. After each check it marshals ShowStatic back
 * to the UI thread so the grid and the counts label update. The ipList field holds the last parsed
 * batch, which both the counts and the export read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CheckIpTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// 查询出口IP的网址
        /// </summary>
        public static string[] ipCheckUrlList = ConfigurationManager.AppSettings["IpCheckUrl"].Split(',');

        /// <summary>
        /// 托管服务器地址
        /// </summary>
        public static string HostUrl = ConfigurationManager.AppSettings["HostUrl"];

        /// <summary>
        /// Prefix of the client file name CheckClient builds: with host version 1.0.1 it returns
        /// CheckIpTool_1.0.1.exe.
        /// </summary>
        public static string ClientName = "CheckIpTool";

        /// <summary>
        /// Holds the batch from the last non-empty parse; each Check click replaces it rather than
        /// merging. It starts empty, so exporting before any check reports nothing to export.
        /// </summary>
        private List<IpListModel> ipList = new List<IpListModel>();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // A shortcut to the running executable is created only when BaseTool.Exists returns
            // false.
            if (!BaseTool.Exists())
            {
                BaseTool.CreateShortcut(Path.GetFileName(Application.ExecutablePath));
            }
            // Runs on the UI thread, so the form waits for the host request before it is usable; a
            // non-null result is a new client file name, and the startup folder is opened to show
            // it.
            string file = CheckClient();
            if (file != null)
            {
                MessageBox.Show("已下载新版本客户端：" + file);
                BaseTool.OpenFolder(Application.StartupPath);
            }
        }

        /// <summary>
        /// 检测托管服务器上的新版本客户端，有则下载，返回其文件名
        /// </summary>
        internal static string CheckClient()
        {
            try
            {
                ClientConfigModel config = JsonConvert.DeserializeObject<ClientConfigModel>(BaseTool.GetWebRequest(HostUrl + "Client/ClientConfig.json", null));
                if (config == null)
                {
                    BaseTool.RecordLog("客户端检测失败：托管服务器无响应");
                    return null;
                }
                // The comparison is plain string equality, so any version string other than
                // Application.ProductVersion, an older one included, counts as new.
                if (string.IsNullOrEmpty(config.ClientVersion) || config.ClientVersion == Application.ProductVersion)
                {
                    return null;
                }
                // The name is returned unless BaseTool.CheckFile throws, in which case the catch
                // below logs and returns null.
                string file = ClientName + "_" + config.ClientVersion + ".exe";
                BaseTool.CheckFile(file);
                return file;
            }
            catch (Exception err)
            {
                // Network, JSON and file errors all end here, so Form1_Load never sees an
                // exception, only null.
                BaseTool.RecordLog("客户端检测失败：" + err.Message);
                return null;
            }
        }

        /// <summary>
        /// 解析代理列表，每行 地址:端口:账户:密码
        /// </summary>
        internal static List<IpListModel> ParseIpList(string text)
        {
            List<IpListModel> list = new List<IpListModel>();
            // Splitting on '\n' and trimming each line accepts both \n and \r\n input;
            // 'localhost:1080:user:pass' gives address localhost, port "1080", account user,
            // password pass.
            foreach (string line in text.Split('\n'))
            {
                string[] p = line.Trim().Split(':');
                int port;
                // Blank lines and lines without a numeric second field, such as 'noport', are
                // skipped. Because order is list.Count + 1, kept rows are numbered 1, 2, ...
                // without gaps, and a missing account or password becomes an empty string.
                if (p.Length < 2 || !int.TryParse(p[1], out port))
                {
                    continue;
                }
                list.Add(new IpListModel { order = list.Count + 1, address = p[0], port = p[1], account = p.Length > 2 ? p[2] : "", password = p.Length > 3 ? p[3] : "" });
            }
            return list;
        }

        /// <summary>
        /// 检测一个代理：出口IP、延时、有效性、地区与运营商
        /// </summary>
        internal static void CheckIp(IpListModel ip)
        {
            // The address is resolved before the stopwatch starts, so delay covers only the proxy
            // check.
            ip.ipAddress = BaseTool.analysisDomain(ip.address);
            Stopwatch sw = Stopwatch.StartNew();
            // int.Parse cannot fail for rows from ParseIpList, which already checked the port.
            ip.zsip = BaseTool.SockCheckTool(ip.ipAddress, int.Parse(ip.port), ip.account, ip.password);
            ip.delay = (int)sw.ElapsedMilliseconds;
            ip.delayShow = ip.delay + "ms";
            // An empty result from SockCheckTool marks the proxy invalid.
            ip.vaild = ip.zsip != "" ? 1 : 0;
            ip.vaildShow = ip.vaild == 1 ? "有效" : "无效";
            string reslut;
            // The operator lookup runs only for valid proxies and only when PostWebRequest returns
            // 0; otherwise area and opera are not assigned.
            if (ip.vaild == 1 && BaseTool.PostWebRequest(HostUrl + "api/GetOperator", JsonConvert.SerializeObject(new { ip = ip.zsip }), out reslut) == 0)
            {
                OperatorModel opera = JsonConvert.DeserializeObject<OperatorModel>(reslut);
                ip.area = opera.Area;
                ip.opera = opera.Operator;
            }
            BaseTool.RecordLog(ip.address + ":" + ip.port + " " + ip.vaildShow + " " + ip.zsip + " " + ip.delayShow + " " + ip.area + " " + ip.opera);
        }

        /// <summary>
        /// 统计：总数、已检测、有效、无效、有效IP的地区数与C段数
        /// </summary>
        internal static IPStaticDataModel CountStatic(List<IpListModel> list)
        {
            List<IpListModel> vaildList = list.Where(x => x.vaild == 1).ToList();
            return new IPStaticDataModel
            {
                ipSumCount = list.Count,
                ipCheckCount = list.Count(x => x.vaildShow != null),
                ipVaildCount = vaildList.Count,
                ipNoVaildCount = list.Count(x => x.vaildShow != null && x.vaild == 0),
                ipAreaCount = vaildList.Where(x => !string.IsNullOrEmpty(x.area)).Select(x => x.area).Distinct().Count(),
                ipCDCount = vaildList.Select(x => x.zsip.Substring(0, x.zsip.LastIndexOf('.'))).Distinct().Count()
            };
        }

        /// <summary>
        /// 导出有效IP，没有有效IP时返回false
        /// </summary>
        internal static bool ExportVaildIp(List<IpListModel> list)
        {
            // Valid rows are written back in the input format with CRLF endings, so the export can
            // be pasted into the box again.
            string content = string.Concat(list.Where(x => x.vaild == 1).Select(x => x.address + ":" + x.port + ":" + x.account + ":" + x.password + "\r\n"));
            // Empty content means no valid rows, and the method returns before anything is
            // written.
            if (content == "")
            {
                return false;
            }
            BaseTool.ExportIpInfo("Export", content, "有效IP", DateTime.Now);
            return true;
        }

        private void ShowStatic()
        {
            // The grid is bound to the same objects that CheckIp fills in, so repainting shows
            // their current values.
            dgvIpList.Refresh();
            IPStaticDataModel s = CountStatic(ipList);
            lblStatic.Text = "总数：" + s.ipSumCount + "  已检测：" + s.ipCheckCount + "  有效：" + s.ipVaildCount + "  无效：" + s.ipNoVaildCount + "  地区数：" + s.ipAreaCount + "  C段数：" + s.ipCDCount;
        }

        private void btnCheck_Click(object sender, EventArgs e)
        {
            List<IpListModel> list = ParseIpList(txtIpList.Text);
            if (list.Count == 0)
            {
                MessageBox.Show("请输入代理IP，每行 地址:端口:账户:密码");
                return;
            }
            // When nothing parses, the method has already returned, so the previous batch and grid
            // stay as they were.
            ipList = list;
            dgvIpList.DataSource = list;
            ShowStatic();
            // Proxies are checked one after another off the UI thread. Invoke runs ShowStatic on
            // the thread that owns the controls and waits for it before the next check starts.
            Task.Run(() =>
            {
                foreach (IpListModel ip in list)
                {
                    CheckIp(ip);
                    Invoke(new Action(ShowStatic));
                }
            });
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            if (!ExportVaildIp(ipList))
            {
                MessageBox.Show("没有有效IP可导出");
                return;
            }
            BaseTool.OpenFolder(Application.StartupPath + "\\Export");
        }
    }
}
