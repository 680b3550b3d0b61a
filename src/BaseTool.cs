/*
 * Static helpers for a desktop tool that checks proxies. They resolve a host to an address string,
 * send plain GET and JSON POST requests through HttpWebRequest, and open Explorer on a folder.
 * They also append text exports and daily logs under the startup directory, read a SOCKS5 proxy's
 * exit IP, download a missing file, and create a desktop shortcut. The methods share no mutable
 * state: the one static field, the shortcut path, is built once during type initialization from
 * Form1.ClientName and is read by both CreateShortcut and Exists. The address, HTTP and SOCKS
 * helpers report failure through an empty string or -1 instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Org.Mentalis.Network.ProxySocket;
using AntdUI;

namespace CheckIpTool
{
    class BaseTool
    {
        /// <summary>
        /// Input that already parses as an IPv4 or IPv6 literal is returned unchanged. Anything
        /// else goes through DNS, and the first entry of the address list is returned as text. Any
        /// lookup failure, including an empty address list, is written to the console and yields
        /// "", so callers must check for an empty string rather than catch.
        /// </summary>
        public static string analysisDomain(string _address)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(_address, out ipAddress))//验证是不是IP地址的格式
            {
                //请求的参数为IP地址
                return _address;
            }
            try
            {
                //参数为域名不包含http和www.
                return Dns.GetHostEntry(_address).AddressList[0].ToString();
            }
            catch (Exception err)
            {
                Console.WriteLine("analysisDomain:" + _address + "|" + err.Message);
                return "";
            }
        }

        /// <summary>
        /// 发送GET请求
        /// </summary>
        public static string GetWebRequest(string url, Dictionary<string, object> _params)
        {
            try
            {
                String strResult = "";
                if (_params != null && _params.Count > 0)
                {
                    url = url.IndexOf("?") == -1 ? url + "?" : url;
                    foreach (string key in _params.Keys)
                    {
                        url += "&" + key + "=" + _params[key].ToString();
                    }
                }

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.ContentType = "application/json";
                httpRequest.Method = "GET";
                // The body is always decoded as UTF-8. Any exception, including the WebException
                // that GetResponse raises for an error status, returns "", so an empty body and a
                // failure look the same to the caller.
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                using (Stream httpResponseStream = httpResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(httpResponseStream, Encoding.UTF8))
                    {
                        strResult = streamReader.ReadToEnd();
                    }
                }

                return strResult;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 调用webapi
        /// </summary>
        /// <param name="url"></param>
        /// <param name="sendData"></param>
        public static int PostWebRequest(string url, string sendData, out string reslut)
        {
            // Returns 0 with the response body in reslut, or -1 with the exception message in
            // reslut. The out value is assigned first so every path leaves it set.
            reslut = "";
            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(sendData);

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.Method = "POST";
                webReq.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count rather than the string length, so
                // multi-byte characters are counted correctly.
                webReq.ContentLength = buffer.Length;
                using (Stream reqStream = webReq.GetRequestStream())
                {
                    reqStream.Write(buffer, 0, buffer.Length);
                }
                HttpWebResponse webRes = (HttpWebResponse)webReq.GetResponse();

                using (Stream stream = webRes.GetResponseStream())
                {
                    using (StreamReader streamreader = new StreamReader(stream, Encoding.UTF8))
                    {
                        reslut = streamreader.ReadToEnd();
                    }
                }
            }
            catch (Exception err)
            {
                reslut = err.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        public static void OpenFolder(string folderPath)
        {
            // Quotes inside the path are removed before it is wrapped in quotes, so a path with
            // spaces stays one argument, and a null path becomes an empty quoted argument.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "\"" + (folderPath ?? "").Replace("\"", "") + "\""
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// 记录文件
        /// </summary>
        /// <param name="fileDirectory">文件目录</param>
        /// <param name="Content">内容</param>
        /// <param name="_head">文件名前缀</param>
        /// <param name="recordTime">记录时间</param>
        public static void ExportIpInfo(string fileDirectory, string Content, string _head, DateTime recordTime)
        {
            // fileDirectory is joined with backslashes under the startup directory, so "Export"
            // gives "<startup>\Export\", created if absent.
            string assemblyPath = Application.StartupPath + "\\" + fileDirectory + "\\";
            if (!Directory.Exists(assemblyPath))
            {
                Directory.CreateDirectory(assemblyPath);
            }
            // The name is prefix, underscore and recordTime to the second, so calls that pass the
            // same recordTime append to one file instead of making new ones.
            string scriptFile = assemblyPath + _head + "_" + recordTime.ToString("yyyyMMdd_HHmmss") + ".txt";
            if (!File.Exists(scriptFile))
            {
                // The stream from File.Create is closed at once so its handle does not block the
                // append that follows.
                File.Create(scriptFile).Close();
            }
            File.AppendAllText(scriptFile, Content);
        }

        /// <summary>
        /// 记录Log日志
        /// </summary>
        /// <param name="Content"></param>
        public static void RecordLog(string Content)
        {
            string assemblyPath = Application.StartupPath + "\\Log\\";
            if (!Directory.Exists(assemblyPath))
            {
                Directory.CreateDirectory(assemblyPath);
            }
            // Writes one log file per local calendar day, and each entry is prefixed with the
            // local time and ends in CRLF.
            string scriptFile = assemblyPath + DateTime.Now.ToString("yyyy-MM-dd") + "Log.txt";
            if (!File.Exists(scriptFile))
            {
                File.Create(scriptFile).Close();
            }
            File.AppendAllText(scriptFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "：" + Content + "\r\n");
        }

        /// <summary>
        /// 通过Socks5代理访问http获取出口IP
        /// </summary>
        /// <param name="pIpAddress">Ip地址</param>
        /// <param name="socketPort">端口</param>
        /// <param name="pAccount">用户名</param>
        /// <param name="pPassword">密码</param>
        /// <param name="_timeCount">超时秒数</param>
        /// <returns></returns>
        public static string SockCheckTool(string pIpAddress, int socketPort, string pAccount, string pPassword, int _timeCount = 5)
        {
            // Tries each check URL in order through the proxy and returns the first reply whose
            // last line parses as an IP address. Returns "" when every URL fails; the timeout is
            // given in seconds, so 5 becomes 5000 ms for both send and receive.
            foreach (string ipCheckUrl in Form1.ipCheckUrlList)
            {
                string zsipRes = "";
                ProxySocket proxySocket = null;
                try
                {
                    proxySocket = new ProxySocket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    proxySocket.SendTimeout = _timeCount * 1000;
                    proxySocket.ReceiveTimeout = _timeCount * 1000;
                    // IPAddress.Parse accepts only an IP literal, so a proxy given as a host name
                    // throws here on every URL and the method returns "".
                    proxySocket.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(pIpAddress), socketPort);
                    proxySocket.ProxyUser = pAccount;
                    proxySocket.ProxyPass = pPassword;
                    proxySocket.ProxyType = ProxyTypes.Socks5;
                    Uri uri = new Uri(ipCheckUrl);
                    proxySocket.Connect(uri.Host, uri.Port);

                    // HTTP/1.0 makes the server close the connection after replying, and the
                    // receive loop below relies on that close (Receive returning 0) to stop.
                    proxySocket.Send(Encoding.UTF8.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Host + "\r\n\r\n"));

                    int Recbytes = 0;
                    byte[] bufRecv = new byte[512];
                    MemoryStream msRecv = new MemoryStream();
                    Recbytes = proxySocket.Receive(bufRecv);

                    while (Recbytes > 0)
                    {
                        msRecv.Write(bufRecv, 0, Recbytes);
                        Recbytes = proxySocket.Receive(bufRecv);
                    }

                    string[] ipParam = Encoding.UTF8.GetString(msRecv.ToArray()).Replace("\r", "").Split('\n');
                    zsipRes = ipParam[ipParam.Length - 1].Replace("\0", "");
                    bufRecv = null;
                }
                catch { }
                finally
                {
                    // Closing in finally releases the socket whether the attempt succeeded or
                    // threw.
                    if (proxySocket != null) proxySocket.Close();
                }

                // A failed attempt leaves zsipRes empty, which TryParse rejects, so the loop moves
                // on to the next URL.
                IPAddress zsIP;
                if (IPAddress.TryParse(zsipRes, out zsIP))
                {
                    return zsipRes;
                }
            }
            return "";
        }

        /// <summary>
        /// 检测本地是否存在程序，如果不存在从托管服务器下载程序
        /// </summary>
        /// <param name="file"></param>
        public static void CheckFile(string file)
        {
            // Downloads only when the file is missing from the startup directory, fetching
            // Form1.HostUrl + "Client/" + file and writing it whole. Errors are not caught here
            // and reach the caller.
            if (!File.Exists(Application.StartupPath + "\\" + file))
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                byte[] _data = wc.DownloadData(Form1.HostUrl + "Client/" + file);
                FileStream fs = new FileStream(Application.StartupPath + "\\" + file, FileMode.Create);
                fs.Write(_data, 0, _data.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// 快捷方式的全路径名
        /// </summary>
        private static string lnkFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Form1.ClientName + ".lnk");

        /// <summary>
        /// Uses the WScript.Shell COM object to save a shortcut at lnkFullPath that points to
        /// exeName in the application base directory, with that directory as the working directory.
        /// Any failure is silently ignored.
        /// </summary>
        public static void CreateShortcut(string exeName)
        {
            try
            {
                string shortcutTarget = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                //创建快捷方式对象
                dynamic shortcut = shell.CreateShortcut(lnkFullPath);
                //指定目标路径
                shortcut.WorkingDirectory = shortcutTarget;
                shortcut.TargetPath = Path.Combine(shortcutTarget, exeName);
                //参数
                shortcut.Arguments = "";


                // 保存快捷方式
                shortcut.Save();
            }
            catch { }
        }

        /// <summary>
        /// Checks only that a file exists at the shortcut path, not where it points.
        /// </summary>
        public static bool Exists()
        {
            return File.Exists(lnkFullPath);
        }
    }
}
