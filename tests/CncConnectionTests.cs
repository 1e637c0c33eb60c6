// Connection calls of CNCInfoClass against the controller stand-in: connect, NOOP, status flags, disconnect, failures.
using CNCNetLib;
using Xunit;

public class CncConnectionTests
{
    [Fact]
    public void ConnectNoopFlagsDisconnect()
    {
        using (CncTestHost host = new CncTestHost("", "--running", "1", "--alarm", "1", "--reset", "2"))
        {
            CNCInfoClass cnc = host.Connect();
            Assert.True(cnc.IsConnect());
            Assert.Equal(0, cnc.NOOP());
            bool working, alarm;
            byte restart;
            Assert.Equal(0, cnc.READ_CNCFlag(out working, out alarm, out restart));
            Assert.True(working);
            Assert.True(alarm);
            Assert.Equal(2, restart);
            cnc.Disconnect();
            Assert.False(cnc.IsConnect());
            Assert.Equal(-1, cnc.NOOP());
            Assert.Contains("NOOP total=0 id=0 data= ", host.Log);
        }
    }

    [Fact]
    public void ConnectFailsWithoutAddressOrListener()
    {
        CNCInfoClass cnc = new CNCInfoClass();
        // Connect before any SetConnectInfo returns -1, and a host that is not an IP address gives
        // -17.
        Assert.Equal(-1, cnc.Connect());
        Assert.Equal(-17, cnc.SetConnectInfo("127.0.0.1", "no.such", 500));
        string address;
        // The host is disposed at once, leaving a well-formed address that nothing listens on:
        // SetConnectInfo still accepts it and only Connect fails with -1.
        using (CncTestHost host = new CncTestHost())
        {
            address = host.Address;
        }
        Assert.Equal(0, cnc.SetConnectInfo("127.0.0.1", address, 500));
        Assert.Equal(-1, cnc.Connect());
        Assert.False(cnc.IsConnect());
    }
}
