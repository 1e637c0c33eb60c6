// TelroRo's DNC share server (drive N:) through FormMain on Xvfb, with this test playing the controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CNCNetLib;
using CNCNetwork.Properties;
using TelroRo;
using Xunit;

public class TelroRoShareServerTests : TelroRoFormTest
{
    private readonly string m_root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "share" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly int m_oldPort = Settings.Default.SharePort;
    private readonly object m_oldRoot = Settings.Default["SharedRoot"];
    private readonly CommonClass m_common = new CommonClass();
    private readonly byte[] m_part;
    private FormMain m_form;
    private string m_ip;
    private TcpClient m_client;
    private byte[] m_data;
    private uint m_total;

    /// <summary>
    /// Shared root: share1\part.nc (a G-code file of several read chunks), share1\sub, share2 (empty),
    /// root.nc and a hidden file; the server on a free port.
    /// </summary>
    public TelroRoShareServerTests()
    {
        Directory.CreateDirectory(Path.Combine(m_root, "share1", "sub"));
        Directory.CreateDirectory(Path.Combine(m_root, "share2"));
        m_part = Encoding.ASCII.GetBytes("O1000\r\n" + string.Concat(Enumerable.Range(1, 399).Select(i => "N" + i + " G01 X" + i + ".5 Y0.25 F500\r\n")) + "M30\r\n");
        File.WriteAllBytes(Path.Combine(m_root, "share1", "part.nc"), m_part);
        File.WriteAllText(Path.Combine(m_root, "root.nc"), "O2000\r\nM30\r\n");
        File.WriteAllText(Path.Combine(m_root, ".hidden"), "x");
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Settings.Default.SharePort = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Settings.Default["SharedRoot"] = m_root;
        m_form = Start();
        m_ip = Get<string>("m_thisIP");
        m_client = Connect();
    }

    public override void Dispose()
    {
        m_client.Close();
        if (m_form != null)
            m_form.Close();
        Settings.Default.SharePort = m_oldPort;
        Settings.Default["SharedRoot"] = m_oldRoot;
        Directory.Delete(m_root, true);
        base.Dispose();
    }

    private T Get<T>(string name)
    {
        return Get<T>(m_form, name);
    }

    /// <summary>
    /// A connection to the server (given a few seconds to start listening).
    /// </summary>
    private TcpClient Connect()
    {
        for (int i = 0; ; i++)
        {
            try
            {
                TcpClient client = new TcpClient(m_ip, Settings.Default.SharePort);
                client.ReceiveTimeout = 5000;
                return client;
            }
            catch (SocketException) when (i < 50)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }
    }

    private void Send(string tag, byte[] data, uint total = 0, uint id = 0)
    {
        byte[] buf = new byte[CommonClass.HEADER_SIZE + tag.Length + data.Length + 5];
        m_common.MakePacket(buf, Encoding.ASCII.GetBytes(tag), (ushort)tag.Length, data, total, id, (ushort)data.Length);
        m_client.GetStream().Write(buf, 0, buf.Length);
    }

    /// <summary>
    /// The next reply's tag without NUL padding, its data in m_data and total in m_total; null when
    /// the server closed or reset the connection. The window handles its messages meanwhile.
    /// </summary>
    private string Receive()
    {
        NetworkStream s = m_client.GetStream();
        Func<int, byte[]> read = n =>
        {
            byte[] b = new byte[n];
            try
            {
                for (int got = 0, r; got < n; got += r)
                    if ((r = s.Read(b, got, n - got)) == 0)
                        return null;
            }
            catch (IOException)
            {
                return null;
            }
            return b;
        };
        Task<string> t = Task.Run(() =>
        {
            byte[] head = read(CommonClass.HEADER_SIZE);
            if (head == null)
                return null;
            byte[] tag = new byte[head[1] | head[2] << 8];
            m_data = new byte[head[11] | head[12] << 8];
            byte[] buf = head.Concat(read(tag.Length + m_data.Length + 5)).ToArray();
            ushort tagLen = 0, dataLen = 0;
            uint id = 0;
            byte alarm, reset;
            bool running;
            m_common.ParsePacket(buf, tag, ref tagLen, m_data, ref m_total, ref id, ref dataLen, out alarm, out reset, out running);
            return Encoding.ASCII.GetString(tag).TrimEnd('\0');
        });
        while (!t.IsCompleted)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
        return t.Result;
    }

    private string Ask(string tag, string data = "")
    {
        Send(tag, Encoding.ASCII.GetBytes(data));
        return Receive();
    }

    private string Text()
    {
        return Encoding.ASCII.GetString(m_data);
    }

    /// <summary>
    /// The names of a folder listing: NetFindFirst, then NetFindNext up to its ERR.
    /// </summary>
    private string[] Find(string dir)
    {
        List<string> names = new List<string>();
        for (string tag = Ask("NetFindFirst", dir); tag != "ERR" && tag != "ACK"; tag = Ask("NetFindNext"))
        {
            Assert.StartsWith("NetFind", tag);
            names.Add(Text().Split(',')[0]);
        }
        names.Sort(StringComparer.Ordinal);
        return names.ToArray();
    }

    private string[] LocalShareNames()
    {
        return Names(Get<ListView>("listViewLocalShare"));
    }

    [Fact]
    public void ListensFromStartOnTheChosenIPAndPortAndStopsOnClose()
    {
        Assert.Equal(Get<ComboBox>("cmb_LocalIP").Text, m_ip);
        Assert.Equal("ACK", Ask("NOOP"));
        m_form.Close();
        m_form = null;
        Thread.Sleep(2500);
        Assert.Throws<SocketException>(() => new TcpClient(m_ip, Settings.Default.SharePort));
    }

    [Fact]
    public void ControllerBrowsesTheSharesAsDriveN()
    {
        // The shares are the visible entries of the shared root, in both share lists.
        Assert.Equal(new[] { "root.nc", "share1", "share2" }, Find("N:\\"));
        Assert.Equal(new[] { "root.nc", "share1", "share2" }, LocalShareNames().OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(new[] { "part.nc", "sub" }, Find("N:\\share1\\"));
        // An empty listing answers a bare ACK (not the last command's leftover bytes).
        Assert.Empty(Find("N:\\share2\\"));
        Assert.Equal("ACK", Ask("NetFindClose"));
    }

    [Fact]
    public void ControllerOpensSeeksReadsAndWritesASharedFile()
    {
        Find("N:\\share1\\");
        Assert.Equal("ACK", Ask("NetFileOpen", "N:\\share1\\part.nc"));
        string h = Text();
        Assert.Equal("NetFileLength", Ask("NetFileLength", h));
        Assert.Equal(m_part.Length.ToString(), Text());
        MemoryStream read = new MemoryStream();
        while (Ask("NetFileRead", h + ",3000") == "NetFileRead" && m_data.Length > 0)
            read.Write(m_data, 0, m_data.Length);
        Assert.Equal(m_part, read.ToArray());
        Assert.Equal("ACK", Ask("NetFileSeek", h + ",100,0"));
        Ask("NetFileRead", h + ",20");
        Assert.Equal(m_part.Skip(100).Take(20), m_data);
        // A write goes to the file at the read position.
        Assert.Equal("ACK", Ask("NetFileWrite", h + ",ABC"));
        Assert.Equal("ACK", Ask("NetFileClose", h));
        Assert.Equal("ABC", File.ReadAllText(Path.Combine(m_root, "share1", "part.nc")).Substring(120, 3));
        // Handles no longer or never open are refused, and the connection stays.
        Assert.Equal("ERR", Ask("NetFileClose", h));
        Assert.Equal("ERR", Ask("NetFileClose", "5"));
        Assert.Equal("ERR", Ask("NetFileSeek", "5,0,0"));
        Assert.Equal("ACK", Ask("NOOP"));
    }

    [Fact]
    public void DncDisplayFollowsTheReportedLineOfTheSelectedHost()
    {
        Get<TabControl>("tabControl1").SelectedIndex = 2;
        Find("N:\\share1\\");
        Ask("NetFileOpen", "N:\\share1\\part.nc");
        string h = Text();
        Assert.Equal("ACK", Ask("NetInitialDNC", "N:\\share1\\part.nc,0," + h));
        ComboBox hosts = Get<ComboBox>("comboBoxDNCHosts");
        // One click on the drop-down button opens the host list.
        Call(hosts, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, hosts.Width - 5, hosts.Height / 2, 0));
        Assert.True(hosts.DroppedDown);
        hosts.DroppedDown = false;
        hosts.SelectedIndex = 1;
        Ask("NetFileRead", h + ",6");
        Assert.Equal("ACK", Ask("NetDNCStatus", "N:\\share1\\part.nc,5," + h));
        // The display does not move the drip-feed's read position.
        Ask("NetFileRead", h + ",4");
        Assert.Equal(m_part.Skip(6).Take(4), m_data);
        Assert.Equal(new[] { "N:\\share1\\part.nc", "6", "401" }, new[] { "labelFileName", "labelLineNum", "labelTotalLines" }.Select(n => Get<Label>(n).Text));
        ListBox list = Get<ListBox>("listBoxDNC");
        Assert.Equal("N5 G01 X5.5 Y0.25 F500\r\n", list.Items[0]);
        Assert.Equal(Get<int>("m_nlistBoxDNCItems"), list.Items.Count);
        Assert.Equal("ACK", Ask("NetUninitialDNC", "x," + h));
        Assert.Empty(Get<List<string>>("m_listDNCHosts"));
    }

    [Fact]
    public void ControllerCopiesStoresRetrievesAndRemovesFiles()
    {
        Assert.Equal("ACK", Ask("CopyFile", "N:\\root.nc,N:\\share2\\copy.nc"));
        Assert.Equal("O2000\r\nM30\r\n", File.ReadAllText(Path.Combine(m_root, "share2", "copy.nc")));
        Assert.Equal("NetGetDiskFreeSpace", Ask("NetGetDiskFreeSpace"));
        Assert.True(long.Parse(Text()) > 0);

        // STOR sends the file in chunks, each after the controller's ACK.
        Find("N:\\share1\\");
        Assert.Equal("ACK", Ask("STOR", "N:\\share1\\part.nc"));
        Assert.Equal((uint)m_part.Length, m_total);
        MemoryStream stored = new MemoryStream();
        while (stored.Length < m_part.Length)
        {
            Assert.Equal("STOR", Ask("ACK"));
            stored.Write(m_data, 0, m_data.Length);
        }
        Send("ACK", new byte[0]);
        Assert.Equal(m_part, stored.ToArray());

        // RETR takes the controller's chunks, each answered by an ACK.
        byte[] up = Enumerable.Range(0, 7000).Select(i => (byte)(i * 7)).ToArray();
        Assert.Equal("ACK", Ask("RETR", "x,N:\\share2\\up.bin"));
        for (uint i = 0; i < 3; i++)
        {
            Send("RETR", up.Skip((int)i * 3000).Take(3000).ToArray(), (uint)up.Length, i);
            Assert.Equal("ACK", Receive());
        }
        Assert.Equal(up, File.ReadAllBytes(Path.Combine(m_root, "share2", "up.bin")));
        Assert.Contains("up.bin", Find("N:\\"));
        Assert.Contains("copy.nc", LocalShareNames());
        Assert.Contains("up.bin", LocalShareNames());

        Find("N:\\share2\\");
        Assert.Equal("ACK", Ask("NetFileRemove", "N:\\share2\\copy.nc"));
        Assert.False(File.Exists(Path.Combine(m_root, "share2", "copy.nc")));
    }

    [Fact]
    public void ConnectionsOverTheLimitWaitAndBadRequestsEndOnlyTheirOwn()
    {
        // Over the limit of open connections a new one is not served until one ends.
        FieldInfo count = typeof(FormMain).GetField("m_nCurrDNCConnections", Any);
        count.SetValue(m_form, 17);
        TcpClient first = m_client;
        m_client = Connect();
        Send("NOOP", new byte[0]);
        Assert.False(m_client.Client.Poll(2000000, SelectMode.SelectRead));
        count.SetValue(m_form, 1);
        Assert.Equal("ACK", Receive());
        first.Close();

        // A header announcing more than the buffer, a RETR to no share, a short NetDNCStatus and
        // a reset connection each end that connection; the server goes on.
        Send("NOOP", new byte[3990]);
        Assert.Null(Receive());
        m_client = Connect();
        Assert.Null(Ask("RETR", "x,N:\\nosuch\\f.nc"));
        m_client = Connect();
        Assert.Null(Ask("NetDNCStatus", "x"));
        m_client = Connect();
        Assert.Equal("ACK", Ask("NOOP"));
        m_client.Client.LingerState = new LingerOption(true, 0);
        m_client.Close();
        m_client = Connect();
        Assert.Equal("ACK", Ask("NOOP"));

        // A request that arrives in pieces is read whole.
        byte[] noop = new byte[CommonClass.HEADER_SIZE + 4 + 5];
        m_common.MakePacket(noop, Encoding.ASCII.GetBytes("NOOP"), 4, new byte[0], 0, 0, 0);
        m_client.GetStream().Write(noop, 0, 5);
        Thread.Sleep(200);
        m_client.GetStream().Write(noop, 5, noop.Length - 5);
        Assert.Equal("ACK", Receive());
    }
}
