// CNCInfoClass settings, graph path and G-code buffer, MLC and soft-panel files, firmware and flash, expiration and servo gain calls against the controller stand-in; CNCNetClass on loopback.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CNCNetLib;
using Xunit;

public class CncSettingsGraphTests
{
    [Fact]
    public void ChannelRemoteIoCodeSearchAndMdi()
    {
        byte[] mdi = new byte[8 + 14 * 256];
        mdi[4] = 7;
        Encoding.ASCII.GetBytes("G91 G28 Z0").CopyTo(mdi, 8);
        Encoding.ASCII.GetBytes("M30").CopyTo(mdi, 8 + 13 * 256);
        // Packets(Zip(mdi)) sends the R_MDI_CODE reply compressed and split into two packets. ERR
        // 105 makes WRITE_CodeSearch_Exec return 105.
        using (CncTestHost host = new CncTestHost("R_CHANNEL_SETTING 00000000 0200 0101 0300 58000000 0002 0500 59310000\n" +
            "R_RIO_SETTING_A 00000000 0200 01 0100 04000000 00 00 0200 00000000 01\nR_CODESEARCH_LINENO 2A000000\nW_CODESEARCH_RUN ERR 105\n" +
            "W_MDI_LOAD ACK\nW_MDI_LOAD 30\n" + Packets("R_MDI_CODE", Zip(mdi))))
        {
            CNCInfoClass cnc = host.Connect();
            ushort n;
            ushort[] ids;
            bool[] en, disc;
            short[] type, port;
            string[] name;
            Assert.Equal(0, cnc.READ_channel_setting(1, out n, out ids, out en, out type, out port, out name));
            Assert.Equal(new[] { "X", "Y1" }, name);
            Assert.Equal(new short[] { 3, 5 }, port);
            Assert.Equal(0, cnc.WRITE_channel_setting_all(1, new[] { true, false }, new short[] { 1, 2 }, new short[] { 2, 4 }, new[] { "X", "B" }));
            // The whole logged request is compared byte for byte with the expected hex.
            Assert.Contains("W_CHANNEL_SETTING_A total=0 id=0 data=0100020001010002005800000000FFFF0000 ", host.Log);
            // A second argument of 11 is refused with -17.
            Assert.Equal(-17, cnc.WRITE_channel_setting_single(1, 11, true, 1, 0, "X"));

            uint[] polarity;
            Assert.Equal(0, cnc.READ_RIO_setting_all(out n, out en, out type, out polarity, out disc));
            Assert.Equal(new uint[] { 4, 0 }, polarity);
            Assert.Equal(new[] { false, true }, disc);
            Assert.Equal(0, cnc.WRITE_RIO_filter(3));
            Assert.Contains("W_RIO_FILTER total=0 id=0 data=0300 ", host.Log);

            int line;
            Assert.Equal(0, cnc.READ_CodeSearch_LineNo(0, out line));
            Assert.Equal(42, line);
            // The logged payload is the 16-bit first argument 0 followed by the ASCII digits in a
            // 10-byte field padded with zeros.
            Assert.Equal(105, cnc.WRITE_CodeSearch_Exec(0, "1234"));
            Assert.Contains("W_CODESEARCH_RUN total=0 id=0 data=000031323334000000000000 ", host.Log);
            // The string "12A" is refused with -17 before anything is sent.
            Assert.Equal(-17, cnc.WRITE_CodeSearch_Exec(0, "12A"));

            // The expected payload is a 4-byte header holding the first argument 2, then three
            // 256-byte slots. The null line leaves slot 1 zeroed, so "M30" sits at 4 + 512 and the
            // total is 4 + 3 × 256 = 772.
            byte[] load = new byte[4 + 3 * 256];
            load[0] = 2;
            Encoding.ASCII.GetBytes("G01 X1").CopyTo(load, 4);
            Encoding.ASCII.GetBytes("M30").CopyTo(load, 4 + 512);
            Assert.Equal(0, cnc.WRITE_MDI_Load(2, new[] { "G01 X1", null, "M30" }));
            Assert.Contains("W_MDI_LOAD total=772 id=0 data=" + Hex(load) + " ", host.Log);
            // A first argument of 14 is refused with -17.
            Assert.Equal(-17, cnc.WRITE_MDI_Load(14, new[] { "M30" }));
            uint lineNo;
            string[] code;
            Assert.Equal(0, cnc.READ_MDI_code(out lineNo, out code));
            Assert.Equal(7u, lineNo);
            // An all-zero slot reads back as "", so code[1] is empty while code[13] still holds
            // "M30".
            Assert.Equal(new[] { "G91 G28 Z0", "", "M30" }, new[] { code[0], code[1], code[13] });
        }
    }

    [Fact]
    public void GraphPathAndGCodeBuffer()
    {
        byte[] graph = FromHex("00000000 0200 0100 0000803F 00000040 00004040 0100 0200 0500 0600 00002041 0000A041 0000F041 00003041 0000A841 0000F841");
        using (CncTestHost host = new CncTestHost("W_GRAPH_START 01000000\nW_GRAPH_STOP 02000000\nW_GRAPHPV_START 03000000\nW_GRAPHPV_STOP 04000000\n" +
            Packets("R_GRAPH_COORD", Zip(graph)) + "S_GBUFF_START ACK\nS_GBUFF_START 30\nS_GBUFF_SEND ACK\nS_GBUFF_SEND 30"))
        {
            CNCInfoClass cnc = host.Connect();
            // Each call returns the int in its reply: 01000000 gives 1, and so on up to 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { cnc.WRITE_GraphPath_Start(), cnc.WRITE_GraphPath_Stop(), cnc.WRITE_PreviewGraphPath_Start(), cnc.WRITE_PreviewGraphPath_Stop() });
            ushort count, lost;
            float[,] coord;
            ushort[] gtype, cutter;
            float[] center;
            Assert.Equal(0, cnc.READ_GraphPath_Coord(out count, out lost, out coord, out gtype, out cutter, out center));
            Assert.Equal(new object[] { (ushort)2, (ushort)1, 11f, 31f, 3f }, new object[] { count, lost, coord[1, 0], coord[1, 2], center[2] });
            Assert.Equal(new ushort[] { 5, 6 }, cutter);

            // Line 2 (300 characters) is cut to 255 in its 256-byte slot; line 1, a comment, keeps no record.
            string longLine = "G01 X" + new string('1', 295);
            byte[] prog = Encoding.ASCII.GetBytes("G01 X1\r\n(tool)\r\n" + longLine + "\r\nG00 Z5");
            Assert.Equal(0, cnc.WRITE_GCode_Buffer_Start(prog));
            Assert.Equal(0, cnc.WRITE_GCode_Buffer_Send(prog));
            foreach (string tag in new[] { "S_GBUFF_START", "S_GBUFF_SEND" })
            {
                // The header holds 4 lines, 3 records and 0x30C = 780 bytes of records, which is 3
                // × 260. The compressed records follow it.
                Assert.Matches(tag + " total=\\d+ id=0 data=04000000030000000C030000 ", host.Log);
                byte[] rec;
                // The regex captures the zlib stream, which starts with 789C, after the header.
                // DecompressData then gives back the 260-byte records.
                new CommonClass().DecompressData(FromHex(Regex.Match(host.Log, tag + " total=\\d+ id=0 data=(789C\\w+)").Groups[1].Value), out rec);
                Assert.Equal(new object[] { 2, longLine.Substring(0, 255), 3, "G00 Z5" }, new object[] { BitConverter.ToInt32(rec, 260), Text(rec, 264), BitConverter.ToInt32(rec, 520), Text(rec, 524) });
            }
            // A program containing M99 is refused by Send with -88.
            Assert.Equal(-88, cnc.WRITE_GCode_Buffer_Send(Encoding.ASCII.GetBytes("G01 X1\r\nM99")));
        }
    }

    [Fact]
    public void MlcAndSoftPanelFiles()
    {
        // Each DL tag replies with the ASCII of its own name, so every downloaded file shows which
        // tag filled it. DL_MLCGMC is the exception: it arrives in two packets, "GMC" and "1".
        string replies = string.Concat(new[] { "UL_MLCGMC", "UL_MLCLAD", "UL_MLCLCM", "UL_SP_CIN", "UL_SP_IMG", "UL_SP_SCI", "UL_SP_COM" }.Select(t => t + " ACK\n" + t + " 30\n"))
            + string.Concat(new[] { "DL_SP_CIN", "DL_SP_IMG", "DL_SP_SCI", "DL_SP_COM", "DL_MLCLAD", "DL_MLCLCM" }.Select(t => t + " " + Hex(Encoding.ASCII.GetBytes(t)) + "\n"))
            + "DL_MLCGMC 474D43\nDL_MLCGMC 31\nREFLASH_MLC 01000000";
        using (CncTestHost host = new CncTestHost(replies))
        {
            string pc = Directory.CreateDirectory(Path.Combine(host.Root, "..", "pc")).FullName;
            Func<string, string> file = s => Path.Combine(pc, s);
            File.WriteAllText(file("a.gmc"), "GMC");
            File.WriteAllText(file("a.lad"), new string('L', 3500));
            File.WriteAllText(file("a.lcm"), "LCM");
            CNCInfoClass cnc = host.Connect();

            Assert.Equal(0, cnc.UPLOAD_MLC(file("a.gmc"), file("a.lad"), file("a.lcm")));
            Assert.Contains("UL_MLCGMC total=3 id=0 data=474D43 ", host.Log);
            Assert.Contains("UL_MLCLAD total=3500 id=0 data=33353030 ", host.Log);
            // The 3500-byte LAD file goes out in chunks, and id=1 carries the last 500 bytes after
            // the first 3000.
            Assert.Contains("UL_MLCLAD total=3500 id=1 data=" + string.Concat(Enumerable.Repeat("4C", 500)) + " ", host.Log);
            Assert.Equal(0, cnc.DOWNLOAD_MLC(file("b.gmc"), file("b.lad"), file("b.lcm")));
            // b.gmc holds "GMC1" because the two DL_MLCGMC packets are joined.
            Assert.Equal(new[] { "GMC1", "DL_MLCLAD", "DL_MLCLCM" }, new[] { "b.gmc", "b.lad", "b.lcm" }.Select(s => File.ReadAllText(file(s))));
            // An empty GMC path is refused with -17. Empty LAD or LCM paths are accepted, as the
            // next block shows.
            Assert.Equal(-17, cnc.UPLOAD_MLC("", file("a.lad"), file("a.lcm")));

            Assert.Equal(0, cnc.UPLOAD_Softpanel(file("a.gmc"), file("a.lcm"), file("a.gmc"), file("a.lcm")));
            // The second and fourth arguments are sent as the IMG and COM files, so both carry the
            // contents of a.lcm.
            Assert.Contains("UL_SP_IMG total=3 id=0 data=4C434D ", host.Log);
            Assert.Contains("UL_SP_COM total=3 id=0 data=4C434D ", host.Log);
            // The soft-panel files are written into the given folder under fixed names: HMI.cin,
            // HMI.sci and PLCComm1.o.
            Assert.Equal(0, cnc.DOWNLOAD_Softpanel(pc));
            Assert.Equal(new[] { "DL_SP_CIN", "DL_SP_SCI", "DL_SP_COM" }, new[] { "HMI.cin", "HMI.sci", "PLCComm1.o" }.Select(s => File.ReadAllText(file(s))));
            Assert.Equal(-17, cnc.UPLOAD_Softpanel(null, file("a.lcm"), file("a.gmc"), ""));
        }
        // An error after the last LAD or LCM chunk fails the MLC upload before the reflash.
        using (CncTestHost host = new CncTestHost("UL_MLCGMC ACK\nUL_MLCGMC 30\nUL_MLCLAD ACK\nUL_MLCLAD ERR -21\nUL_MLCLCM ACK\nUL_MLCLCM ERR -22\nREFLASH_MLC 01000000"))
        {
            string mlc = Path.Combine(host.Root, "a.mlc");
            File.WriteAllText(mlc, "MLC");
            CNCInfoClass cnc = host.Connect();
            // With an empty LCM path the upload stops at the LAD error, -21. In the next call an
            // empty LAD path leads to the LCM error, -22.
            Assert.Equal(-21, cnc.UPLOAD_MLC(mlc, mlc, ""));
            Assert.Equal(-22, cnc.UPLOAD_MLC(mlc, "", mlc));
            Assert.DoesNotContain("REFLASH_MLC", host.Log);
        }
        // The controller's error after the last chunk fails the upload; a controller that goes
        // away while the MLC is reflashed ends the wait.
        CncTestHost failing = new CncTestHost("UL_SP_CIN ACK\nUL_SP_CIN ERR -21\nUL_MLCGMC ACK\nUL_MLCGMC 30\nREFLASH_MLC ACK");
        string gmc = Path.Combine(failing.Root, "a.gmc");
        File.WriteAllText(gmc, "GMC");
        CNCInfoClass failed = failing.Connect();
        // The CIN upload fails with -21, and the IMG file is never sent.
        Assert.Equal(-21, failed.UPLOAD_Softpanel(gmc, gmc, gmc, ""));
        Assert.DoesNotContain("UL_SP_IMG", failing.Log);
        Task<int> reflash = Task.Run(() => failed.UPLOAD_MLC(gmc, "", ""));
        // The test polls the log until the reflash request appears, so the host is only disposed
        // while UPLOAD_MLC is waiting.
        while (!failing.Log.Contains("REFLASH_MLC"))
            Thread.Sleep(50);
        failing.Dispose();
        Assert.True(reflash.Wait(2000));
        // The wait ends within two seconds and returns -9.
        Assert.Equal(-9, reflash.Result);
    }

    [Fact]
    public void FirmwareAndFlash()
    {
        using (CncTestHost host = new CncTestHost("S_CNCFW_UPDATE ACK\nS_CNCFW_UPDATE 30\nW_HMIFLASH ACK\nW_HMIFLASH 32\nR_HMIFLASH 414243\nR_HMIFLASH 44"))
        {
            string pc = Directory.CreateDirectory(Path.Combine(host.Root, "..", "pc")).FullName;
            File.WriteAllBytes(Path.Combine(pc, "FW12.bin"), Enumerable.Range(0, 3500).Select(i => (byte)(i % 3)).ToArray());
            CNCInfoClass cnc = host.Connect();
            ushort percent = 0;
            Assert.Equal(0, cnc.Update_CNC_Firmware(Path.Combine(pc, "FW12.bin"), ref percent));
            Assert.Equal(100, percent);
            Assert.Contains("S_CNCFW_UPDATE total=3500 id=0 data=46573132 ", host.Log);
            // Byte 3000 of the file is 3000 % 3 = 0, so the chunk starting there opens with 00 01
            // 02.
            Assert.Contains("S_CNCFW_UPDATE total=3500 id=1 data=000102", host.Log);
            // A missing file gives -1. This overload takes no progress argument.
            Assert.Equal(-1, cnc.Update_CNC_Firmware(Path.Combine(pc, "NONE.bin")));

            int flash = 0;
            // With 3100 bytes the call returns 2 and the progress reaches 100. Chunk id=1 holds
            // the last 100 bytes.
            Assert.Equal(2, cnc.UL_FLASH(3, Enumerable.Repeat((byte)0x5A, 3100).ToArray(), ref flash));
            Assert.Equal(100, flash);
            Assert.Contains("W_HMIFLASH total=3100 id=1 data=" + string.Concat(Enumerable.Repeat("5A", 100)) + " ", host.Log);
            Assert.Equal(0, cnc.DL_FLASH(3, Path.Combine(pc, "flash.bin"), ref flash));
            // The two R_HMIFLASH packets, "ABC" and "D", are joined in the file. The request
            // carries the first argument 3 as 0300.
            Assert.Equal("ABCD", File.ReadAllText(Path.Combine(pc, "flash.bin")));
            Assert.Contains("R_HMIFLASH total=0 id=0 data=0300 ", host.Log);
        }
        // The controller's error after the last chunk fails the update.
        using (CncTestHost host = new CncTestHost("S_CNCFW_UPDATE ACK\nS_CNCFW_UPDATE ERR -20"))
        {
            string fw = Path.Combine(host.Root, "FW12.bin");
            File.WriteAllBytes(fw, new byte[3500]);
            ushort percent = 0;
            // An ERR reply after the last chunk is returned as the result, both with and without
            // the progress argument.
            Assert.Equal(-20, host.Connect().Update_CNC_Firmware(fw, ref percent));
            Assert.Equal(-20, host.Connect().Update_CNC_Firmware(fw));
        }
    }

    [Fact]
    public void ExpirationCodesAndFilesAreRefused()
    {
        using (CncTestHost host = new CncTestHost("R_EXP_LCODE_SIZE 0000000003000000\nW_EXP_LCODE 00000000\nR_EXP_RCODE 00000000\nDL_TPFILE_SET 414243"))
        {
            string lockFile = Path.Combine(host.Root, "..", "lock.bin");
            File.WriteAllText(lockFile + ".in", "KEY");
            CNCInfoClass cnc = host.Connect();
            int len;
            string code;
            // Every expiration call returns -102. No W_EXP_LCODE request is logged and no lock
            // file is written, even though the script has replies for these tags.
            Assert.Equal(-102, cnc.WRITE_Expiration_LockCode("ABC"));
            Assert.Equal(-102, cnc.WRITE_Expiration_StartCode("ABC"));
            Assert.Equal(-102, cnc.READ_Expiration_ReleaseCode(out len, out code));
            Assert.Equal(-102, cnc.Expiration_Download_LockFile_Without_File(lockFile));
            Assert.False(File.Exists(lockFile));
            Assert.Equal(-102, cnc.Expiration_Upload_ExtendFile_With_File(lockFile + ".in"));
            Assert.DoesNotContain("W_EXP_LCODE", host.Log);
        }
    }

    [Fact]
    public void ServoGainTuning()
    {
        int[] para = Enumerable.Range(1, 23).ToArray();
        // The 23 ints are serialized as 92 little-endian bytes. The read reply and the expected
        // write payload share these bytes.
        string paraHex = Hex(para.SelectMany(BitConverter.GetBytes).ToArray());
        using (CncTestHost host = new CncTestHost("R_GAIN_PAR 00000000" + paraHex + "\nR_GAIN_CURT_ESTJ 00000000 0A000000 14000000\n" +
            "W_GAIN_POSITION 00000000 0000000000002940\nW_GAIN_INIT 05000000\nW_GAIN_STOP ERR 105"))
        {
            CNCInfoClass cnc = host.Connect();
            int[] read;
            Assert.Equal(0, cnc.READ_Gain_Para(1, out read));
            Assert.Equal(para, read);
            Assert.Equal(0, cnc.WRITE_Gain_Para(2, para));
            // The write payload is the 16-bit axis 2 followed by the 23 ints, in the same layout
            // the read returns.
            Assert.Contains("W_GAIN_PAR total=0 id=0 data=0200" + paraHex + " ", host.Log);
            uint curt = 1, estj = 2;
            // The ref values 1 and 2 are replaced by the 10 and 20 from the reply.
            Assert.Equal(0, cnc.READ_Gain_Curt_EstJ(ref curt, ref estj));
            Assert.Equal(new uint[] { 10, 20 }, new[] { curt, estj });
            double pos = 0;
            Assert.Equal(0, cnc.WRITE_Gain_Position(1, ref pos));
            // The eight bytes after the reply's leading int become pos.
            Assert.Equal(12.5, pos);
            // The reply's int 5 is the result, and the request carries the arguments 1 and 3 as
            // two ushorts.
            Assert.Equal(5, cnc.WRITE_Gain_Initial(1, 3));
            Assert.Contains("W_GAIN_INIT total=0 id=0 data=01000300 ", host.Log);
            Assert.Equal(105, cnc.WRITE_Gain_Stop());
            int[] shortPara = new int[3];
            // A 3-element array is refused with -17.
            Assert.Equal(-17, cnc.READ_ComputeGain_Para(ref shortPara));
        }
    }

    [Fact]
    public void LocalAddressesAndBroadcastSearch()
    {
        CNCNetClass net = new CNCNetClass();
        // The loopback address is expected among the addresses this machine reports.
        Assert.Contains("127.0.0.1", net.GetCurrentIPAddress());
        string mac, mask, gateway;
        bool dhcp;
        Assert.Equal(0, net.GetNetConfig("127.0.0.1", out mac, out mask, out gateway, out dhcp));
        Assert.Equal("255.0.0.0", mask);
        Assert.False(dhcp);
        Assert.Equal(-1, net.GetNetConfig("127.255.255.254", out mac, out mask, out gateway, out dhcp));
        using (CncTestHost host = new CncTestHost())
        {
            // The broadcast on loopback must list the host's address. The host logs the probe as
            // NOOP with an empty payload.
            Assert.Contains(host.Address, net.BroadcastGetCNC("127.0.0.1", "255.0.0.0"));
            Assert.Contains("NOOP total=0 id=0 data= ", host.Log);
        }
    }

    private static string Packets(string tag, byte[] data)
    {
        // With an odd length, the extra byte goes to the second packet.
        int half = data.Length / 2;
        return tag + " " + Hex(data.Take(half).ToArray()) + "\n" + tag + " " + Hex(data.Skip(half).ToArray()) + "\n";
    }

    private static byte[] Zip(byte[] plain)
    {
        byte[] z;
        // CompressData produces a stream starting with 789C, which the GCode buffer test matches
        // in the log.
        new CommonClass().CompressData(plain, out z);
        return z;
    }

    private static string Text(byte[] b, int index)
    {
        // Reads one 256-byte slot and cuts it at the first NUL. The slot must lie wholly inside b.
        return Encoding.ASCII.GetString(b, index, 256).Split('\0')[0];
    }

    private static string Hex(byte[] b)
    {
        return BitConverter.ToString(b).Replace("-", "");
    }

    private static byte[] FromHex(string s)
    {
        // Spaces only group the hex for reading and are removed before parsing. Any odd trailing
        // character is dropped by the division.
        s = s.Replace(" ", "");
        return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
    }
}
