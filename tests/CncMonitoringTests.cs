// Permission, monitoring and cutter/magazine calls of CNCInfoClass against the controller stand-in's replies and log.
using System;
using System.Linq;
using System.Text;
using CNCNetLib;
using Xunit;

public class CncMonitoringTests
{
    /// <summary>
    /// One signature shared by the eight per-axis reads, so the loop below can call each of them
    /// through a single array and check it the same way.
    /// </summary>
    private delegate int AxisRead(ushort channel, out ushort count, out ushort[] axis, out bool[] ok, out int[] value);

    /// <summary>Little-endian hex of each value: strings as ASCII, byte arrays as they are.</summary>
    private static string Hex(params object[] values)
    {
        // Byte arrays are used as they are and strings as ASCII bytes. Any other value goes to the
        // BitConverter.GetBytes overload matching its runtime type, so an untyped literal such as
        // 9 is a 4-byte int, (ushort)4 gives "0400", and 1.5 gives "000000000000F83F". That is why
        // 2-byte fields are cast.
        return string.Concat(values.Select(v => BitConverter.ToString(v as byte[] ?? (v is string ? Encoding.ASCII.GetBytes((string)v)
            : (byte[])typeof(BitConverter).GetMethod("GetBytes", new[] { v.GetType() }).Invoke(null, new[] { v }))))).Replace("-", "");
    }

    /// <summary>The data hex of the n-th logged request with this tag.</summary>
    private static string Sent(string log, string tag, int n)
    {
        // Log lines read "TAG total=N id=N data=HEX ". Matching on the tag plus a space keeps one
        // tag from matching a longer tag that starts with it. The fourth field minus "data=" is
        // the payload. ElementAt throws when fewer than n+1 such requests were logged.
        return log.Split('\n').Where(l => l.StartsWith(tag + " ")).ElementAt(n).Split(' ')[3].Substring(5);
    }

    [Fact]
    public void PermissionsAndAccounts()
    {
        string op1, op2;
        // Each script line pairs a tag with its reply payload hex or with "ERR code". "1000" is 16
        // as a little-endian ushort, and "01000000" is the int 1 that Check_default_password
        // returns.
        using (CncTestHost host = new CncTestHost("R_CONNECT_PERM 1000\nCHKDEFAULTPWD 01000000\nUNLOCK_CONNECT_PERM ERR -32"))
        {
            CNCInfoClass cnc = host.Connect();
            ushort level;
            Assert.Equal(0, cnc.READ_current_permission(out level));
            Assert.Equal(16, level);
            Assert.Equal(0, cnc.LockPermission(16));
            // -17 is what these calls return for arguments they refuse, as for level 3 here and
            // for the out-of-range channels, starts and counts later in these tests.
            Assert.Equal(-17, cnc.LockPermission(3));
            Assert.Equal(-32, cnc.UnLockPermission(2, "1234"));
            Assert.Equal(-19, cnc.UnLockPermission(2, "123"));
            Assert.Equal(0, cnc.Change_Password(1, "1234", "5678"));
            Assert.Equal(1, cnc.Check_default_password(16));
            Assert.Equal(-17, cnc.Check_default_password(3));
            Assert.Equal(0, cnc.Permission_Account_Add(16, "op1", "pw1"));
            Assert.Equal(0, cnc.Permission_Account_Add(2, "op2", "pw2"));
            Assert.Equal(0, cnc.UnLockPermission(16, "op1", "pw1"));
            string log = host.Log;
            // The level goes out as a 2-byte ushort and passwords as raw ASCII ("1234" is
            // 31323334). The total field is not always the data length: CHKDEFAULTPWD logs total=0
            // with 2 data bytes.
            Assert.Contains("LOCK_CONNECT_PERM total=2 id=0 data=1000 ", log);
            Assert.Contains("UNLOCK_CONNECT_PERM total=6 id=0 data=020031323334 ", log);
            Assert.Contains("W_PERM_PWD total=10 id=0 data=01003132333435363738 ", log);
            Assert.Contains("CHKDEFAULTPWD total=0 id=0 data=1000 ", log);
            op1 = Sent(log, "W_USR_ADD", 0);
            op2 = Sent(log, "W_USR_ADD", 1);
            // Each account record is the level ushort, then a 16-byte name and a 16-byte password,
            // each preceded by a byte 0x10. The name and password bytes themselves are only
            // checked for length.
            Assert.Matches("^100010[0-9A-F]{32}10[0-9A-F]{32}$", op1);
            // Unlocking by account sends exactly the bytes the add sent for that account.
            Assert.Equal(op1, Sent(log, "UNLOCK_CONNECT_USRPERM", 0));
        }
        // The list answers with the accounts as the adds put them on the wire: level, count 1, name, password.
        using (CncTestHost host = new CncTestHost("R_USR_LIST 00000000" + op1.Insert(4, "0100") + op2.Insert(4, "0100")))
        {
            CNCInfoClass cnc = host.Connect();
            ushort count;
            ushort[] levels;
            string[] names, pwds;
            Assert.Equal(0, cnc.Permission_Account_List(out count, out levels, out names, out pwds));
            Assert.Equal(2, count);
            Assert.Equal(new ushort[] { 16, 2 }, levels);
            Assert.Equal(new[] { "op1", "op2" }, names);
            Assert.Equal(new[] { "pw1", "pw2" }, pwds);
            cnc.Disconnect();
            // Once disconnected, the call fails with -1 instead of reading.
            Assert.Equal(-1, cnc.Permission_Account_List(out count, out levels, out names, out pwds));
        }
        // A list of 30 accounts that reaches the PC in pieces is read whole.
        using (CncTestHost host = new CncTestHost("R_USR_LIST 00000000" + string.Concat(Enumerable.Repeat(op1.Insert(4, "0100"), 30))))
        {
            ushort count;
            string[] names;
            // Each record is 38 bytes, so 30 records plus the leading 4-byte field make a
            // 1144-byte reply. The host delivers it in several reads, which must be joined.
            Assert.Equal(0, host.ConnectInPieces().Permission_Account_List(out count, out _, out names, out _));
            Assert.Equal(Enumerable.Repeat("op1", 30), names);
        }
    }

    [Fact]
    public void MonitoringPositionStatusAlarmsAndAxisReads()
    {
        // Program block: two ushort lengths 4 and 8, then the 4-byte main and current names, the
        // 8-byte path, ints 9 and 0, and ushorts 1 and 2. Trailing NULs are dropped from the
        // strings, and the sequence 9 is reported as 10.
        string prog = Hex((ushort)4, (ushort)8, "O1\0\0", "O2\0\0", "D:\\NC\\\0\0", 9, 0, (ushort)1, (ushort)2);
        // One alarm record is 2+2+2+2+12+20+64 = 104 bytes, or 208 hex chars. Its fourth ushort
        // (5) is what lands in data[n, 0].
        Func<ushort, string, string> alarm = (code, msg) => Hex((ushort)1, code, (ushort)1, (ushort)5, new byte[12], "2024/01/02 03:04:05\0", msg.PadRight(64, '\0'));
        // Splitting at 150 hex chars (75 bytes) ends the first range reply inside the first
        // record, so the read must join both replies before it can parse them.
        string history = alarm(201, "LUBE") + alarm(202, "DOOR");
        // Each reply carries two axis records: an axis ushort, an int value and a flag byte. The
        // values i+1 and -i differ per reply, so the loop can tell which reply each read received.
        string[] tags = { "R_SERVO_CURRENT", "R_SPINDLE_CURRENT", "R_SERVO_LOAD", "R_SPINDLE_LOAD", "R_SERVO_SPEED", "R_SPINDLE_SPEED", "R_SERVO_TEMP", "R_SPINDLE_TEMP" };
        string replies = "R_API_VERSION 000000002F00\n"
            + "R_POSITION " + Hex("X\0\0\0", 1.5, 2.5, 3.5, 4.5, 5.5, "Y\0\0\0", -1.0, -2.0, -3.0, -4.0, -5.0) + "\n"
            + "R_CNCSTATUS " + prog + "010001\n"
            + "R_PCNCINFO_T1 " + Hex(0) + prog + Hex((ushort)1, 100, 7, (ushort)50, (ushort)12, new byte[74], 12.5, 0, (ushort)2, (ushort)1, "X\0\0\0", 1.5, 3.5, (ushort)2, "Y\0\0\0", -1.0, -3.0) + "\n"
            + "R_ALARMCURRENT " + Hex(2) + alarm(101, "SPINDLE") + alarm(102, "OVERHEAT") + "\n"
            + "R_ALARMHIS_COUNT " + Hex(0, 3) + "\nR_ALARMHISTORY_RANGE " + history.Substring(0, 150) + "\nR_ALARMHISTORY_RANGE " + history.Substring(150) + "\nR_ALARMHISTORY_ALL\n"
            + string.Concat(tags.Select((t, i) => t + " " + Hex(0, (ushort)2, (ushort)1, i + 1, new byte[] { 1 }, (ushort)2, -i, new byte[] { 0 }) + "\n"));
        using (CncTestHost host = new CncTestHost(replies, "--alarm", "1"))
        {
            CNCInfoClass cnc = host.Connect();
            string[] names;
            double[] mach, offset;
            // Each axis in the position reply is a 4-byte name and five doubles. The first double
            // is returned as the machine position and the fifth as the offset.
            Assert.Equal(0, cnc.READ_POSITION(0, 1, out names, out mach, out _, out _, out _, out offset));
            Assert.Equal(new[] { "X", "Y" }, names);
            Assert.Equal(new[] { 1.5, -1.0 }, mach);
            Assert.Equal(new[] { 5.5, -5.0 }, offset);
            Assert.Equal(-17, cnc.READ_POSITION(0, 2, out names, out mach, out _, out _, out _, out offset));

            string main, cur, path;
            int seq, mode, status;
            bool isAlarm, working;
            byte restart;
            Assert.Equal(0, cnc.READ_status(0, out main, out cur, out path, out seq, out _, out mode, out status, out isAlarm, out working, out restart));
            // The trailing "010001" of the status reply gives alarm true, working false and
            // restart 1.
            Assert.Equal(new object[] { "O1", "O2", "D:\\NC\\", 10, 1, 2, true, false, (byte)1 }, new object[] { main, cur, path, seq, mode, status, isAlarm, working, restart });
            // The channel asked for goes out with the request.
            cnc.READ_status(1, out main, out cur, out path, out seq, out _, out mode, out status, out isAlarm, out working, out restart);
            cnc.READ_gcode(1, out _);
            cnc.READ_othercode(1, out _, out _, out _, out _, out _, out _);

            ushort home, finish, axes;
            uint total;
            double jog;
            double[,] coord;
            byte alarmFlag;
            Assert.Equal(0, cnc.READ_PCNCINFO_T1(0, 0, 5, out main, out _, out path, out seq, out _, out _, out _, out home, out total, out _, out _, out finish,
                out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out jog, out _,
                out _, out axes, out _, out names, out coord, out _, out alarmFlag, out _));
            Assert.Equal(new object[] { "O1", 10, (ushort)1, 100u, (ushort)12, 12.5, (ushort)2, (byte)1 }, new object[] { main, seq, home, total, finish, jog, axes, alarmFlag });
            Assert.Equal(new[] { "X", "Y" }, names);
            // coord is indexed as [coordinate kind, axis]: row 0 holds each axis's first value and
            // row 1 its second.
            Assert.Equal(new[,] { { 1.5, -1.0 }, { 3.5, -3.0 } }, coord);

            ushort count;
            ushort[] codes, lens;
            ushort[,] data;
            string[] msgs, dates;
            Assert.Equal(0, cnc.READ_alm_current(out count, out codes, out lens, out data, out msgs, out dates));
            Assert.Equal(new ushort[] { 101, 102 }, codes);
            Assert.Equal(new[] { "SPINDLE", "OVERHEAT" }, msgs);
            Assert.Equal("2024/01/02 03:04:05", dates[1]);
            Assert.Equal(5, data[1, 0]);
            Assert.Equal(0, cnc.READ_alm_history(1, 2, out count, out codes, out lens, out data, out msgs, out dates));
            Assert.Equal(new ushort[] { 201, 202 }, codes);
            Assert.Equal(new[] { "LUBE", "DOOR" }, msgs);
            Assert.Equal(-17, cnc.READ_alm_history(2, 2, out count, out codes, out lens, out data, out msgs, out dates));
            // An empty history is no error.
            Assert.Equal(0, cnc.READ_alm_history_all(out count, out codes, out lens, out data, out msgs, out dates));
            Assert.Equal(0, count);
            Assert.Equal(0, cnc.READ_alm_history_all(out count, out codes, out _, out lens, out data, out byte[,] _, out dates));
            Assert.Equal(0, count);

            AxisRead[] reads = { cnc.READ_servo_load_peak, cnc.READ_spindle_load_peak, cnc.READ_servo_load, cnc.READ_spindle_load,
                cnc.READ_servo_speed, cnc.READ_spindle_speed, cnc.READ_servo_temperature, cnc.READ_spindle_temperature };
            for (int i = 0; i < reads.Length; i++)
            {
                bool[] ok;
                int[] values;
                // Channel 3 goes out in each request; the check on R_SPINDLE_TEMP below shows it
                // as 0300.
                Assert.Equal(0, reads[i](3, out axes, out codes, out ok, out values));
                Assert.Equal(new[] { i + 1, -i }, values);
                Assert.Equal(new ushort[] { 1, 2 }, codes);
                Assert.Equal(new[] { true, false }, ok);
            }
            string log = host.Log;
            // Channel 0 and the second argument 1 are sent as two ushorts.
            Assert.Contains("R_POSITION total=0 id=0 data=00000100 ", log);
            Assert.Contains("R_PCNCINFO_T1 total=0 id=0 data=000000000500 ", log);
            Assert.Contains("R_ALARMHISTORY_RANGE total=0 id=0 data=01000200 ", log);
            Assert.Contains("R_SPINDLE_TEMP total=0 id=0 data=0300 ", log);
            Assert.Contains("R_CNCSTATUS total=0 id=0 data=0100 ", log);
            Assert.Contains("R_GCODEGROUP total=0 id=0 data=0100 ", log);
            Assert.Contains("R_OTHERCODE total=0 id=0 data=0100 ", log);
        }
    }

    [Fact]
    public void CuttersAndMagazines()
    {
        // A leading ushort 3 gives the registers per cutter, followed by six doubles (50 bytes).
        // The first reply carries only 20 of those bytes.
        string cutters = Hex((ushort)3, 1.0, 2.0, 3.0, 4.0, 5.0, 6.0);
        string replies = "R_CUTTERCOUNT 0500\nR_CUTTER_TITLE " + Hex((ushort)2, (ushort)4, "LEN\0", "RAD\0")
            + "\nR_CNCCUTTER " + cutters.Substring(0, 40) + "\nR_CNCCUTTER " + cutters.Substring(40)
            + "\nW_CNCCUTTER ACK\nW_CNCCUTTER 30\nR_CUTTERMAGA " + Hex(0, (ushort)3, (ushort)2, (ushort)4, (ushort)0, (short)-1, (short)1, (short)-1, (short)7)
            + "\nW_UNLOCKCUTTERMAGA ERR -10";
        using (CncTestHost host = new CncTestHost(replies))
        {
            CNCInfoClass cnc = host.Connect();
            string[] titles;
            Assert.Equal(0, cnc.READ_cutter_title(out titles));
            Assert.Equal(new[] { "LEN", "RAD" }, titles);
            double[,] read;
            // The count reply reports 5 cutters. Start 1 with count 2 is accepted and returns two
            // rows of three, while start 4 with count 2 is refused.
            Assert.Equal(0, cnc.READ_cutter(0, 1, 2, out read));
            Assert.Equal(new[,] { { 1.0, 2.0, 3.0 }, { 4.0, 5.0, 6.0 } }, read);
            Assert.Equal(-17, cnc.READ_cutter(0, 4, 2, out read));

            // 2 cutters × 130 registers × 8 bytes = 2080, the total the write packets announce.
            double[,] write = new double[2, 130];
            for (int j = 0; j < 130; j++)
            {
                write[0, j] = j;
                write[1, j] = -j / 100.0;
            }
            write[1, 4] = 0;
            Assert.Equal(0, cnc.WRITE_cutter(0, 0, 2, write));
            write[0, 1] = 200;
            Assert.Equal(-17, cnc.WRITE_cutter(0, 0, 2, write));

            ushort num, cmd, standby, standbyMaga;
            short spindle;
            short[] slots;
            Assert.Equal(0, cnc.READ_magazine_info(0, out num, out cmd, out standby, out standbyMaga, out spindle, out slots));
            Assert.Equal(new object[] { (ushort)3, (ushort)2, (ushort)4, (short)-1 }, new object[] { num, cmd, standby, spindle });
            // The slot list has as many entries as the magazine's count field (3), read as signed
            // shorts.
            Assert.Equal(new short[] { 1, -1, 7 }, slots);
            Assert.Equal(-17, cnc.READ_magazine_info(2, out num, out cmd, out standby, out standbyMaga, out spindle, out slots));
            Assert.Equal(0, cnc.WRITE_magazine_info(1, 2, -1));
            Assert.Equal(0, cnc.WRITE_lock_magazine(0, 5));
            Assert.Equal(-10, cnc.WRITE_unlock_magazine(0, 5));
            Assert.Equal(0, cnc.RESET_magazine_info(1));

            string log = host.Log;
            Assert.Contains("R_CNCCUTTER total=0 id=0 data=000001000200 ", log);
            // The header request carries channel 0, start 0, cutter count 2 and 0x82 = 130
            // registers.
            Assert.Contains("W_CNCCUTTER total=0 id=0 data=0000000002008200 ", log);
            Assert.Contains("W_CNCCUTTER total=2080 id=0 data=" + Hex(0.0, 1.0, 2.0), log);
            // The 2080 bytes go out as a 2048-byte packet with id 0 and a 32-byte packet with id
            // 1. The second holds the last four doubles of row 1, j = 126..129.
            Assert.Contains("W_CNCCUTTER total=2080 id=1 data=" + Hex(-1.26, -1.27, -1.28, -1.29) + " ", log);
            // The spindle argument -1 goes out as its two's-complement ushort FFFF.
            Assert.Contains("W_CUTTERMAGA total=0 id=0 data=01000200FFFF ", log);
            Assert.Contains("W_LOCKCUTTERMAGA total=0 id=0 data=00000500 ", log);
            Assert.Contains("C_CUTTERMAGA total=0 id=0 data=0100 ", log);
        }
        // A full table of 128 tools with 20 registers each is read whole.
        byte[] table = BitConverter.GetBytes((ushort)20).Concat(Enumerable.Range(0, 128 * 20).SelectMany(i => BitConverter.GetBytes((double)i))).ToArray();
        // The count reply "8000" is 128 tools. The table is 2 + 128×20×8 = 20482 bytes, sent in
        // 2000-byte replies, so the eleventh reply carries the last 482 bytes.
        using (CncTestHost host = new CncTestHost("R_CUTTERCOUNT 8000\n" + string.Concat(Enumerable.Range(0, 11).Select(i => "R_CNCCUTTER " + Hex(table.Skip(i * 2000).Take(2000).ToArray()) + "\n"))))
        {
            double[,] read;
            Assert.Equal(0, host.Connect().READ_cutter(0, 0, 128, out read));
            // The last register of the last tool holds the table's final value, 2559.
            Assert.Equal(128 * 20 - 1, read[127, 19]);
        }
        // Work offsets (2 KB packets) and the controller's tool table (2400 bytes) that reach the
        // PC in pieces are read whole.
        byte[] offsets = Enumerable.Range(0, 300).SelectMany(i => BitConverter.GetBytes(i * 0.5)).ToArray();
        byte[] tools = Enumerable.Range(0, 1200).SelectMany(i => BitConverter.GetBytes((short)i)).ToArray();
        // Both replies split at 2048 bytes. Each table is 2400 bytes: 300 doubles for the offsets
        // and 1200 shorts for the tools, so each second reply carries 352 bytes.
        using (CncTestHost host = new CncTestHost("R_GPOSITION " + Hex(offsets.Take(2048).ToArray()) + "\nR_GPOSITION " + Hex(offsets.Skip(2048).ToArray())
            + "\nR_NCCUTTER " + Hex(tools.Take(2048).ToArray()) + "\nR_NCCUTTER " + Hex(tools.Skip(2048).ToArray())))
        {
            CNCInfoClass cnc = host.ConnectInPieces();
            double[] coords;
            Assert.Equal(0, cnc.READ_Offset_Coord(0, 0, out coords));
            Assert.Equal(Enumerable.Range(0, 300).Select(i => i * 0.5), coords);
            int[] life;
            short[,] maga;
            Assert.Equal(0, cnc.READ_NCCUTTER(0, out _, out _, out _, out _, out life, out maga));
            // The life values are ints starting at byte 1600, so life[99] is the 4 bytes at 1600 +
            // 99×4 = 1996.
            Assert.Equal(BitConverter.ToInt32(tools, 1996), life[99]);
            // maga[1,99] is the table's last short, 1199 at byte 2398, which sits in the second
            // reply.
            Assert.Equal(1199, maga[1, 99]);
        }
    }
}
