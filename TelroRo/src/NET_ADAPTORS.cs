// One network adapter's configuration as read from WMI (FormMain.GetNetConfig).
namespace TelroRo
{
    public class NET_ADAPTORS
    {
        public string strMAC = "";
        public string strIP = "";
        public string strMask = "";
        public string strGateway = "";
        public string strDN1 = "";
        public string strDN2 = "";
        public bool bDHCPEnabled = false;
    }
}
