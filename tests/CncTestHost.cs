// Test fixture: the controller stand-in in-process on port 6000 (CNCInfoClass's fixed port) of a free loopback address, with a temp disk and replies file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CncController;
using CNCNetLib;
using Xunit;

public sealed class CncTestHost : IDisposable
{
    private static int s_next;
    private readonly Controller m_controller;
    private readonly string m_dir, m_log;

    /// <summary>The controller's disk (--root).</summary>
    public readonly string Root;
    /// <summary>The stand-in's address, 127.0.0.2 to 127.0.0.251.</summary>
    public readonly string Address;

    /// <summary>
    /// replies: the text of the --replies file; options: further stand-in options, e.g. "--running", "1".
    /// </summary>
    public CncTestHost(string replies = "", params string[] options)
    {
        m_dir = Path.Combine(Path.GetTempPath(), "cnc" + Guid.NewGuid().ToString("N"));
        Root = Path.Combine(m_dir, "root");
        Directory.CreateDirectory(Root);
        m_log = Path.Combine(m_dir, "log");
        File.WriteAllText(Path.Combine(m_dir, "replies"), replies);
        for (int tries = 0; m_controller == null; tries++)
        {
            Address = NextAddress();
            try
            {
                m_controller = Controller.Start(new[] { "--addr", Address, "--root", Root, "--replies", Path.Combine(m_dir, "replies"), "--log", m_log }.Concat(options).ToArray());
            }
            catch (SocketException) when (tries < 250)
            {
            }
        }
    }

    /// <summary>The next of the loopback addresses 127.0.0.2 to 127.0.0.251, in turn.</summary>
    private static string NextAddress()
    {
        return "127.0.0." + (Interlocked.Increment(ref s_next) % 250 + 2);
    }

    /// <summary>Every request the stand-in got so far, one line each: "TAG total=N id=N data=HEX text=...".</summary>
    public string Log
    {
        get
        {
            using (StreamReader r = new StreamReader(new FileStream(m_log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return r.ReadToEnd();
            }
        }
    }

    /// <summary>A CNCInfoClass connected to the stand-in as a program connects it.</summary>
    public CNCInfoClass Connect()
    {
        CNCInfoClass cnc = new CNCInfoClass();
        Assert.Equal(0, cnc.SetConnectInfo("127.0.0.1", Address, 3000));
        Assert.Equal(0, cnc.Connect());
        return cnc;
    }

    /// <summary>
    /// Connect through a relay that passes each of the stand-in's sends of more than 1000 bytes on
    /// in two pieces a moment apart, as a packet split across TCP segments arrives.
    /// </summary>
    public CNCInfoClass ConnectInPieces()
    {
        TcpListener relay;
        for (int tries = 0; ; tries++)
        {
            relay = new TcpListener(IPAddress.Parse(NextAddress()), 6000);
            try
            {
                relay.Start();
                break;
            }
            catch (SocketException) when (tries < 250)
            {
            }
        }
        new Thread(() =>
        {
            TcpClient pc = relay.AcceptTcpClient();
            relay.Stop();
            pc.NoDelay = true;
            NetworkStream controller = new TcpClient(Address, 6000).GetStream();
            new Thread(() => Pass(pc.GetStream(), controller)) { IsBackground = true }.Start();
            Pass(controller, pc.GetStream());
        }) { IsBackground = true }.Start();
        CNCInfoClass cnc = new CNCInfoClass();
        Assert.Equal(0, cnc.SetConnectInfo("127.0.0.1", ((IPEndPoint)relay.LocalEndpoint).Address.ToString(), 3000));
        Assert.Equal(0, cnc.Connect());
        return cnc;
    }

    private static void Pass(NetworkStream from, NetworkStream to)
    {
        byte[] buf = new byte[65536];
        try
        {
            for (int n; (n = from.Read(buf, 0, buf.Length)) > 0; )
            {
                int first = n > 1000 ? n / 2 : n;
                to.Write(buf, 0, first);
                Thread.Sleep(first < n ? 200 : 0);
                to.Write(buf, first, n - first);
            }
        }
        catch (Exception)
        {
        }
        to.Close();
    }

    public void Dispose()
    {
        m_controller.Stop();
        Directory.Delete(m_dir, true);
    }
}
