// Stands in for the CNC controller (a device): CNCNetLib's framed command service on TCP, its UDP search answer, and a --dnc client mode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CNCNetLib;
using CNCNetLib.CommonCommands;

namespace CncController
{
    /// <summary>
    /// One framed packet as CommonClass reads and writes it.
    /// </summary>
    public class Packet
    {
        public string Tag;
        public byte[] Data;
        public uint Total, Id;

        public Packet(string tag, byte[] data, uint total = 0, uint id = 0)
        {
            Tag = tag;
            Data = data;
            Total = total;
            Id = id;
        }
    }

    /// <summary>
    /// Options: --addr (127.0.0.1) --port (6000) --root DIR --replies FILE --alarm N --reset N --running N --log FILE;
    /// or --dnc host:port. A replies line is "TAG hexbytes", "TAG ERR code" or "TAG ACK" (an upload's header is
    /// acknowledged; the lines after it answer once the announced total has arrived).
    /// </summary>
    public class Controller
    {
        public const string ACK = Define_Commands.CLIENT_ACK, ERR = Define_Commands.CLIENT_REQ_ERROR;
        // Expiration codes and files are refused like a licence server's stand-in would: API_RET_EXPIRE_PERM_ERR.
        internal static readonly string[] m_expiration = { "R_EXP_", "W_EXP_", "DL_TPFILE_", "UL_TPFILE_" };
        internal const int EXPIRATION_REFUSED = -102;

        internal readonly CommonClass m_common = new CommonClass();
        internal readonly Encoding m_enc = Encoding.GetEncoding("GB2312");
        internal readonly Dictionary<string, List<Packet>> m_replies = new Dictionary<string, List<Packet>>();
        internal string m_root = ".";
        private TextWriter m_log = Console.Out;
        private TcpListener m_listener;
        private UdpClient m_udp, m_udpReply;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();

        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)m_listener.LocalEndpoint; }
        }

        public static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "--dnc");
            if (i >= 0)
            {
                return Dnc(args[i + 1]);
            }
            Start(args);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Parses the options, binds TCP and UDP and serves in background threads.
        /// </summary>
        public static Controller Start(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                o[args[i]] = args[i + 1];
            }
            Controller c = new Controller();
            string s;
            if (o.TryGetValue("--root", out s)) c.m_root = s;
            if (o.TryGetValue("--alarm", out s)) c.m_common.Alarm = byte.Parse(s);
            if (o.TryGetValue("--reset", out s)) c.m_common.ResetAct = byte.Parse(s);
            if (o.TryGetValue("--running", out s)) c.m_common.Running = byte.Parse(s);
            if (o.TryGetValue("--log", out s))
            {
                c.m_log = TextWriter.Synchronized(new StreamWriter(new FileStream(s, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true });
            }
            if (o.TryGetValue("--replies", out s))
            {
                foreach (string line in File.ReadAllLines(s))
                {
                    string[] f = line.Trim().Split(new char[] { ' ', '\t' }, 2);
                    if (f[0] == "")
                    {
                        continue;
                    }
                    string rest = f.Length > 1 ? f[1].Trim() : "";
                    Packet p = rest == ACK ? new Packet(ACK, new byte[0])
                        : rest.StartsWith(ERR) ? Err(int.Parse(rest.Substring(3)))
                        : new Packet(f[0], Hex(rest));
                    if (!c.m_replies.ContainsKey(f[0]))
                    {
                        c.m_replies[f[0]] = new List<Packet>();
                    }
                    c.m_replies[f[0]].Add(p);
                }
            }
            IPAddress addr = IPAddress.Parse(o.TryGetValue("--addr", out s) ? s : "127.0.0.1");
            c.m_listener = new TcpListener(addr, o.TryGetValue("--port", out s) ? int.Parse(s) : 6000);
            c.m_listener.Start();
            // Broadcasts reach only a socket bound to any address; the answer goes out from --addr.
            c.m_udp = new UdpClient(AddressFamily.InterNetwork);
            c.m_udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            c.m_udp.Client.Bind(new IPEndPoint(IPAddress.Any, c.EndPoint.Port));
            c.m_udpReply = new UdpClient(new IPEndPoint(addr, 0));
            new Thread(c.Accept) { IsBackground = true }.Start();
            new Thread(c.Search) { IsBackground = true }.Start();
            return c;
        }

        public void Stop()
        {
            m_listener.Stop();
            m_udp.Close();
            m_udpReply.Close();
            if (m_log != Console.Out)
            {
                m_log.Close();
            }
            lock (m_clients)
            {
                m_clients.ForEach(t => t.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient t = m_listener.AcceptTcpClient();
                    lock (m_clients)
                    {
                        m_clients.Add(t);
                    }
                    new Thread(() => new Session(this, t.GetStream()).Serve()) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Answers every search datagram (CNCNetClass.BroadcastGetCNC sends NOOP) with its own tag and this
        /// controller's address as text; a loopback controller answers only loopback senders.
        /// </summary>
        private void Search()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] d = m_udp.Receive(ref from);
                    if (IPAddress.IsLoopback(EndPoint.Address) && !IPAddress.IsLoopback(from.Address))
                    {
                        continue;
                    }
                    Packet p = Parse(d);
                    Log(p);
                    byte[] reply = Make(new Packet(p.Tag, m_enc.GetBytes(EndPoint.Address.ToString())));
                    m_udpReply.Send(reply, reply.Length, from);
                }
            }
            catch (Exception)
            {
            }
        }

        internal Packet Parse(byte[] buf)
        {
            Packet p = new Packet(null, new byte[buf[11] | buf[12] << 8]);
            byte[] tag = new byte[buf[1] | buf[2] << 8];
            ushort tagLen = 0, dataLen = 0;
            byte alarm, reset;
            bool running;
            m_common.ParsePacket(buf, tag, ref tagLen, p.Data, ref p.Total, ref p.Id, ref dataLen, out alarm, out reset, out running);
            p.Tag = Encoding.ASCII.GetString(tag).TrimEnd('\0');
            return p;
        }

        internal byte[] Make(Packet p)
        {
            byte[] tag = Encoding.ASCII.GetBytes(p.Tag);
            byte[] buf = new byte[CommonClass.HEADER_SIZE + tag.Length + p.Data.Length + 5];
            m_common.MakePacket(buf, tag, (ushort)tag.Length, p.Data, p.Total, p.Id, (ushort)p.Data.Length);
            return buf;
        }

        internal void Log(Packet p)
        {
            string text = new string(m_enc.GetString(p.Data).Select(ch => ch < ' ' ? '.' : ch).ToArray());
            m_log.WriteLine("{0} total={1} id={2} data={3} text={4}", p.Tag, p.Total, p.Id, BitConverter.ToString(p.Data).Replace("-", ""), text);
        }

        internal static Packet Err(int code)
        {
            return new Packet(ERR, Encoding.ASCII.GetBytes(code.ToString()));
        }

        private static byte[] Hex(string s)
        {
            s = s.Replace(" ", "");
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// Client mode: each stdin line "CMD [data [total [packetid]]]" is sent framed (data "@FILE" sends that file's
        /// bytes); every packet received until the link is idle for a second is printed.
        /// </summary>
        private static int Dnc(string hostPort)
        {
            string[] hp = hostPort.Split(':');
            TcpClient t = new TcpClient(hp[0], int.Parse(hp[1]));
            t.ReceiveTimeout = 1000;
            Session s = new Session(new Controller(), t.GetStream());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] f = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                {
                    continue;
                }
                s.Send(new Packet(f[0], f.Length > 1 && f[1].StartsWith("@") ? File.ReadAllBytes(f[1].Substring(1)) : s.m_c.m_enc.GetBytes(f.Length > 1 ? f[1] : ""), f.Length > 2 ? uint.Parse(f[2]) : 0, f.Length > 3 ? uint.Parse(f[3]) : 0));
                try
                {
                    while (s.Next() != null)
                    {
                    }
                }
                catch (IOException)
                {
                }
            }
            t.Close();
            return 0;
        }
    }

    /// <summary>
    /// One client connection: reads requests and answers them, built in or from the replies.
    /// </summary>
    internal class Session
    {
        internal readonly Controller m_c;
        private readonly NetworkStream m_s;
        private Packet m_back;
        private readonly Dictionary<string, Upload> m_uploads = new Dictionary<string, Upload>();

        private class Upload
        {
            public List<Packet> Rest;
            public long Got;
        }

        public Session(Controller c, NetworkStream s)
        {
            m_c = c;
            m_s = s;
        }

        public void Serve()
        {
            try
            {
                Packet p;
                while ((p = Next()) != null)
                {
                    Handle(p);
                }
            }
            catch (Exception)
            {
            }
            m_s.Close();
        }

        /// <summary>
        /// The next packet (a pushed-back one first), logged; null at end of stream.
        /// </summary>
        public Packet Next()
        {
            Packet p = m_back;
            m_back = null;
            if (p != null)
            {
                return p;
            }
            byte[] head = new byte[CommonClass.HEADER_SIZE];
            if (!Fill(head, 0, head.Length))
            {
                return null;
            }
            byte[] buf = new byte[head.Length + (head[1] | head[2] << 8) + (head[11] | head[12] << 8) + 5];
            head.CopyTo(buf, 0);
            if (!Fill(buf, head.Length, buf.Length - head.Length))
            {
                return null;
            }
            p = m_c.Parse(buf);
            m_c.Log(p);
            return p;
        }

        private bool Fill(byte[] buf, int pos, int count)
        {
            while (count > 0)
            {
                int n = m_s.Read(buf, pos, count);
                if (n <= 0)
                {
                    return false;
                }
                pos += n;
                count -= n;
            }
            return true;
        }

        public void Send(Packet p)
        {
            byte[] buf = m_c.Make(p);
            m_s.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Sends the packets of one reply, each data packet carrying the reply's total and its index, and waits
        /// for the client's ACK between packets; anything else than ACK ends the reply and is handled next.
        /// </summary>
        private void SendAll(List<Packet> seq)
        {
            uint total = (uint)seq.Where(q => q.Tag != Controller.ACK && q.Tag != Controller.ERR).Sum(q => q.Data.Length);
            for (int i = 0; i < seq.Count; i++)
            {
                if (i > 0)
                {
                    Packet a = Next();
                    if (a == null || a.Tag != Controller.ACK)
                    {
                        m_back = a;
                        return;
                    }
                }
                bool data = seq[i].Tag != Controller.ACK && seq[i].Tag != Controller.ERR;
                Send(new Packet(seq[i].Tag, seq[i].Data, data ? total : 0, (uint)i));
            }
        }

        private void Handle(Packet p)
        {
            Upload up;
            string text = m_c.m_enc.GetString(p.Data);
            if (p.Tag == Controller.ACK)
            {
                // The ACK some clients send after a reply's last chunk.
                return;
            }
            if (Controller.m_expiration.Any(p.Tag.StartsWith))
            {
                Send(Controller.Err(Controller.EXPIRATION_REFUSED));
                return;
            }
            if (p.Total > 0 && m_uploads.TryGetValue(p.Tag, out up))
            {
                up.Got += p.Data.Length;
                if (up.Got < p.Total)
                {
                    Send(new Packet(Controller.ACK, new byte[0]));
                    return;
                }
                m_uploads.Remove(p.Tag);
                SendAll(up.Rest.Count > 0 ? up.Rest : Echo(p.Tag));
                return;
            }
            switch (p.Tag)
            {
                case "NOOP":
                    Send(new Packet(Controller.ACK, new byte[0]));
                    break;
                case Define_Commands.CLIENT_REQ_LIST:
                    List(p.Tag, text);
                    break;
                case Define_Commands.CLIENT_REQ_READ:
                    Read(p.Tag, text);
                    break;
                case Define_Commands.CLIENT_REQ_WRITE:
                case Define_Commands.CLIENT_REQ_UL_REPLACE_NC_MAIN:
                    Write(p.Tag, text);
                    break;
                case Define_Commands.CLIENT_REQ_DELETE:
                    Do(() =>
                    {
                        string f = Map(text);
                        if (File.Exists(f)) File.Delete(f);
                        else Directory.Delete(f);
                    });
                    break;
                case Define_Commands.CLIENT_REQ_RENAME:
                    Do(() =>
                    {
                        string[] f = text.Split(',');
                        string src = Map(f[0]);
                        string dst = f[1].Contains("\\") ? Map(f[1]) : Path.Combine(Path.GetDirectoryName(src), f[1]);
                        if (File.Exists(src)) File.Move(src, dst);
                        else Directory.Move(src, dst);
                    });
                    break;
                case Define_Commands.CLIENT_REQ_MKD:
                    Do(() =>
                    {
                        string d = Map(text);
                        if (Directory.Exists(d) || File.Exists(d)) throw new IOException(d);
                        Directory.CreateDirectory(d);
                    });
                    break;
                case "RMD":
                    Do(() => Directory.Delete(Map(text)));
                    break;
                case "S_DISKQUOTA":
                    // The free space of the controller's disk in KB, for each disk (B, C, D).
                    Send(new Packet(p.Tag, BitConverter.GetBytes(FreeKB())));
                    break;
                case "S_INTERQUOTA":
                    Send(new Packet(p.Tag, BitConverter.GetBytes(0).Concat(BitConverter.GetBytes(FreeKB())).ToArray()));
                    break;
                default:
                    List<Packet> seq;
                    if (!m_c.m_replies.TryGetValue(p.Tag, out seq))
                    {
                        seq = Echo(p.Tag);
                    }
                    int k = seq.FindIndex(q => q.Tag == Controller.ACK);
                    if (k >= 0)
                    {
                        m_uploads[p.Tag] = new Upload { Rest = seq.GetRange(k + 1, seq.Count - k - 1) };
                        seq = seq.GetRange(0, k + 1);
                    }
                    SendAll(seq);
                    break;
            }
        }

        private static List<Packet> Echo(string tag)
        {
            return new List<Packet> { new Packet(tag, new byte[4]) };
        }

        private int FreeKB()
        {
            return (int)Math.Min(int.MaxValue, new DriveInfo(Path.GetFullPath(m_c.m_root)).AvailableFreeSpace / 1024);
        }

        /// <summary>
        /// A controller path ("D:\NC\O1.NC", or without drive) under --root, each part matched ignoring case.
        /// </summary>
        private string Map(string path)
        {
            string cur = m_c.m_root;
            foreach (string part in path.Replace(":", "").Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string hit = Directory.Exists(cur) ? Directory.GetFileSystemEntries(cur).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                cur = hit ?? Path.Combine(cur, part);
            }
            return cur;
        }

        private void Do(Action a)
        {
            try
            {
                a();
                Send(new Packet(Controller.ACK, new byte[0]));
            }
            catch (Exception e)
            {
                Send(Controller.Err(e is FileNotFoundException || e is DirectoryNotFoundException ? (int)APIReturnCode.API_RET_FILE_PATH_NOT_EXIST : (int)APIReturnCode.API_RET_FILE_ACC_ERR_SERVER));
            }
        }

        /// <summary>
        /// One packet per entry, "name,size,attr(32 file, 16 folder),FAT date,FAT time", then a bare ACK.
        /// </summary>
        private void List(string tag, string pattern)
        {
            string dir = Map(pattern.Substring(0, Math.Max(0, pattern.LastIndexOf('\\'))));
            List<Packet> seq = new List<Packet>();
            if (Directory.Exists(dir))
            {
                foreach (FileSystemInfo e in new DirectoryInfo(dir).GetFileSystemInfos().OrderBy(e => e.Name))
                {
                    DateTime t = e.LastWriteTime;
                    FileInfo f = e as FileInfo;
                    seq.Add(new Packet(tag, m_c.m_enc.GetBytes(string.Format("{0},{1},{2},{3},{4}", e.Name, f == null ? 0 : f.Length, f == null ? 16 : 32,
                        (t.Year - 1980) << 9 | t.Month << 5 | t.Day, t.Hour << 11 | t.Minute << 5 | t.Second / 2))));
                }
            }
            else
            {
                seq.Add(Controller.Err((int)APIReturnCode.API_RET_FILE_PATH_NOT_EXIST));
            }
            seq.Add(new Packet(Controller.ACK, new byte[0]));
            SendAll(seq);
        }

        /// <summary>
        /// Upload to the PC: chunks of 2048 bytes; a missing file is answered with a bare ACK.
        /// </summary>
        private void Read(string tag, string path)
        {
            path = Map(path);
            if (!File.Exists(path))
            {
                Send(new Packet(Controller.ACK, new byte[0]));
                return;
            }
            byte[] b = File.ReadAllBytes(path);
            List<Packet> seq = new List<Packet>();
            for (int i = 0; i < b.Length || i == 0; i += 2048)
            {
                seq.Add(new Packet(tag, b.Skip(i).Take(2048).ToArray()));
            }
            SendAll(seq);
        }

        /// <summary>
        /// Download to the controller: "DST,size", ACK, then chunks of the same tag, each ACKed, into the file.
        /// </summary>
        private void Write(string tag, string head)
        {
            int comma = head.LastIndexOf(',');
            string path = Map(head.Substring(0, comma));
            long size = long.Parse(head.Substring(comma + 1));
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Send(Controller.Err((int)APIReturnCode.API_RET_FILE_PATH_NOT_EXIST));
                return;
            }
            using (FileStream fs = File.Create(path))
            {
                Send(new Packet(Controller.ACK, new byte[0]));
                for (long got = 0; ; )
                {
                    Packet q = Next();
                    if (q == null || q.Tag != tag)
                    {
                        m_back = q;
                        return;
                    }
                    fs.Write(q.Data, 0, q.Data.Length);
                    got += q.Data.Length;
                    if (got >= size)
                    {
                        // Closed before the last ACK, so the file is complete when the client returns.
                        fs.Close();
                        Send(new Packet(Controller.ACK, new byte[0]));
                        return;
                    }
                    Send(new Packet(Controller.ACK, new byte[0]));
                }
            }
        }
    }
}
