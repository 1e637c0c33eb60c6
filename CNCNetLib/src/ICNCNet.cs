/*
 * Declares network queries: local IP addresses, settings for one address, and a broadcast lookup
 * of controllers.
 */
namespace CNCNetLib
{
    public interface ICNCNet
    {
        string[] GetCurrentIPAddress();
        int GetNetConfig(string strIPAddress, out string strMACAddress, out string strMask, out string strGateway, out bool DHCPEnable);
        string[] BroadcastGetCNC(string localIPAddress, string strMask);
    }
}
