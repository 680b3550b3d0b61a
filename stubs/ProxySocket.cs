// 替身：Mentalis ProxySocket 库（NuGet 上没有）的替代，只含 BaseTool 调用的成员。
// Connect 经 ProxyEndPoint 按主机名做真实的 SOCKS5 CONNECT（RFC 1928），代理要求时做用户名/密码认证（RFC 1929）。
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Org.Mentalis.Network.ProxySocket
{
    /// <summary>
    /// The Mentalis enum also has Https and Socks4; this stub has only these two values.
    /// </summary>
    public enum ProxyTypes { None, Socks5 }

    public class ProxySocket : Socket
    {
        public ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType) { }

        public IPEndPoint ProxyEndPoint { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPass { get; set; }
        public ProxyTypes ProxyType { get; set; }

        /// <summary>
        /// Unlike Mentalis ProxySocket, which connects directly when ProxyType is None, this stub
        /// ignores ProxyType and always negotiates SOCKS5 through ProxyEndPoint.
        /// </summary>
        public new void Connect(string host, int port)
        {
            base.Connect(ProxyEndPoint);
            Send(new byte[] { 5, 2, 0, 2 });
            byte method = ReadBytes(2)[1];
            if (method == 2)
            {
                byte[] user = Encoding.UTF8.GetBytes(ProxyUser ?? ""), pass = Encoding.UTF8.GetBytes(ProxyPass ?? "");
                byte[] auth = new byte[3 + user.Length + pass.Length];
                auth[0] = 1;
                auth[1] = (byte)user.Length;
                user.CopyTo(auth, 2);
                auth[2 + user.Length] = (byte)pass.Length;
                pass.CopyTo(auth, 3 + user.Length);
                Send(auth);
                if (ReadBytes(2)[1] != 0) throw new Exception("SOCKS5 认证失败");
            }
            else if (method != 0) throw new Exception("SOCKS5 代理不接受认证方式");

            byte[] name = Encoding.ASCII.GetBytes(host);
            byte[] req = new byte[7 + name.Length];
            req[0] = 5; req[1] = 1; req[3] = 3;
            req[4] = (byte)name.Length;
            name.CopyTo(req, 5);
            req[5 + name.Length] = (byte)(port >> 8);
            req[6 + name.Length] = (byte)port;
            Send(req);
            byte[] reply = ReadBytes(5);
            if (reply[1] != 0) throw new Exception("SOCKS5 连接被拒绝：" + reply[1]);
            // 余下的绑定地址与端口：IPv4 4 字节，域名 1+长度，IPv6 16 字节（已读 1 字节）
            ReadBytes((reply[3] == 1 ? 3 : reply[3] == 4 ? 15 : reply[4]) + 2);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buf = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = Receive(buf, read, count - read, SocketFlags.None);
                if (n <= 0) throw new Exception("代理连接已关闭");
                read += n;
            }
            return buf;
        }
    }
}
