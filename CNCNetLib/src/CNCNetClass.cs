// ICNCNet: this host's IPv4 addresses and adapter settings, and the UDP broadcast search for controllers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace CNCNetLib
{
    /// <summary>
    /// Lists this host's IPv4 addresses, reads the adapter settings that hold one of them, and
    /// finds controllers by broadcasting a framed NOOP over UDP. GetCurrentIPAddress and
    /// GetNetConfig each walk every interface's unicast addresses. BroadcastGetCNC builds and reads
    /// packets with CommonClass.MakePacket and ParsePacket. The methods share no state;
    /// GetNetConfig's strMask comes out in the dotted form that BroadcastGetCNC parses.
    /// </summary>
    public class CNCNetClass : ICNCNet
    {
        private const int CNC_PORT = 6000;
        /// <summary>
        /// Length of the whole listening window in milliseconds, not a wait per reply.
        /// </summary>
        private const int BROADCAST_TIMEOUT = 1000;
        private const string BROADCAST_CMD = "NOOP";

        public string[] GetCurrentIPAddress()
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        list.Add(ua.Address.ToString());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns 0, or -1 when no adapter holds strIPAddress.
        /// </summary>
        public int GetNetConfig(string strIPAddress, out string strMACAddress, out string strMask, out string strGateway, out bool DHCPEnable)
        {
            // These defaults are what the caller sees when the result is -1.
            strMACAddress = strMask = strGateway = "";
            DHCPEnable = false;
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties props = ni.GetIPProperties();
                    foreach (UnicastIPAddressInformation ua in props.UnicastAddresses)
                    {
                        // Exact text match, so the first adapter holding the address wins.
                        if (ua.Address.ToString() != strIPAddress)
                            continue;

                        // Hyphen-separated hex pairs of the hardware address.
                        strMACAddress = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes());
                        strMask = ua.IPv4Mask.ToString();
                        // Takes the first IPv4 gateway; the gateway stays empty when the adapter
                        // has none.
                        foreach (GatewayIPAddressInformation gw in props.GatewayAddresses)
                        {
                            if (gw.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                strGateway = gw.Address.ToString();
                                break;
                            }
                        }
                        DHCPEnable = props.GetIPv4Properties().IsDhcpEnabled;
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                        {
                            // Mono always answers false here; the kernel marks a leased address "dynamic".
                            ProcessStartInfo psi = new ProcessStartInfo("ip", "-o -4 addr show to " + strIPAddress);
                            psi.UseShellExecute = false;
                            psi.RedirectStandardOutput = true;
                            using (Process p = Process.Start(psi))
                            {
                                // The spaces keep the match to the whole word. An exception here,
                                // for example a missing ip program, lands in the catch and gives
                                // -1.
                                DHCPEnable = p.StandardOutput.ReadToEnd().Contains(" dynamic ");
                                p.WaitForExit();
                            }
                        }
                        return 0;
                    }
                }
            }
            catch
            { }
            return -1;
        }

        /// <summary>
        /// Sends a framed NOOP packet to CNC_PORT at the subnet's broadcast address and collects,
        /// for BROADCAST_TIMEOUT ms, the senders of replies framed with the tag NOOP.
        /// </summary>
        public string[] BroadcastGetCNC(string localIPAddress, string strMask)
        {
            List<string> list = new List<string>();
            CommonClass obj = new CommonClass();
            byte[] bcast = IPAddress.Parse(localIPAddress).GetAddressBytes();
            byte[] mask = IPAddress.Parse(strMask).GetAddressBytes();
            for (int i = 0; i < bcast.Length; i++)
                bcast[i] |= (byte)~mask[i];

            byte[] packet = new byte[4000];
            byte[] tag = new byte[512];
            byte[] data = new byte[2048];
            ushort tagLen = 0, dataLen = 0;
            uint total = 0, id = 0;
            byte alarm, resetAct;
            bool running;
            // Tag only, with data length 0, so the contents of data are not sent.
            int len = obj.MakePacket(packet, Encoding.ASCII.GetBytes(BROADCAST_CMD), (ushort)BROADCAST_CMD.Length, data, 0, 0, 0);

            // Binding to localIPAddress sends the broadcast out of that adapter, from an ephemeral
            // port.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(localIPAddress), 0)))
            {
                udp.EnableBroadcast = true;
                udp.Send(packet, len, new IPEndPoint(new IPAddress(bcast), CNC_PORT));
                DateTime end = DateTime.Now.AddMilliseconds(BROADCAST_TIMEOUT);
                int left;
                // The deadline is fixed, so the search ends about BROADCAST_TIMEOUT ms after
                // sending, however many replies arrive.
                while ((left = (int)(end - DateTime.Now).TotalMilliseconds) > 0)
                {
                    // left is at least 1 here, so the timeout never becomes 0, which would mean
                    // waiting forever.
                    udp.Client.ReceiveTimeout = left;
                    try
                    {
                        IPEndPoint from = null;
                        // A timeout throws and is swallowed below; the loop then finds no time
                        // left and ends.
                        byte[] reply = udp.Receive(ref from);
                        obj.ParsePacket(reply, tag, ref tagLen, data, ref total, ref id, ref dataLen, out alarm, out resetAct, out running);
                        // Packets too short for ParsePacket also throw and are skipped. Each
                        // sender is listed once.
                        if (Encoding.ASCII.GetString(tag, 0, tagLen) == BROADCAST_CMD && !list.Contains(from.Address.ToString()))
                            list.Add(from.Address.ToString());
                    }
                    catch
                    { }
                }
            }
            // Addresses are in the order their first reply arrived.
            return list.ToArray();
        }
    }
}
