/*
 * Sends machine-tool commands to a remote controller over a TCP connection and decodes their
 * binary replies: collision data, code line, customed type, Z-axis settings, cutter data and
 * cutter life tables, and record data. Each method either waits on CMDSemaphore itself and
 * releases it in a finally block, or hands it to NormalCommand. Requests are a command name plus a
 * payload of values in the machine's byte order, framed by CommonClass.MakePacket. Replies are
 * split by ParsePacket, whose out arguments reassign mAlarm, mResetAct and m_bRunning on every
 * reply. Large replies arrive in several packets, and the caller acknowledges each one with CmdACK
 * until the announced total is gathered. Failures are reported mostly as -1 or APIReturnCode
 * values rather than as exceptions.
 */
using System;
using System.Net.Sockets;
using System.Management;
using System.Text;
using System.Data;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        #region Collision Functions
        /// <summary>
        /// Sends one collision setting and returns the controller's answer as an int. If LocalIP or
        /// RemoteIP is null it returns -1 before waiting on the semaphore, so that path owes no
        /// Release.
        /// </summary>
        public int WRITE_Collision_Data(int CollisionIndex, int CollisionDetect)
        {
            int resulttemp = 0;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            CommonClass _cm = new CommonClass();
            try
            {
                // The semaphore is held from the write until the reply is handled. Every exit
                // below, including the early return of -999, passes through the finally block that
                // releases it.
                CMDSemaphore.WaitOne();		//	待つ
                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "W_COLLISION_DATA";
                    byte[] cmdstr = new byte[4096];
                    byte[] cmd_buff = new byte[512];
                    byte[] cmd_data = new byte[2048];

                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];
                    byte[] tDataSendBuf = new byte[4096];
                    ushort r_cmd_length = 0;
                    ushort sendDataLength = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    int SendPacketLength = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    // With ReadTimeout set, a silent controller ends the blocking Read with an
                    // IOException. The bare catch turns that into -1.
                    stream.ReadTimeout = mTimeout;

                    Array.Clear(cmd_buff, 0, cmd_buff.Length);
                    // cmd_buff is replaced by the exact ASCII bytes of the command name. Its
                    // length, 16 for W_COLLISION_DATA, is what MakePacket is told and what the
                    // reply offset below adds.
                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    Array.Clear(cmd_data, 0, cmd_data.Length);
                    // The payload holds CollisionDetect first and CollisionIndex second, each as
                    // four bytes, giving 8 bytes in all.
                    Array.Copy(BitConverter.GetBytes(CollisionDetect), 0, cmd_data, sendDataLength, 4);
                    sendDataLength = (ushort)(sendDataLength + 4);
                    Array.Copy(BitConverter.GetBytes(CollisionIndex), 0, cmd_data, sendDataLength, 4);
                    sendDataLength = (ushort)(sendDataLength + 4);
                    // sendDataLength is 8 here. ParsePacket later reuses the same variable for the
                    // received payload length.
                    SendPacketLength = _cm.MakePacket(tDataSendBuf, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, sendDataLength);
                    stream.Write(tDataSendBuf, 0, (int)SendPacketLength);

                    // The reply is read into the same buffer that held the request. A read of
                    // MinPacketSize bytes or fewer is treated as a timeout.
                    if (stream.Read(tDataSendBuf, 0, 4000) > MinPacketSize)
                    {
                        // Below, r_cmd_length is used as the length of the reply name in
                        // r_cmd_buff and sendDataLength as the reply payload size.
                        _cm.ParsePacket(tDataSendBuf, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref sendDataLength, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0)
                        {
                            // The result is read from the raw packet, not from r_cmd_data. It sits
                            // after the fixed header and the echoed command name, that is at
                            // HEADER_SIZE + 16 for this command.
                            int posTemp = CommonClass.HEADER_SIZE + cmd_buff.Length;
                            // A reply that echoes the name but has an empty payload returns -999,
                            // and the finally block still releases the semaphore.
                            if (0 == sendDataLength)
                            {
                                return -999;
                            }
                            //データ取得
                            resulttemp = BitConverter.ToInt32(tDataSendBuf, posTemp);
                            posTemp = posTemp + 4;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            // An ERR reply carries its code as ASCII decimal text. A payload that
                            // is not a number makes Convert.ToInt32 throw, and the catch maps that
                            // to -1.
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, sendDataLength));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }
                }
                else
                {
                    resulttemp = -1;						//未接続または接続が切れている。
                }
            }
            catch
            {
                resulttemp = -1;							//未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する	
            }
            return resulttemp;
        }
        #endregion

        #region CNC Information
        /// <summary>
        /// Requests R_CODELINE with an empty payload through NormalCommand, which is given
        /// CMDSemaphore and hands back the reply bytes. A non-zero status from CheckIPSetting or
        /// NormalCommand is returned unchanged.
        /// </summary>
        public int READ_CodeLine()
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            string Command = "R_CODELINE";						//	読み込みコマンド名定義。
            ushort msg_length = 0;								//	メッセージサイズ（単位：BYTE, 32ビット境界調整済）
            byte[] cmd_data = new byte[4096];
            ushort r_msg_length = 0;
            byte[] r_cmd_buff = new byte[4096];
            int pos = 0;

            resulttemp = CheckIPSetting();
            if (resulttemp != 0)
            {
                return resulttemp;
            }
            try
            {
                Array.Clear(cmd_data, 0, cmd_data.Length);

                msg_length = 0;
                resulttemp = NormalCommand(ref CMDSemaphore, Command, cmd_data, msg_length, out r_cmd_buff, out r_msg_length);
                if (resulttemp != 0) return resulttemp;

                // On success, the first four reply bytes, read as an int, become the return value
                // itself.
                resulttemp = (int)BitConverter.ToInt32(r_cmd_buff, pos);
                pos = pos + 4;
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            return resulttemp;
        }

        /// <summary>
        /// Uses the same exchange as READ_CodeLine for R_NC_CUSTOMED_TYPE. customed_Type is set to
        /// 0 first, so it has a value on every early return.
        /// </summary>
        public int READ_Customed_Type(out ushort customed_Type)
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            string Command = "R_NC_CUSTOMED_TYPE";						//	読み込みコマンド名定義。
            ushort msg_length = 0;								//	メッセージサイズ（単位：BYTE, 32ビット境界調整済）
            byte[] cmd_data = new byte[4096];
            ushort r_msg_length = 0;
            byte[] r_cmd_buff = new byte[4096];
            int pos = 0;
            customed_Type = 0;

            resulttemp = CheckIPSetting();
            if (resulttemp != 0)
            {
                return resulttemp;
            }

            try
            {
                Array.Clear(cmd_data, 0, cmd_data.Length);
                msg_length = 0;
                resulttemp = NormalCommand(ref CMDSemaphore, Command, cmd_data, msg_length, out r_cmd_buff, out r_msg_length);
                if (resulttemp != 0) return resulttemp;

                // The reply is a 4-byte int that becomes the return value, followed by a 2-byte
                // value at offset 4 that is read into customed_Type.
                resulttemp = (int)BitConverter.ToInt32(r_cmd_buff, pos);
                pos = pos + 4;
                customed_Type = (ushort)BitConverter.ToUInt16(r_cmd_buff, pos);
                pos = pos + 2;
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            return resulttemp;
        }
        #endregion

        #region MT_ZAXIS
        /// <summary>
        /// Reads four Z-axis entries for one channel. The three output arrays get four slots each
        /// before any check, so callers receive non-null arrays even when an error code comes back.
        /// </summary>
        public int READ_MT_ZAXIS_INFO(ushort Channel, out bool[] IsEnable, out short[] PortID, out string[] AxisName)
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            string Command = "R_MT_ZAXIS_INFO";						//	読み込みコマンド名定義。
            ushort msg_length = 0;								//	メッセージサイズ（単位：BYTE, 32ビット境界調整済）
            byte[] cmd_data = new byte[4096];
            ushort r_msg_length = 0;
            byte[] r_cmd_buff = new byte[4096];
            int pos = 0;
            IsEnable = new bool[4];
            PortID = new short[4];
            AxisName = new string[4];

            resulttemp = CheckIPSetting();
            if (resulttemp != 0)
            {
                return resulttemp;
            }
            try
            {
                Array.Clear(cmd_data, 0, cmd_data.Length);

                msg_length = 0;
                // The payload is only the 2-byte channel number.
                Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                msg_length = (ushort)(msg_length + 2);

                resulttemp = NormalCommand(ref CMDSemaphore, Command, cmd_data, msg_length, out r_cmd_buff, out r_msg_length);
                if (resulttemp != 0) return resulttemp;

                // After this 4-byte int come four entries of 7 bytes each: a bool (1 byte), a
                // short (2 bytes) and a 4-byte ASCII name. The entries start at offsets 4, 11, 18
                // and 25, so the reply spans 32 bytes.
                resulttemp = BitConverter.ToInt32(r_cmd_buff, pos);
                pos = pos + 4;

                for (int i = 0; i < 4; i++)
                {
                    IsEnable[i] = (bool)BitConverter.ToBoolean(r_cmd_buff, pos);
                    pos = pos + 1;
                    PortID[i] = (short)BitConverter.ToInt16(r_cmd_buff, pos);
                    pos = pos + 2;
                    // Each name is a fixed 4-byte field. Keeping the text before the first NUL
                    // turns the bytes 'X','1',0,0 into "X1", and a field with no NUL keeps all
                    // four characters.
                    AxisName[i] = Encoding.ASCII.GetString(r_cmd_buff, pos, 4).Split('\0')[0];
                    pos = pos + 4;
                }
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            return resulttemp;
        }

        /// <summary>
        /// Reads only the four enable flags for a channel: one byte per axis at offsets 4 to 7,
        /// after the 4-byte return value. BitConverter.ToBoolean reads any non-zero byte as true.
        /// </summary>
        public int READ_MT_ZAXIS_Status(ushort Channel, out bool[] IsEnable)
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            string Command = "R_MT_ZAXIS_STATUS";				        //	読み込みコマンド名定義。
            ushort msg_length = 0;								        //	メッセージサイズ（単位：BYTE, 32ビット境界調整済）
            byte[] cmd_data = new byte[4096];
            ushort r_msg_length = 0;
            byte[] r_cmd_buff = new byte[4096];
            int pos = 0;
            IsEnable = new bool[4];

            resulttemp = CheckIPSetting();
            if (resulttemp != 0)
            {
                return resulttemp;
            }
            try
            {
                Array.Clear(cmd_data, 0, cmd_data.Length);

                msg_length = 0;
                Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                msg_length = (ushort)(msg_length + 2);

                resulttemp = NormalCommand(ref CMDSemaphore, Command, cmd_data, msg_length, out r_cmd_buff, out r_msg_length);
                if (resulttemp != 0) return resulttemp;

                resulttemp = BitConverter.ToInt32(r_cmd_buff, pos);
                pos = pos + 4;

                for (int i = 0; i < 4; i++)
                {
                    IsEnable[i] = (bool)BitConverter.ToBoolean(r_cmd_buff, pos);
                    pos = pos + 1;
                }
            }
            catch
            {
                resulttemp = -1;					//未接続または接続が切れている。
            }
            return resulttemp;
        }

        /// <summary>
        /// Sets one Z-axis enable flag. The 5-byte payload is the channel (2 bytes), ZAxis (2
        /// bytes) and the flag (1 byte); for example Channel 1, ZAxis 2, true gives 01 00 02 00 01
        /// on a little-endian machine.
        /// </summary>
        public int WRITE_MT_ZAXIS_Status(ushort Channel, ushort ZAxis, bool IsEnable)
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            string Command = "W_MT_ZAXIS_STATUS";				        //	書き込みコマンド名定義。
            ushort msg_length = 0;								        //	メッセージサイズ（単位：BYTE, 32ビット境界調整済）
            byte[] cmd_data = new byte[4096];
            ushort r_msg_length = 0;
            byte[] r_cmd_buff = new byte[4096];
            int pos = 0;

            resulttemp = CheckIPSetting();
            if (resulttemp != 0)
            {
                return resulttemp;
            }
            try
            {
                Array.Clear(cmd_data, 0, cmd_data.Length);

                msg_length = 0;
                Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                msg_length = (ushort)(msg_length + 2);
                Array.Copy(BitConverter.GetBytes(ZAxis), 0, cmd_data, msg_length, 2);
                msg_length = (ushort)(msg_length + 2);
                Array.Copy(BitConverter.GetBytes(IsEnable), 0, cmd_data, msg_length, 1);
                msg_length = (ushort)(msg_length + 1);

                resulttemp = NormalCommand(ref CMDSemaphore, Command, cmd_data, msg_length, out r_cmd_buff, out r_msg_length);
                if (resulttemp != 0) return resulttemp;

                // Only the leading int of the reply is used, and it becomes the return value.
                resulttemp = BitConverter.ToInt32(r_cmd_buff, pos);
            }
            catch
            {
                resulttemp = -1;					//未接続または接続が切れている。
            }
            return resulttemp;
        }
        #endregion

        #region MT_CUTTERINFO
        /// <summary>
        /// Reads Length rows of cutter data starting at Index and returns them as doubles. The
        /// cutter count read first bounds the request. The reply may span several packets, which
        /// are gathered into a 16384-byte DataBuffer before decoding.
        /// </summary>
        public int READ_MT_CUTTERINFO(ushort Channel, ushort Unit, ushort Index, ushort Length, out double[,] CutterData)
        {
            int resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
            byte[] DataBuffer = null;                           //	データ保存用
            bool bReadFinish = false;							//	読み取り終了可否
            uint BufferSize = 16384;					//	バッファサイズ指定（4KBの倍数）
            ushort r_cutterTotal;
            CutterData = null;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            // This query completes before the method waits on CMDSemaphore below, and any non-zero
            // result is returned as it is.
            resulttemp = READ_cutter_count(out r_cutterTotal);
            if (resulttemp != 0) return resulttemp;
            // Index + Length is computed in int, so two ushorts cannot wrap past the check. With
            // 20 cutters, Index 18 and Length 3 give 21 > 20 and are rejected, while Index 17 and
            // Length 3 pass. Unit must be 0 or 1.
            if ((Index >= r_cutterTotal) || (Length == 0) || ((Index + Length) > r_cutterTotal) || (Unit > 1))
            {//引数が不Value
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            DataBuffer = new byte[BufferSize];					//	バッファ確保
            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();							//	待つ
                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "R_MT_CUTTERINFO";
                    byte[] cmdstr = new byte[4000];
                    byte[] cmd_buff = new byte[512];
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];
                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    uint r_offset = 0;
                    int len = 0;
                    uint bufferoffset = 0;
                    int pos = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    Array.Clear(cmd_buff, 0, cmd_buff.Length);
                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    Array.Clear(cmd_data, 0, cmd_data.Length);

                    // The payload is four ushorts in the order Channel, Unit, Index, Length, 8
                    // bytes in all.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Unit), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Index), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Length), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);

                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, msg_length);
                    stream.Write(cmdstr, 0, len);

                    // The first reply is one of four cases: the first chunk of data (name echoed
                    // with a non-zero total), an ACK, an ERR, or anything else, which counts as a
                    // bad reply.
                    if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                    {
                        _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                        // r_msg_total is the size of the whole result across all packets. Each
                        // packet's own payload length comes back in msg_length and is appended at
                        // bufferoffset.
                        if ((string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0) && (r_msg_total != 0))
                        {
                            //受信データを転送
                            Array.Copy(r_cmd_data, 0, DataBuffer, bufferoffset, msg_length);
                            bufferoffset = bufferoffset + msg_length;
                            if (bufferoffset == r_msg_total)
                            {
                                bReadFinish = true;					//	読み取り指定数受け取った場合はトータルサイズ以外のチェックせずここで判断。
                            }
                            else
                            {
                                // An ACK asks the controller for the next packet. It is sent only
                                // while bytes are still owed, never after the last chunk.
                                _cm.CmdACK(stream);
                            }
                            // bufferoffset counts the bytes gathered so far. If it would pass
                            // 16384, Array.Copy throws and the bare catch returns -1. For example,
                            // a 10000-byte total sent in 2000-byte chunks takes five reads, with
                            // an ACK after each of the first four.
                            while ((!bReadFinish) && (bufferoffset < r_msg_total))
                            {
                                //データを貰う
                                if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                                {
                                    _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK with a zero total ends the loop with whatever has
                                    // arrived. Only bufferoffset and resulttemp are checked
                                    // afterwards, not bReadFinish.
                                    if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ACK") == 0 && (r_msg_total == 0))
                                    {
                                        break;//最後にACKが入って来るから
                                    }

                                    if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0)
                                    {
                                        //受信データを転送
                                        Array.Copy(r_cmd_data, 0, DataBuffer, bufferoffset, msg_length);
                                        bufferoffset = bufferoffset + msg_length;

                                        // The test uses >= rather than ==, so a final chunk that
                                        // overshoots the total still ends the loop.
                                        if (bufferoffset >= r_msg_total)
                                        {
                                            bReadFinish = true;
                                            break;
                                        }
                                        else
                                        {
                                            _cm.CmdACK(stream);                    //	続きあるならACKを戻す
                                        }
                                    }
                                    else
                                    {
                                        // An ERR inside the loop keeps its decoded code, but any
                                        // other name ends the loop as a bad reply.
                                        if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                                        {//エラー:総もち確認
                                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                                            break;
                                        }
                                        else
                                        {
                                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A short read inside the loop gives -1, not
                                    // API_RET_NETWORK_TRANSFER as on the first reply.
                                    resulttemp = -1;					//受信タイムアウト        
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ACK") == 0)
                        {
                            // An ACK as the first reply leaves bufferoffset at 0, so the check
                            // below returns API_RET_RETURN_NULL.
                            bReadFinish = true;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }

                    // Any outcome that stored no bytes ends here, including an ERR or a timeout on
                    // the first reply, whose code is replaced by API_RET_RETURN_NULL. This return
                    // still passes through finally.
                    if (bufferoffset == 0)
                    {
                        return (int)APIReturnCode.API_RET_RETURN_NULL;			//読み取り属性エラー
                    }
                    if (resulttemp == 0)
                    {
                        ushort colTotal = 3;
                        // r_cutterTotal is reused and no longer holds the cutter count. The first
                        // two gathered bytes hold a number n, which becomes the column count 3 +
                        // (n - 3) * 3. For n = 5 that gives 9 columns, so Length 2 decodes 18
                        // doubles (144 bytes) from offset 2. The sum is done in int before the
                        // ushort cast, so n = 2 gives 0 columns.
                        r_cutterTotal = BitConverter.ToUInt16(DataBuffer, pos);
                        r_cutterTotal = (ushort)(colTotal + (r_cutterTotal - colTotal) * colTotal);
                        pos = pos + 2;
                        CutterData = new double[Length, r_cutterTotal];
                        for (ushort i = 0; i < Length; i++)
                        {
                            for (ushort j = 0; j < r_cutterTotal; j++)
                            {
                                CutterData[i, j] = BitConverter.ToDouble(DataBuffer, pos);
                                pos = pos + 8;
                            }
                        }
                    }
                }
                else
                {
                    resulttemp = -1;            //未接続または接続が切れている。
                }
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }
            return resulttemp;
        }

        /// <summary>
        /// Writes Length rows of cutter values starting at Index. Before it waits on CMDSemaphore
        /// it checks, in order: the IP fields, the cutter count, the arguments, the array shape,
        /// CheckPermOnWorking and a level-1 permission check.
        /// </summary>
        public int WRITE_MT_CUTTERINFO(ushort Channel, ushort Unit, ushort Index, ushort Length, float[,] CutterData)
        {
            int resulttemp = 0;
            byte[] DataBuffer = null;
            ushort r_cutterTotal = 0;
            ushort j;
            ushort colCounts = 10;
            ushort PermLevel = 1;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            resulttemp = READ_cutter_count(out r_cutterTotal);
            if (resulttemp != 0) return resulttemp;

            // CutterData.Length is the element count of the whole 2-D array, so an array with zero
            // columns is also rejected here.
            if ((Index >= r_cutterTotal) || (Length == 0) || (Index + Length > r_cutterTotal) || (Unit > 1) || (CutterData == null) || (CutterData.Length == 0))
            {//引数が不Value
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            try
            {
                // The row count must equal Length exactly. The column count comes from the array,
                // so each row sends as many columns as the caller supplies.
                if (CutterData.GetLength(0) != Length)
                {
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;//引数が不Value
                }
                colCounts = (ushort)CutterData.GetLength(1);
            }
            catch
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;                            //引数が不Value
            }
            // A non-zero result from CheckPermOnWorking is returned unchanged. The permission
            // check that follows maps any negative result to API_RET_USER1_PERM_ERR and lets zero
            // or a positive result pass.
            resulttemp = CheckPermOnWorking();
            if (resulttemp != 0)
            {
                return resulttemp;										//自動運転中。
            }

            resulttemp = Check_current_permission(PermLevel);
            if (resulttemp < 0)
            {													///権限チェック
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;								//権限外。
            }

            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();								//	待つ

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "W_MT_CUTTERINFO";
                    byte[] cmdstr = new byte[4000];
                    byte[] cmd_buff = new byte[512];
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];
                    byte[] tDataRecvBuf = new byte[16384];
                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    uint r_offset = 0; uint bufferoffset = 0;
                    int len = 0, pos = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    // Each value is sent as a 4-byte float in row-major order; for example, Length
                    // 2 with 10 columns gives 80 bytes.
                    DataBuffer = new byte[(Length * colCounts * 4)];
                    for (ushort i = 0; i < Length; i++)
                    {
                        for (j = 0; j < colCounts; j++)
                        {
                            Array.Copy(BitConverter.GetBytes(CutterData[i, j]), 0, DataBuffer, bufferoffset, 4);
                            bufferoffset = bufferoffset + 4;
                        }
                    }
                    Array.Clear(cmd_buff, 0, cmd_buff.Length);
                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    Array.Clear(cmd_data, 0, cmd_data.Length);

                    Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Unit), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Index), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Length), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);

                    // The 8-byte argument header plus the float block must fit in cmd_data's 2048
                    // bytes. 51 rows of 10 columns fill it exactly. More makes Array.Copy throw
                    // ArgumentException, which reaches the bare catch and returns -1, not the
                    // IndexOutOfRangeException branch.
                    Array.Copy(DataBuffer, 0, cmd_data, msg_length, bufferoffset);
                    msg_length = (ushort)(msg_length + bufferoffset);

                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, msg_length);
                    stream.Write(cmdstr, 0, len);


                    if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                    {
                        _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                        // Only this first reply is read. An echo with a non-zero total is stored
                        // in tDataRecvBuf and acknowledged if more is announced, and resulttemp
                        // stays 0 either way. An echo with a zero total does not match here and
                        // falls through to API_RET_RETURN_CMD_ERR.
                        if ((string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0) && (r_msg_total != 0))
                        {
                            //受信データを転送
                            Array.Copy(r_cmd_data, 0, tDataRecvBuf, r_offset, msg_length);
                            r_offset = r_offset + msg_length;

                            if (r_offset == r_msg_total)
                            {
                                //1バイト読み取り指定の時のみ、コマンド毎バイト数チェックの必要無し。
                            }
                            else
                            {
                                _cm.CmdACK(stream);                 //	続きあるならACKを戻す
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }

                }
                else
                {
                    resulttemp = -1;							//未接続または接続が切れている。
                }
            }
            catch (IndexOutOfRangeException e)
            {
                resulttemp = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;							//配列オーバーしてしまう。
            }
            catch
            {
                resulttemp = -1;							//未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }

            return resulttemp;
        }
        #endregion

        #region MT_CUTTERLIFEINFO

        /// <summary>
        /// Reads the cutter life table: Length rows starting at Index, with ushort values. The
        /// request and the multi-packet gathering work as in READ_MT_CUTTERINFO, but there is no
        /// Unit argument, so the payload is 6 bytes.
        /// </summary>
        public int READ_MT_CUTTER_LIFE_INFO(ushort Channel, ushort Index, ushort Length, out ushort[,] LifeData)
        {
            int resulttemp = 0;
            byte[] DataBuffer = null;                           //	データ保存用
            bool bReadFinish = false;							//	読み取り終了可否
            uint BufferSize = 16384;					//	バッファサイズ指定（4KBの倍数）
            ushort r_cutterTotal;
            LifeData = null;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            // As in the cutter read, the count query finishes before CMDSemaphore is taken. The
            // bounds check after it is the same except that there is no Unit test.
            resulttemp = READ_cutter_count(out r_cutterTotal);
            if (resulttemp != 0) return resulttemp;
            if (((Index >= r_cutterTotal) || (Length == 0)) || ((Index + Length) > r_cutterTotal))
            {//引数が不Value
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            DataBuffer = new byte[BufferSize];					//	バッファ確保
            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();							//	待つ
                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "R_MT_TOOL_LIFE";
                    byte[] cmdstr = new byte[4000];
                    byte[] cmd_buff = new byte[512];
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];
                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    uint r_offset = 0;
                    int len = 0;
                    uint bufferoffset = 0;
                    int pos = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    Array.Clear(cmd_buff, 0, cmd_buff.Length);
                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    Array.Clear(cmd_data, 0, cmd_data.Length);

                    Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Index), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Length), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);

                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, msg_length);
                    stream.Write(cmdstr, 0, len);

                    if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                    {
                        _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                        if ((string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0) && (r_msg_total != 0))
                        {
                            //受信データを転送
                            Array.Copy(r_cmd_data, 0, DataBuffer, bufferoffset, msg_length);
                            bufferoffset = bufferoffset + msg_length;
                            if (bufferoffset == r_msg_total)
                            {
                                bReadFinish = true;					//	読み取り指定数受け取った場合はトータルサイズ以外のチェックせずここで判断。
                            }
                            else
                            {
                                _cm.CmdACK(stream);
                            }
                            // This is the same gathering loop as in READ_MT_CUTTERINFO. Each data
                            // packet must echo R_MT_TOOL_LIFE to be appended.
                            while ((!bReadFinish) && (bufferoffset < r_msg_total))
                            {
                                //データを貰う
                                if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                                {
                                    _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ACK") == 0 && (r_msg_total == 0))
                                    {
                                        break;//最後にACKが入って来るから
                                    }

                                    if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0)
                                    {
                                        //受信データを転送
                                        Array.Copy(r_cmd_data, 0, DataBuffer, bufferoffset, msg_length);
                                        bufferoffset = bufferoffset + msg_length;

                                        if (bufferoffset >= r_msg_total)
                                        {
                                            bReadFinish = true;
                                            break;
                                        }
                                        else
                                        {
                                            _cm.CmdACK(stream);                    //	続きあるならACKを戻す
                                        }
                                    }
                                    else
                                    {
                                        if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                                        {//エラー:総もち確認
                                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                                            break;
                                        }
                                        else
                                        {
                                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    resulttemp = -1;					//受信タイムアウト        
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ACK") == 0)
                        {
                            bReadFinish = true;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }

                    // An ERR or a timeout on the first reply is reported here as
                    // API_RET_RETURN_NULL, because no bytes were stored.
                    if (bufferoffset == 0)
                    {
                        return (int)APIReturnCode.API_RET_RETURN_NULL;			//読み取り属性エラー
                    }
                    if (resulttemp == 0)
                    {
                        // The column count is fixed at 14 rather than read from the data. Each row
                        // is 28 bytes starting at offset 0, so Length 3 decodes 84 bytes.
                        ushort cutterLifeTotal = 14;
                        LifeData = new ushort[Length, cutterLifeTotal];
                        for (ushort i = 0; i < Length; i++)
                        {
                            for (ushort j = 0; j < cutterLifeTotal; j++)
                            {
                                LifeData[i, j] = BitConverter.ToUInt16(DataBuffer, pos);
                                pos = pos + 2;
                            }
                        }
                    }
                }
                else
                {
                    resulttemp = -1;                  //未接続または接続が切れている。
                }
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }
            return resulttemp;
        }

        /// <summary>
        /// Writes life values for Length rows starting at Index. It uses the same check order and
        /// the same single-reply handling as WRITE_MT_CUTTERINFO, but sends ushort values and has
        /// no Unit argument.
        /// </summary>
        public int WRITE_MT_CUTTER_LIFE_INFO(ushort Channel, ushort Index, ushort Length, ushort[,] LifeData)
        {
            int resulttemp = 0;
            byte[] DataBuffer = null;

            ushort r_cutterTotal = 0;
            ushort j;
            ushort colCounts = 10;
            ushort PermLevel = 1;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            resulttemp = READ_cutter_count(out r_cutterTotal);
            if (resulttemp != 0) return resulttemp;

            if ((Index >= r_cutterTotal) || (Length == 0) || (Index + Length > r_cutterTotal) || (LifeData == null) || (LifeData.Length == 0))
            {//引数が不Value
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            try
            {
                if (LifeData.GetLength(0) != Length)
                {
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;//引数が不Value
                }
                colCounts = (ushort)LifeData.GetLength(1);
            }
            catch
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;                            //引数が不Value
            }
            resulttemp = CheckPermOnWorking();
            if (resulttemp != 0)
            {
                return resulttemp;										//自動運転中。
            }

            resulttemp = Check_current_permission(PermLevel);
            if (resulttemp < 0)
            {													///権限チェック
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;								//権限外。
            }
            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();								//	待つ

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "W_MT_TOOL_LIFE";
                    byte[] cmdstr = new byte[4000];
                    byte[] cmd_buff = new byte[512];
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];
                    byte[] tDataRecvBuf = new byte[16384];
                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    uint r_offset = 0; uint bufferoffset = 0;
                    int len = 0, pos = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    // Each value takes two bytes, in row-major order; for example, Length 3 with
                    // 14 columns is 84 bytes. After the 6-byte argument header, cmd_data has room
                    // for 1021 values. More makes Array.Copy throw, and the bare catch returns -1.
                    DataBuffer = new byte[(Length * colCounts * 2)];
                    for (ushort i = 0; i < Length; i++)
                    {
                        for (j = 0; j < colCounts; j++)
                        {
                            Array.Copy(BitConverter.GetBytes(LifeData[i, j]), 0, DataBuffer, bufferoffset, 2);
                            bufferoffset = bufferoffset + 2;
                        }
                    }
                    Array.Clear(cmd_buff, 0, cmd_buff.Length);
                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    Array.Clear(cmd_data, 0, cmd_data.Length);

                    Array.Copy(BitConverter.GetBytes(Channel), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Index), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(BitConverter.GetBytes(Length), 0, cmd_data, msg_length, 2);
                    msg_length = (ushort)(msg_length + 2);
                    Array.Copy(DataBuffer, 0, cmd_data, msg_length, bufferoffset);
                    msg_length = (ushort)(msg_length + bufferoffset);

                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, msg_length);
                    stream.Write(cmdstr, 0, len);


                    if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                    {
                        _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);

                        // As in the cutter write, nothing after this first reply is read.
                        if ((string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0) && (r_msg_total != 0))
                        {
                            //受信データを転送
                            Array.Copy(r_cmd_data, 0, tDataRecvBuf, r_offset, msg_length);
                            r_offset = r_offset + msg_length;

                            if (r_offset == r_msg_total)
                            {
                                //1バイト読み取り指定の時のみ、コマンド毎バイト数チェックの必要無し。
                            }
                            else
                            {
                                _cm.CmdACK(stream);                 //	続きあるならACKを戻す
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }

                }
                else
                {
                    resulttemp = -1;							//未接続または接続が切れている。
                }
            }
            catch (IndexOutOfRangeException e)
            {
                resulttemp = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;							//配列オーバーしてしまう。
            }
            catch
            {
                resulttemp = -1;							//未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }
            return resulttemp;
        }
        #endregion

        #region ISP
        /// <summary>
        /// Reads a record buffer whose size the controller announces. This method does not check
        /// LocalIP or RemoteIP, and it sends the request with an empty payload. Data stays null
        /// unless a first data packet arrives with an acceptable total.
        /// </summary>
        public int READ_Record_Data(out byte[] Data)
        {
            Data = null;
            int resulttemp = -1;                  //未接続または接続が切れている。
            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();							//	待つ

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "R_ISP_RECORD_DATA";
                    byte[] cmdstr = new byte[4096];
                    byte[] cmd_buff;
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[4096];
                    // Only this buffer's Length is used, as the 65536-byte ceiling for the
                    // announced total. The bytes themselves go into Data, which is sized exactly
                    // to that total.
                    byte[] DataBuffer = new byte[65536]; //ホストメモリ領域2の最大値
                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    uint r_offset = 0, bufferoffset = 0;
                    int len = 0;
                    bool firstFlag = true;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, 0, 0, msg_length);
                    stream.Write(cmdstr, 0, len);

                    // firstFlag forces the first read even though r_msg_total starts at 0. After
                    // that the loop runs while bytes are still owed, but success and every error
                    // leave it through break.
                    while (r_msg_total > bufferoffset || firstFlag)
                    {
                        if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                        {
                            _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);
                            if ((string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0) && (r_msg_total != 0))
                            {
                                //受信データを転送
                                if (firstFlag)
                                {
                                    // The total is checked once, on the first data packet. For
                                    // example, a total of 70000 is larger than 65536 and yields
                                    // API_RET_RETURN_CMD_ERR with Data still null.
                                    if (r_msg_total > (uint)DataBuffer.Length)
                                    {
                                        resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                                        break;
                                    }
                                    firstFlag = false;
                                    Data = new byte[r_msg_total];
                                }
                                // Each packet is appended at bufferoffset. A later ERR or timeout
                                // leaves Data allocated but only partly filled while an error code
                                // is returned.
                                Array.Copy(r_cmd_data, 0, Data, bufferoffset, msg_length);
                                bufferoffset = bufferoffset + msg_length;
                                if (bufferoffset >= r_msg_total)
                                {
                                    resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
                                    break;					//	読み取り指定数受け取った場合はトータルサイズ以外のチェックせずここで判断。
                                }
                                else
                                {
                                    _cm.CmdACK(stream);                    //	続きあるならACKを戻す。
                                }
                            }
                            else
                            {
                                // A reply that echoes the name with a zero total also ends up here
                                // and gives API_RET_RETURN_CMD_ERR.
                                if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                                {//エラー:総もち確認
                                    resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                                }
                                else
                                {
                                    resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                                }
                                break;
                            }
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                            break;
                        }

                    }
                }
                else
                {
                    resulttemp = -1;                  //未接続または接続が切れている。
                }
            }
            catch (IndexOutOfRangeException e)
            {
                resulttemp = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;							//配列オーバーしてしまう。
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }

            return resulttemp;
        }


        /// <summary>
        /// Sends IDCount IDs of four bytes each and starts recording. The payload is the 4-byte
        /// count followed by the ID bytes; for example, 3 IDs give 4 + 12 = 16 bytes.
        /// </summary>
        public int WRITE_Record_MonitorIDandStart(int IDCount, byte[] IDInfo)
        {
            int resulttemp = -1;                  //未接続または接続が切れている。

            // IDInfo must hold exactly IDCount * 4 bytes. This check runs before the try block, so
            // a null IDInfo throws NullReferenceException to the caller instead of returning a
            // code.
            if ((IDCount <= 0) || (IDInfo.Length != IDCount * 4)) return resulttemp = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;  //引数が不値

            CommonClass _cm = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();							//	待つ

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    string commandHeader = "W_ISP_RECORD_START";
                    byte[] cmdstr = new byte[4000];
                    byte[] cmd_buff;
                    byte[] cmd_data = new byte[2048];
                    byte[] r_cmd_buff = new byte[512];
                    byte[] r_cmd_data = new byte[2048];

                    ushort r_cmd_length = 0;
                    ushort msg_length = 0;
                    uint r_msg_number = 0; uint r_msg_total = 0;
                    int len = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    Array.Clear(cmd_data, 0, cmd_data.Length);
                    Array.Copy(BitConverter.GetBytes(IDCount), 0, cmd_data, 0, 4);
                    msg_length = (ushort)(msg_length + 4);
                    // cmd_data has 2048 bytes, so after the count at most 2044 bytes (511 IDs)
                    // fit. A larger IDInfo makes Array.Copy throw ArgumentException, which the
                    // bare catch returns as -1.
                    Array.Copy(IDInfo, 0, cmd_data, msg_length, IDInfo.Length);
                    msg_length = (ushort)(msg_length + IDInfo.Length);

                    cmd_buff = Encoding.ASCII.GetBytes(commandHeader);
                    // Here msg_length is passed both as the fifth argument and as the payload
                    // length, while the other MakePacket calls in this file pass 0 as the fifth
                    // argument.
                    len = _cm.MakePacket(cmdstr, cmd_buff, (ushort)cmd_buff.Length, cmd_data, msg_length, 0, msg_length);
                    stream.Write(cmdstr, 0, len);

                    if (stream.Read(cmdstr, 0, 4000) > MinPacketSize)
                    {
                        _cm.ParsePacket(cmdstr, r_cmd_buff, ref r_cmd_length, r_cmd_data, ref r_msg_total, ref r_msg_number, ref msg_length, out mAlarm, out mResetAct, out m_bRunning);
                        // Any reply that echoes the command name counts as success, whatever its
                        // payload, and no ACK or further read follows.
                        if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), commandHeader) == 0)
                        {
                            resulttemp = (int)APIReturnCode.API_RET_SUCCESS;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(r_cmd_buff, 0, r_cmd_length), "ERR") == 0)
                        {//エラー:総もち確認
                            resulttemp = Convert.ToInt32(Encoding.ASCII.GetString(r_cmd_data, 0, msg_length));
                        }
                        else
                        {
                            resulttemp = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;					//受信データ不正        
                        }
                    }
                    else
                    {
                        resulttemp = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;					//受信タイムアウト        
                    }
                }
                else
                {
                    resulttemp = -1;                  //未接続または接続が切れている。
                }
            }
            catch (IndexOutOfRangeException e)
            {
                resulttemp = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;							//配列オーバーしてしまう。
            }
            catch
            {
                resulttemp = -1;                  //未接続または接続が切れている。
            }
            finally
            {
                CMDSemaphore.Release();                 //リソースを開放する
            }

            return resulttemp;
        }
        #endregion
    }
}
