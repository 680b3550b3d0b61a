namespace CheckIpTool
{
    /// <summary>
    /// One proxy row. port is a string and must parse to an int before SockCheckTool. delayShow and
    /// vaildShow are display copies that callers keep in step with delay and vaild. zsip holds the
    /// exit address SockCheckTool returned.
    /// </summary>
    public class IpListModel
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int order { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string ipAddress { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public string port { get; set; }

        /// <summary>
        /// 账户
        /// </summary>
        public string account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string area { get; set; }

        /// <summary>
        /// 运营商
        /// </summary>
        public string opera { get; set; }

        /// <summary>
        /// 检测延时
        /// </summary>
        public int delay { get; set; }

        /// <summary>
        /// 显示检测延时
        /// </summary>
        public string delayShow { get; set; }

        /// <summary>
        /// IP有效性检测
        /// </summary>
        public int vaild { get; set; }

        /// <summary>
        /// 显示IP有效性检测
        /// </summary>
        public string vaildShow { get; set; }

        /// <summary>
        /// 真实IP
        /// </summary>
        public string zsip { get; set; }
    }
}
