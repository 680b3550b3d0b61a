/*
 * Property-only data holders for a client version, an area and operator pair, and a set of integer
 * IP counters; CommonModel itself declares no members.
 */
namespace CheckIpTool
{
    class CommonModel
    {
    }

    class ClientConfigModel
    {
        public string ClientVersion { get; set; }
    }

    class OperatorModel
    {
        public string Area { get; set; }
        public string Operator { get; set; }
    }

    class IPStaticDataModel
    {
        public int ipSumCount { get; set; }
        public int ipCheckCount { get; set; }
        public int ipVaildCount { get; set; }
        public int ipNoVaildCount { get; set; }
        public int ipAreaCount { get; set; }
        public int ipCDCount { get; set; }
    }
}
