// Rules CNCInfoClass's calls rest on: CommonClass framing, ERR code replies, multi-packet uploads, zlib compression.
using System;
using System.Linq;
using System.Text;
using CNCNetLib;
using Xunit;

public class CncProtocolTests
{
    [Fact]
    public void FramingRoundTrip()
    {
        CommonClass cc = new CommonClass { Alarm = 1, ResetAct = 2, Running = 3 };
        byte[] packet = new byte[4000];
        int len = cc.MakePacket(packet, Encoding.ASCII.GetBytes("R_X"), 3, new byte[] { 9, 8 }, 0x01020304, 5, 2);
        // The frame traced byte by byte: 0xFF, tag length 3 as 16-bit little-endian, total
        // 0x01020304 and id 5 as 32-bit little-endian, data length 2 as 16 bits, the tag, the
        // data, then Alarm 1, ResetAct 2 and Running 3, a 0 byte and the closing 0xAA.
        Assert.Equal(new byte[] { 0xFF, 3, 0, 4, 3, 2, 1, 5, 0, 0, 0, 2, 0, (byte)'R', (byte)'_', (byte)'X', 9, 8, 1, 2, 3, 0, 0xAA }, packet.Take(len));

        byte[] tag = new byte[512], data = new byte[2048];
        ushort tagLen = 0, dataLen = 0;
        uint total = 0, id = 0;
        byte alarm, reset;
        bool running;
        new CommonClass().ParsePacket(packet, tag, ref tagLen, data, ref total, ref id, ref dataLen, out alarm, out reset, out running);
        Assert.Equal("R_X", Encoding.ASCII.GetString(tag, 0, tagLen));
        // Every field comes back as sent, though the Running byte 3 comes back as true; a fresh
        // CommonClass parses the frame that another one built.
        Assert.Equal(new object[] { 0x01020304u, 5u, (ushort)2, (byte)9, (byte)8, (byte)1, (byte)2, true }, new object[] { total, id, dataLen, data[0], data[1], alarm, reset, running });
    }

    [Fact]
    public void ErrRepliesGiveTheirCode()
    {
        // An ERR reply's number is returned as the call's result, negative or positive alike.
        using (CncTestHost host = new CncTestHost("R_CONNECT_PERM ERR -35\nR_AXISCOUNT ERR 105"))
        {
            CNCInfoClass cnc = host.Connect();
            ushort perm, axes;
            Assert.Equal(-35, cnc.READ_current_permission(out perm));
            Assert.Equal(105, cnc.READ_axis_count(1, out axes));
        }
    }

    [Fact]
    public void UploadSendsChunksThenReadsResult()
    {
        using (CncTestHost host = new CncTestHost("W_GPOSITION ACK\nW_GPOSITION 30", "--running", "1"))
        {
            CNCInfoClass cnc = host.Connect();
            double[,] values = new double[70, 5];
            values[69, 4] = 1.5;
            // 70 rows of 5 doubles are 2800 bytes: packet id 0 carries the first 2048 (4096 hex
            // digits) and id 1 the other 752, whose last 8 bytes are 1.5 as a little-endian
            // double; the replies give ACK after the first packet and the result line after the
            // last.
            Assert.Equal(1, cnc.WRITE_GPOSITION(0, 0, 0, 70, values));
            Assert.Contains("W_GPOSITION total=2800 id=0 data=" + new string('0', 4096) + " ", host.Log);
            Assert.Contains("W_GPOSITION total=2800 id=1 data=" + new string('0', 1488) + "000000000000F83F ", host.Log);
        }
    }

    [Fact]
    public void CompressionIsZlib()
    {
        CommonClass cc = new CommonClass();
        byte[] plain = Encoding.ASCII.GetBytes("G01 X10.5 Y-2\n"), z, back;
        cc.CompressData(plain, out z);
        // The output is a zlib stream: header 78 9C (default level) and, at the end, the Adler-32
        // checksum of the plain text, big-endian.
        Assert.Equal(new byte[] { 0x78, 0x9C }, new[] { z[0], z[1] });
        Assert.Equal(new byte[] { 0x16, 0x2E, 0x02, 0xC7 }, new[] { z[z.Length - 4], z[z.Length - 3], z[z.Length - 2], z[z.Length - 1] });
        cc.DecompressData(z, out back);
        Assert.Equal(plain, back);
        // A stream with header 78 DA, from the highest compression level, decodes to the same
        // text, so decompression does not depend on the level used.
        cc.DecompressData(Hex("78da73373054883034d0335588d435e20200162e02c7"), out back);
        Assert.Equal(plain, back);
    }

    /// <summary>
    /// Two hex digits per byte, in either case; a trailing odd digit is ignored.
    /// </summary>
    private static byte[] Hex(string s)
    {
        byte[] b = new byte[s.Length / 2];
        for (int i = 0; i < b.Length; i++)
        {
            b[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
        }
        return b;
    }
}
