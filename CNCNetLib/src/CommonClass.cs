// Packet framing, ACK, zlib compression and connection helpers shared by every CNCInfoClass call.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CNCNetLib
{
    public class CommonClass
    {
        /// <summary>
        /// 0xFF, tag length u16, total length u32, packet id u32, data length u16 (little-endian).
        /// </summary>
        public const int HEADER_SIZE = 13;

        /// <summary>
        /// Status written into the tail of every packet made here: alarm, reset action, running.
        /// Requests leave them 0; a controller sets them.
        /// </summary>
        public byte Alarm, ResetAct, Running;

        public enum PARAMTYPE
        {
            BASIC_ALL = 255,
            BASIC_NO_SERVO = 255,
            ALL_ALL = 0xFFFE,
            ALL_NO_SERVO = 0xFFFF,
        }

        public enum RETURN_CODE
        {
            RETURN_WRITE_PLCDEV_LIST_DONE = 0,
            RETURN_WRITE_PLCDEV_LIST_PARTIAL = (int)APIReturnCode.API_RET_NOT_ALL_SUCCESS,
            RETURN_WRITE_PLCDEV_LIST_FAIL = (int)APIReturnCode.API_RET_ALL_FAILED,
        }

        /// <summary>
        /// Header, tag, data, then the 5-byte tail (alarm, reset action, running, 0, 0xAA).
        /// Returns the packet length.
        /// </summary>
        public int MakePacket(byte[] packet, byte[] tag, ushort tagLen, byte[] data, uint totalLen, uint packetId, ushort dataLen)
        {
            int len = 0;
            packet[len++] = 0xFF;
            len = PutLE(packet, len, tagLen, 2);
            len = PutLE(packet, len, totalLen, 4);
            len = PutLE(packet, len, packetId, 4);
            len = PutLE(packet, len, dataLen, 2);
            Array.Copy(tag, 0, packet, len, tagLen);
            len += tagLen;
            Array.Copy(data, 0, packet, len, dataLen);
            len += dataLen;
            packet[len++] = Alarm;
            packet[len++] = ResetAct;
            packet[len++] = Running;
            packet[len++] = 0;
            packet[len++] = 0xAA;
            return len;
        }

        /// <summary>
        /// Inverse of MakePacket. Only as much of the tag and data as their buffers hold is copied.
        /// </summary>
        public void ParsePacket(byte[] packet, byte[] tag, ref ushort tagLen, byte[] data, ref uint totalLen, ref uint packetId, ref ushort dataLen, out byte alarm, out byte resetAct, out bool running)
        {
            tagLen = (ushort)GetLE(packet, 1, 2);
            totalLen = GetLE(packet, 3, 4);
            packetId = GetLE(packet, 7, 4);
            dataLen = (ushort)GetLE(packet, 11, 2);
            Array.Copy(packet, HEADER_SIZE, tag, 0, Math.Min(tagLen, tag.Length));
            Array.Copy(packet, HEADER_SIZE + tagLen, data, 0, Math.Min(dataLen, data.Length));
            int tail = HEADER_SIZE + tagLen + dataLen;
            alarm = packet[tail];
            resetAct = packet[tail + 1];
            running = packet[tail + 2] != 0;
        }

        private static int PutLE(byte[] buf, int pos, uint value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buf[pos++] = (byte)(value >> (8 * i));
            }
            return pos;
        }

        private static uint GetLE(byte[] buf, int pos, int size)
        {
            uint value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | buf[pos + i];
            }
            return value;
        }

        /// <summary>
        /// Sends a bare "ACK" packet: tag length 3, total 0, id 0, no data.
        /// </summary>
        public void CmdACK(NetworkStream s)
        {
            byte[] packet = new byte[HEADER_SIZE + 3 + 5];
            int len = MakePacket(packet, Encoding.ASCII.GetBytes("ACK"), 3, new byte[0], 0, 0, 0);
            s.Write(packet, 0, len);
        }

        /// <summary>
        /// Reads one whole packet, however many reads it arrives in: the header, then the tag, data
        /// and tail it announces. packet grows when it is too small. Returns the bytes read, fewer
        /// than the packet when the link closes first.
        /// </summary>
        public int ReadPacket(NetworkStream s, ref byte[] packet)
        {
            int have = 0, need = HEADER_SIZE;
            while (have < need)
            {
                int n = s.Read(packet, have, need - have);
                if (n <= 0)
                {
                    break;
                }
                have += n;
                if (have == HEADER_SIZE)
                {
                    need = HEADER_SIZE + (int)GetLE(packet, 1, 2) + (int)GetLE(packet, 11, 2) + 5;
                    if (need > packet.Length)
                    {
                        Array.Resize(ref packet, need);
                    }
                }
            }
            return have;
        }

        /// <summary>
        /// zlib (RFC 1950): 2-byte header, raw deflate, big-endian Adler-32 of the input.
        /// </summary>
        public void CompressData(byte[] src, out byte[] dst)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
            {
                ds.Write(src, 0, src.Length);
            }
            // Mono writes nothing for empty input; deflate needs its empty final block.
            if (ms.Length == 2)
            {
                ms.Write(new byte[] { 3, 0 }, 0, 2);
            }
            uint a = 1, b = 0;
            foreach (byte x in src)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            for (int i = 24; i >= 0; i -= 8)
            {
                ms.WriteByte((byte)(adler >> i));
            }
            dst = ms.ToArray();
        }

        /// <summary>
        /// Inflates a zlib stream; anything after the deflate data is ignored.
        /// </summary>
        public void DecompressData(byte[] src, out byte[] dst)
        {
            MemoryStream ms = new MemoryStream();
            using (DeflateStream ds = new DeflateStream(new MemoryStream(src, 2, src.Length - 2), CompressionMode.Decompress))
            {
                ds.CopyTo(ms);
            }
            dst = ms.ToArray();
        }

        /// <summary>
        /// A client bound to localIp and connected to remoteIp:port, or null on failure or timeout.
        /// </summary>
        public TcpClient ConnectTo(string localIp, string remoteIp, int port, int timeoutMs)
        {
            TcpClient client = null;
            try
            {
                client = new TcpClient(new IPEndPoint(IPAddress.Parse(localIp), 0));
                if (client.ConnectAsync(IPAddress.Parse(remoteIp), port).Wait(timeoutMs))
                {
                    return client;
                }
            }
            catch
            { }
            CloseConnect(ref client);
            return null;
        }

        public void CloseConnect(ref TcpClient c)
        {
            if (c != null)
            {
                c.Close();
            }
            c = null;
        }
    }
}
