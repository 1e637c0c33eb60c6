// System parameter, variable, PLC address and monitor calls of CNCInfoClass against the controller stand-in's replies and log.
using System;
using System.IO;
using System.Linq;
using System.Text;
using CNCNetLib;
using Xunit;

public class CncParamVarTests
{
    /// <summary>Little-endian hex of each value: strings as ASCII, byte arrays as they are.</summary>
    private static string Hex(params object[] values)
    {
        // Each value is turned into bytes according to its runtime type: a byte[] is used
        // unchanged, a string becomes ASCII, and anything else goes to the BitConverter.GetBytes
        // overload found by reflection for that exact type. So an int literal such as 0 gives four
        // bytes, 8L gives eight and 1.5f gives four. A type with no GetBytes overload, such as
        // byte, finds no method and throws, which is why single bytes are passed as new byte[] {
        // ... }.
        return string.Concat(values.Select(v => BitConverter.ToString(v as byte[] ?? (v is string ? Encoding.ASCII.GetBytes((string)v)
            : (byte[])typeof(BitConverter).GetMethod("GetBytes", new[] { v.GetType() }).Invoke(null, new[] { v }))))).Replace("-", "");
    }

    [Fact]
    public void SystemParametersSingleAndFull()
    {
        // Each line of the script is a tag followed by a hex payload, ACK or ERR with a code. A
        // tag listed twice, as DL_CNCPARAM is here, supplies a reply that arrives in two packets.
        // An ERR code comes back as the call's result: R_SERPARA_S ERR -5 makes READ_SERPARA_S
        // return -5.
        string replies = "R_API_VERSION " + Hex(0, (ushort)48)
            + "\nR_CNCPARAM_SINGLE " + Hex(0, (ushort)0x1234, (ushort)5, (short)2, (short)1, (short)3, new byte[] { 4, 4 }, 0x11223344)
            + "\nR_CNCPARA_S " + Hex(0, 1.5) + "\nR_SERPARA_S ERR -5\nUL_CNCPARAM ACK\nUL_CNCPARAM 30"
            + "\nDL_CNCPARAM " + Hex("[PARAM]\r\n") + "\nDL_CNCPARAM " + Hex("P1=7\r\n");
        using (CncTestHost host = new CncTestHost(replies))
        {
            CNCInfoClass cnc = host.Connect();
            ushort group, size;
            short sub, ch, axis, type;
            byte[] data;
            // After the leading int 0 and the echoed 0x1234, the reply gives group 5, sub 2,
            // channel 1 and axis 3 as 16-bit fields. The pair of bytes { 4, 4 } then fills type
            // and size. The next size bytes, here the four bytes of 0x11223344, become data.
            Assert.Equal(0, cnc.READ_CNCParameter_Single(1, 0x1234, 2, 3, out group, out sub, out ch, out axis, out type, out size, out data));
            // Comparing boxed objects also checks each output's type, so a short coming back where
            // a ushort is expected fails even though the numbers match.
            Assert.Equal(new object[] { (ushort)5, (short)2, (short)1, (short)3, (short)4, (ushort)4 }, new object[] { group, sub, ch, axis, type, size });
            Assert.Equal(BitConverter.GetBytes(0x11223344), data);
            // The log line for W_SERPARA_S shows the wire order (3, 4, 1, 2, value): the third and
            // fourth arguments go out before the first and second.
            Assert.Equal(0, cnc.WRITE_single_servo_parameter(1, 2, 3, 4, 0x12345678));
            // -17 is the result these tests expect whenever the library rejects its arguments.
            Assert.Equal(-17, cnc.WRITE_CNCParameter_Single(1, 0x1234, 2, 3, new byte[4]));
            // The eight bytes after the leading int 0 are handed back raw, so data equals
            // BitConverter.GetBytes(1.5).
            Assert.Equal(0, cnc.READ_CNCPARA_S(5, 6, 1, 2, out data));
            Assert.Equal(BitConverter.GetBytes(1.5), data);
            Assert.Equal(-5, cnc.READ_SERPARA_S(5, 6, 1, 2, out data));
            // On an ERR reply the out buffer is left null rather than empty.
            Assert.Null(data);

            // The full set goes up from a PC file in chunks of 3000 bytes and comes back into it chunk by chunk.
            string pc = Path.Combine(Path.GetDirectoryName(host.Root), "PAR.ncp");
            // The file is 3003 bytes long: 3000 'P' bytes fill the first chunk, leaving the three
            // bytes of "END" for a second chunk.
            File.WriteAllText(pc, new string('P', 3000) + "END");
            Assert.Equal(0, cnc.UPLOAD_cnc_full_param(pc, 0xFFFE, true));
            // The two DL_CNCPARAM packets are written to the same path in order and replace what
            // was uploaded, so the file ends up holding exactly the concatenated download.
            Assert.Equal(0, cnc.DOWNLOAD_cnc_full_param(pc));
            Assert.Equal("[PARAM]\r\nP1=7\r\n", File.ReadAllText(pc));

            string log = host.Log;
            // Every logged request has the form "TAG total=N id=K data=HEX ". The trailing space
            // stops a prefix of the expected bytes from matching a longer payload.
            Assert.Contains("R_CNCPARAM_SINGLE total=0 id=0 data=" + Hex((ushort)1, 0x1234, (short)2, (short)3) + " ", log);
            Assert.Contains("W_SERPARA_S total=0 id=0 data=" + Hex((short)3, (short)4, (short)1, (short)2, 0x12345678) + " ", log);
            // total=8 matches the four 16-bit fields sent, while single requests such as
            // R_CNCPARAM_SINGLE log total=0 even though they carry a payload.
            Assert.Contains("R_SERPARA_S total=8 id=0 data=" + Hex((ushort)5, (ushort)6, (ushort)1, (ushort)2) + " ", log);
            // In the upload header, FEFF is 0xFFFE in little-endian order and the final 01 is the
            // true flag. total=3003 is the file's length.
            Assert.Contains("UL_CNCPARAM total=3003 id=0 data=FEFF000001 ", log);
            // id=1 carries only the bytes left after the first 3000, which here is "END".
            Assert.Contains("UL_CNCPARAM total=3003 id=1 data=" + Hex("END") + " ", log);
            Assert.Contains("DL_CNCPARAM total=0 id=0 data=FFFF0000 ", log);
        }
    }

    [Fact]
    public void MacroUserEquipAndSystemVariables()
    {
        // The two R_MACROVAR replies hold two doubles and one double. READ_MacroVariable joins
        // them into the three values it was asked for.
        string replies = "R_MACROVAR " + Hex(1.5, -2.25) + "\nR_MACROVAR " + Hex(3.0) + "\nW_MACROVAR ACK\nW_MACROVAR 30"
            + "\nR_MACROVAR_ID " + Hex(0, 7.5)
            + "\nR_USERVAR " + Hex(0, (ushort)2, (ushort)10, (ushort)1, (ushort)11, (ushort)2)
            + "\nR_EQUIPVAR " + Hex(0, (ushort)2, (ushort)20, (ushort)3, (ushort)21, (ushort)4) + "\nC_EQUIPVAR ERR -11"
            + "\nR_SYSVAR " + Hex(0, (ushort)2, (ushort)1, (ushort)1, (ushort)100, new byte[] { 2 }, 1.25, (ushort)2, (ushort)101, new byte[] { 1 }, 8L,
                (ushort)2, (ushort)1, (ushort)200, new byte[] { 3 }, (ushort)0, 4.5, (ushort)1, -4.5);
        using (CncTestHost host = new CncTestHost(replies))
        {
            CNCInfoClass cnc = host.Connect();
            double[] values;
            // The second and third arguments are merged into one number on the wire: (1, 10) is
            // logged as 61, and (3, 0) further down is logged as 10001.
            Assert.Equal(0, cnc.READ_MacroVariable(1, 1, 10, 3, out values));
            Assert.Equal(new[] { 1.5, -2.25, 3.0 }, values);
            // 500 doubles are 4000 bytes: two chunks after the header.
            values = Enumerable.Range(0, 500).Select(i => i * 0.5).ToArray();
            Assert.Equal(0, cnc.WRITE_MacroVariable(1, 3, 0, 500, values));
            // The arguments (0, 49) with count 2 are refused with -17 before any data is sent.
            Assert.Equal(-17, cnc.WRITE_MacroVariable(1, 0, 49, 2, new double[2]));
            double value;
            // The double after the leading int 0 of the R_MACROVAR_ID reply becomes value.
            Assert.Equal(0, cnc.READ_MacroVariablebyID(1, 10005, out value));
            Assert.Equal(7.5, value);
            Assert.Equal(0, cnc.WRITE_MacroVariablebyID(1, 10005, -0.5));

            ushort num;
            ushort[] regs, vals;
            // After the leading int 0 and the count 2, the reply holds (register, value) pairs:
            // (10, 1) and (11, 2). These are split into the regs and vals arrays.
            Assert.Equal(0, cnc.READ_user_variable(out num, out regs, out vals));
            Assert.Equal(new ushort[] { 10, 11 }, regs);
            Assert.Equal(new ushort[] { 1, 2 }, vals);
            Assert.Equal(0, cnc.WRITE_user_variable_register(3, 12));
            // The register write and the value write share the W_USERVAR tag. A leading 0 or 1 in
            // the payload tells them apart, as the two log lines show.
            Assert.Equal(0, cnc.WRITE_user_variable_value(3, 99));
            Assert.Equal(0, cnc.DELETE_user_variable(3));
            Assert.Equal(0, cnc.READ_equip_variable(out num, out regs, out vals));
            Assert.Equal(new ushort[] { 20, 21 }, regs);
            Assert.Equal(new ushort[] { 3, 4 }, vals);
            Assert.Equal(0, cnc.WRITE_equip_variable_value(4, 7));
            // C_EQUIPVAR ERR -11 in the script makes DELETE_equip_variable return -11.
            Assert.Equal(-11, cnc.DELETE_equip_variable(4));

            ushort sysNum, axNum;
            ushort[] sysCh, sysId, sysType, axCh, axCount, axId, axType;
            ushort[,] axisIds;
            byte[,] sysVal;
            byte[,,] axVal;
            // The reply's header gives 2 system and 1 axis variables. Each system entry is a
            // 16-bit channel, a 16-bit id, a one-byte type and eight value bytes: (1, 100, 2,
            // 1.25) and (2, 101, 1, 8L). The axis entry carries id 200 and two (axis, value)
            // pairs: (0, 4.5) and (1, -4.5).
            Assert.Equal(0, cnc.READ_system_variable(out sysNum, out axNum, out sysCh, out sysId, out sysType, out sysVal, out axCh, out axCount, out axId, out axType, out axisIds, out axVal));
            Assert.Equal(new ushort[] { 100, 101 }, sysId);
            Assert.Equal(new ushort[] { 2, 1 }, sysType);
            // sysVal holds one 8-byte row per system variable. The first byte of the little-endian
            // long 8 in row 1 is 8.
            Assert.Equal(8, sysVal[1, 0]);
            Assert.Equal(new object[] { (ushort)2, (ushort)200, (ushort)1 }, new object[] { axCount[0], axId[0], axisIds[0, 1] });
            // Cast<byte>() flattens the 3-D array in row-major order. Bytes 8 to 15 are therefore
            // the value of the second pair of the first axis entry, -4.5.
            Assert.Equal(-4.5, BitConverter.ToDouble(axVal.Cast<byte>().Skip(8).Take(8).ToArray(), 0));

            string log = host.Log;
            Assert.Contains("R_MACROVAR total=0 id=0 data=" + Hex((ushort)1, (ushort)61, (ushort)3) + " ", log);
            Assert.Contains("W_MACROVAR total=0 id=0 data=" + Hex((ushort)1, (ushort)10001, (ushort)500) + " ", log);
            // The first chunk carries values 0 to 255 (256 × 8 = 2048 bytes). id=1 carries the
            // remaining 244 values (1952 bytes), which add up to total=4000.
            Assert.Contains("W_MACROVAR total=4000 id=1 data=" + Hex(values.Skip(256).Cast<object>().ToArray()) + " ", log);
            // total=6 is the 16-bit group plus the 32-bit id 10005. The write below logs total=14
            // because it adds an 8-byte double.
            Assert.Contains("R_MACROVAR_ID total=6 id=0 data=" + Hex((ushort)1, 10005) + " ", log);
            Assert.Contains("W_MACROVAR_ID total=14 id=0 data=" + Hex((ushort)1, 10005, -0.5) + " ", log);
            Assert.Contains("W_USERVAR total=0 id=0 data=" + Hex((ushort)0, (ushort)3, (ushort)12) + " ", log);
            Assert.Contains("W_USERVAR total=0 id=0 data=" + Hex((ushort)1, (ushort)3, (ushort)99) + " ", log);
            // 0300 is the register 3 as a little-endian ushort.
            Assert.Contains("C_USERVAR total=0 id=0 data=0300 ", log);
            Assert.Contains("W_EQUIPVAR total=0 id=0 data=" + Hex((ushort)1, (ushort)4, (ushort)7) + " ", log);
        }
        // Replies that reach the PC in pieces are read whole: 500 macro values in two packets, and
        // 320 system variables in one packet of more than 4000 bytes.
        double[] many = Enumerable.Range(0, 500).Select(i => i * 0.25).ToArray();
        // Each system entry here is 2 + 2 + 1 + 8 = 13 bytes. 320 entries make 4160 bytes, plus an
        // 8-byte header, so the single reply is 4168 bytes.
        string sysVars = Hex(0, (ushort)320, (ushort)0) + string.Concat(Enumerable.Range(0, 320).Select(i => Hex((ushort)1, (ushort)i, new byte[] { 2 }, i * 0.5)));
        using (CncTestHost host = new CncTestHost("R_MACROVAR " + Hex(many.Take(256).Cast<object>().ToArray()) + "\nR_MACROVAR " + Hex(many.Skip(256).Cast<object>().ToArray()) + "\nR_SYSVAR " + sysVars))
        {
            // ConnectInPieces is used here, unlike Connect above, so the replies reach the PC in
            // pieces.
            CNCInfoClass cnc = host.ConnectInPieces();
            double[] values;
            Assert.Equal(0, cnc.READ_MacroVariable(1, 3, 0, 500, out values));
            Assert.Equal(many, values);
            ushort[] sysId;
            byte[,] sysVal;
            Assert.Equal(0, cnc.READ_system_variable(out _, out _, out _, out sysId, out _, out sysVal, out _, out _, out _, out _, out _, out _));
            Assert.Equal(Enumerable.Range(0, 320).Select(i => (ushort)i), sysId);
            // Entry 319 holds 319 × 0.5 = 159.5. With 8 bytes per row, its value starts at byte
            // 319 × 8 of the flattened array.
            Assert.Equal(159.5, BitConverter.ToDouble(sysVal.Cast<byte>().Skip(319 * 8).Take(8).ToArray(), 0));
        }
    }

    [Fact]
    public void PlcAddressesReadWriteAndDeviceList()
    {
        string replies = "R_PLC_ADDR " + Hex((ushort)1, (ushort)2) + "\nR_PLC_ADDR " + Hex((ushort)3)
            + "\nW_PLC_ADDR ACK\nW_PLC_ADDR 30\nW_CUS_PLC_ADDR ACK\nW_CUS_PLC_ADDR 30";
        using (CncTestHost host = new CncTestHost(replies))
        {
            CNCInfoClass cnc = host.Connect();
            // Bits pack 16 to a word, type 8 takes a word each; ranges end at 3071, 511 and 1535.
            Assert.Equal(4, cnc.READ_PLC_ADDR_BUFFSIZE(2, 3055, 17));
            // Type 3 from 496 with 16 bits ends exactly at 511. That is one word, so 2 bytes.
            Assert.Equal(2, cnc.READ_PLC_ADDR_BUFFSIZE(3, 496, 16));
            // Three type 8 words from 1533 end at 1535 and need 6 bytes. One more word would reach
            // 1536 and is refused on the next line.
            Assert.Equal(6, cnc.READ_PLC_ADDR_BUFFSIZE(8, 1533, 3));
            Assert.Equal(-17, cnc.READ_PLC_ADDR_BUFFSIZE(8, 1533, 4));
            Assert.Equal(-17, cnc.READ_PLC_ADDR_BUFFSIZE(3, 512, 1));
            // A count of zero is refused with -17, as is type 4 below.
            Assert.Equal(-17, cnc.READ_PLC_ADDR_BUFFSIZE(2, 0, 0));
            Assert.Equal(-17, cnc.READ_PLC_ADDR_BUFFSIZE(4, 0, 1));

            byte[] read;
            // The two R_PLC_ADDR packets of 4 and 2 bytes are joined into the 6-byte buffer that
            // three type 8 words need.
            Assert.Equal(0, cnc.READ_PLC_ADDR(8, 100, 3, out read));
            Assert.Equal(new byte[] { 1, 0, 2, 0, 3, 0 }, read);
            // Six bytes arrive where eight are expected.
            Assert.Equal(-23, cnc.READ_PLC_ADDR(8, 100, 4, out read));
            // A short reply gives -23 and leaves the out buffer null.
            Assert.Null(read);
            // Twenty type 2 bits starting at 16 need 4 bytes of data, so the 4-byte array is
            // accepted and the 2-byte array on the next line gets -17.
            Assert.Equal(0, cnc.WRITE_PLC_ADDR(2, 16, 20, new byte[] { 0xA5, 0x5A, 0x0F, 0xF0 }));
            Assert.Equal(-17, cnc.WRITE_PLC_ADDR(2, 16, 20, new byte[2]));
            // Each device is written by its own W_CUS_PLC_ADDR request with count 1, followed by a
            // 2-byte payload. The bit device at 5 with value 7 sends 0100, and the type 8 word at
            // 20 sends 0x1234 as 3412.
            Assert.Equal(0, cnc.WRITE_PLC_Device_List(2, new ushort[] { 2, 8 }, new ushort[] { 5, 20 }, new uint[] { 7, 0x1234 }));
            // Type 3 address 512 is past the end of its range, so the whole list is refused.
            Assert.Equal(-17, cnc.WRITE_PLC_Device_List(1, new ushort[] { 3 }, new ushort[] { 512 }, new uint[] { 1 }));

            string log = host.Log;
            Assert.Contains("R_PLC_ADDR total=0 id=0 data=" + Hex((ushort)8, (ushort)100, (ushort)3) + "01 ", log);
            Assert.Contains("W_PLC_ADDR total=0 id=0 data=" + Hex((ushort)2, (ushort)16, (ushort)20) + "01 ", log);
            Assert.Contains("W_PLC_ADDR total=4 id=0 data=A55A0FF0 ", log);
            Assert.Contains("W_CUS_PLC_ADDR total=0 id=0 data=" + Hex((ushort)2, (ushort)5, (ushort)1) + "01 ", log);
            Assert.Contains("W_CUS_PLC_ADDR total=2 id=0 data=0100 ", log);
            Assert.Contains("W_CUS_PLC_ADDR total=0 id=0 data=" + Hex((ushort)8, (ushort)20, (ushort)1) + "01 ", log);
            Assert.Contains("W_CUS_PLC_ADDR total=2 id=0 data=3412 ", log);
        }
    }

    [Fact]
    public void RemoteIoServoVariableAndMlcMonitors()
    {
        // After the leading int 0, the header gives 2 axes and one ushort, one float and one
        // double per axis. Each axis then lists its id and those values: (0, 7, 1.5f, 2.5) and (1,
        // 8, -1.5f, -2.5). The reply is split after its first 20 bytes.
        string axis = Hex(0, (ushort)2, (ushort)1, (ushort)1, (ushort)1, (ushort)0, (ushort)7, 1.5f, 2.5, (ushort)1, (ushort)8, -1.5f, -2.5);
        // The counts give one ushort (9), two uints (10, 11), one 24-byte block and one
        // 32-character string. The string keeps its NUL padding, as the assert on h3 shows.
        string hmi = Hex(0, (ushort)1, (ushort)2, (ushort)1, (ushort)1, (ushort)9, 10u, 11u, Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), "HMI".PadRight(32, '\0'));
        // Each record is 16 bytes: an 8-byte name padded with NULs, two ushorts and an int. The
        // split at 32 hex characters puts one record in each packet.
        string mon = Hex("R0\0\0\0\0\0\0", (ushort)2, (ushort)0, 0x1234, "M12\0\0\0\0\0", (ushort)1, (ushort)1, 0);
        // Each RIO entry is an enable byte, a connect byte and a 16-bit type. Here that is (1, 0,
        // 3) and (1, 1, 5).
        string replies = "S_RIOMONITOR " + Hex(0, (ushort)2, new byte[] { 1, 0 }, (ushort)3, new byte[] { 1, 1 }, (ushort)5)
            + "\nS_SRVOMONITOR " + Hex(0, (ushort)2, (short)1, (short)0, new byte[] { 1, 1 }, (short)50, (short)90, 12.5, new byte[] { 1, 0 }, (ushort)2,
                (short)1, (short)1, new byte[] { 1, 0 }, (short)20, (short)30, -3.25, new byte[] { 0, 0 }, (ushort)4)
            + "\nS_VARMON_AXISVAR " + axis.Substring(0, 40) + "\nS_VARMON_AXISVAR " + axis.Substring(40)
            + "\nS_VARMON_HMIVAR " + hmi.Substring(0, 60) + "\nS_VARMON_HMIVAR " + hmi.Substring(60)
            + "\nS_VARMON_CHVAR " + Hex(0, (ushort)1, (ushort)1, (ushort)2, (ushort)6, 0.25f, 1e6, -1.0) + "\nS_VARMON_MLCVAR " + Hex(0, (ushort)2, (ushort)4, (ushort)5)
            + "\nS_MLCMON_SIZE " + Hex(0, 32) + "\nS_MLCMON_READ " + mon.Substring(0, 32) + "\nS_MLCMON_READ " + mon.Substring(32)
            + "\nS_MLCMON_END ERR -5";
        using (CncTestHost host = new CncTestHost(replies))
        {
            CNCInfoClass cnc = host.Connect();
            ushort num;
            bool[] enable, connect, servoOn, home, absHome;
            ushort[] rioType, encoder;
            Assert.Equal(0, cnc.READ_RIO_MONITOR(out num, out enable, out connect, out rioType));
            Assert.Equal(new[] { true, true }, enable);
            Assert.Equal(new[] { false, true }, connect);
            Assert.Equal(new ushort[] { 3, 5 }, rioType);

            short[] channel, axisId, load, peak;
            double[] mech;
            Assert.Equal(0, cnc.READ_SERVO_MONITOR(out num, out channel, out axisId, out connect, out servoOn, out load, out peak, out mech, out home, out absHome, out encoder));
            Assert.Equal(new short[] { 0, 1 }, axisId);
            Assert.Equal(new short[] { 50, 20 }, load);
            Assert.Equal(new[] { 12.5, -3.25 }, mech);
            Assert.Equal(new[] { true, false }, home);
            Assert.Equal(new ushort[] { 2, 4 }, encoder);
            Assert.Equal(0, cnc.WRITE_home_setting(1, 2));
            // A second argument of 10 is refused with -17, while 2 is accepted.
            Assert.Equal(-17, cnc.WRITE_home_setting(1, 10));

            ushort n0, n1, n2, n3;
            ushort[] ids;
            ushort[,] v0;
            float[,] v1;
            double[,] v2;
            Assert.Equal(0, cnc.READ_Variable_MONITOR_AxisVar(0, out num, out ids, out n0, out n1, out n2, out v0, out v1, out v2));
            Assert.Equal(new ushort[] { 0, 1 }, ids);
            Assert.Equal(new ushort[,] { { 7 }, { 8 } }, v0);
            Assert.Equal(new[,] { { 1.5f }, { -1.5f } }, v1);
            Assert.Equal(new[,] { { 2.5 }, { -2.5 } }, v2);

            ushort[] h0;
            uint[] h1;
            byte[,] h2;
            string[] h3;
            Assert.Equal(0, cnc.READ_Variable_MONITOR_HMIVar(out n0, out n1, out n2, out n3, out h0, out h1, out h2, out h3));
            Assert.Equal(new ushort[] { 9 }, h0);
            Assert.Equal(new uint[] { 10, 11 }, h1);
            Assert.Equal(24, h2[0, 23]);
            Assert.Equal(new[] { "HMI".PadRight(32, '\0') }, h3);
            float[] f1;
            double[] d2;
            Assert.Equal(0, cnc.READ_Variable_MONITOR_ChannelVar(2, out n0, out n1, out n2, out h0, out f1, out d2));
            Assert.Equal(new object[] { (ushort)6, 0.25f, 1e6, -1.0 }, new object[] { h0[0], f1[0], d2[0], d2[1] });
            Assert.Equal(0, cnc.READ_Variable_MONITOR_MLCVar(out num, out h0));
            Assert.Equal(new ushort[] { 4, 5 }, h0);

            // The MLC monitor: device names go out, the buffer comes back in two chunks of 16-byte records.
            string[] names;
            uint[] devValues;
            // The names go out NUL-terminated after a 32-bit byte count: "R0\0" is 3 bytes and
            // "M12\0" is 4, so the count is 7.
            Assert.Equal(0, cnc.PLC_Device_Monitor_Config(new[] { "R0", "M12" }));
            // S_MLCMON_SIZE returns 32. That size is sent back in S_MLCMON_READ (20000000), and
            // the 32 bytes come back as two 16-byte records. Unlike the HMI strings, the names
            // lose their NUL padding.
            Assert.Equal(0, cnc.READ_PLC_Device_Monitor(out names, out devValues));
            Assert.Equal(new[] { "R0", "M12" }, names);
            Assert.Equal(new uint[] { 0x1234, 1 }, devValues);
            // S_MLCMON_END ERR -5 in the script makes MLC_Monitor_End return -5.
            Assert.Equal(-5, cnc.MLC_Monitor_End());

            string log = host.Log;
            Assert.Contains("W_HOME_SETTING total=0 id=0 data=01000200 ", log);
            Assert.Contains("S_VARMON_CHVAR total=0 id=0 data=0200 ", log);
            Assert.Contains("S_MLCMON_START total=0 id=0 data=07000000" + Hex("R0\0M12\0") + " ", log);
            Assert.Contains("S_MLCMON_READ total=0 id=0 data=20000000 ", log);
        }
    }
}
