/*
 * Runs file and program operations on a remote CNC over the TCP connection held in m_TcpClient:
 * reading the current MDI lines, listing a directory, uploading a file or replacing the main
 * program, downloading, deleting, renaming and creating a directory. Each public method checks
 * that LocalIP and RemoteIP are set and takes CMDSemaphore, so only one command exchange uses the
 * stream at a time. It then builds a request with CommonClass.MakePacket, writes it, and reads
 * replies that CommonClass.ParsePacket splits into a command name, a payload and sizes; every
 * parsed reply also overwrites the shared mAlarm, mResetAct and m_bRunning fields. Transfers of
 * more than one packet are paced by CmdACK acknowledgements, and the methods that change the CNC
 * first call CheckPermOnWorking and Check_current_permission. Results come back as an int status:
 * an APIReturnCode value or a number taken from the server's reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Microsoft.Win32;
using CNCNetLib.CommonCommands;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// CNC MDI運転行情報を取得します。
        /// </summary>
        /// <param name="CodeCount">行数</param>
        /// <param name="LineNo">MDI運転の行No　配列</param>
        /// <param name="strCode">MDI運転の行コード　配列</param>
        /// <returns>エラーコード</returns>
        public int READ_MDI_current_code(ushort CodeCount, out uint[] LineNo, out string[] strCode)
        {
            // The success check near the end compares iRet with API_RET_SUCCESS, so any branch
            // that stores an error code here keeps the received bytes from being decompressed and
            // decoded.
            int iRet = 0;
            // Holds the compressed reply. It is sized from the total the server announces in its
            // first reply packet and filled chunk by chunk at offset TotalAcceptSize.
            byte[] bInflateData = null;
            byte[] readData = null;

            bool bReceiveDone = false;

            // Upper limit on the announced compressed size. A reply announcing more than 51200
            // bytes ends the call with API_RET_RETURN_NULL before any buffer is sized from it.
            uint dReadSize = 51200;

            // Both outputs stay null on every early return and every failure; they are only filled
            // after a successful reply has been decompressed.
            LineNo = null;
            strCode = null;

            // 入力チェック
            if (CodeCount > 50 || CodeCount == 0)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            // Missing endpoints are rejected before the semaphore is taken, so this return needs
            // no release.
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            readData = new byte[dReadSize];
            
            CommonClass commonClass = new CommonClass();
            try
            {
                // The semaphore is taken inside the try, so the finally releases it on every exit,
                // including the early returns for an oversized or empty reply further down.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The command name goes out in ASCII and must also come back in each normal
                    // data reply; that echo is how data packets are told apart from CLIENT_ACK and
                    // CLIENT_REQ_ERROR replies.
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_READ_MDI_RUNCODE;
                    byte[] bCommand = new byte[4000];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint TotalAcceptSize = 0;
                    // nSeq receives the packet length that MakePacket wrote into bCommand, and
                    // that length is the byte count handed to Write.
                    int nSeq = 0;
                    uint ReceiveSize = 0;
                    int iPointDecompressed = 0;

                    NetworkStream theStream = m_TcpClient.GetStream();
                    // mTimeout bounds each blocking Read. A timeout makes NetworkStream.Read throw
                    // an IOException, which the catch below turns into
                    // API_RET_NETWORK_CONNECT_ERR.
                    theStream.ReadTimeout = mTimeout;

                    //コマンド設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);

                    //　拡張情報(行数)　設定
                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    // The only request payload is CodeCount as 2 bytes in the machine's byte
                    // order, placed at offset 0, after which OptionData_length becomes 2.
                    Array.Copy(
                        BitConverter.GetBytes(CodeCount),
                        0,
                        bRxRequestData,
                        OptionData_length,
                        2);

                    OptionData_length += 2;

                    //コマンドパケットを作る
                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,
                        0,
                        0,
                        OptionData_length);
                    //サーバーへ送信
                    theStream.Write(bCommand, 0, nSeq);

                    //レスポンスを受け取る
                    if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                    {
                        //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                        commonClass.ParsePacket(
                            bCommand,
                            CommandString,
                            ref CMDNameString_length,
                            OptionData,
                            ref TotalDataSizeToAccept,
                            ref ReceiveSize,
                            ref OptionData_length,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning);

                        // ParsePacket has filled CommandString, OptionData and the announced
                        // total. The total is checked here because it is about to size
                        // bInflateData.
                        if (TotalDataSizeToAccept > dReadSize)
                        {
                            return (int)APIReturnCode.API_RET_RETURN_NULL;
                        }
                        // Sized once from the first reply. Later packets append into it at
                        // TotalAcceptSize, so the first announced total must cover every chunk
                        // that follows.
                        bInflateData = new byte[TotalDataSizeToAccept];
                        // A data reply must echo the request's command name and announce a
                        // non-zero total. An ACK meaning there is nothing to send, or an ERR
                        // reply, falls through to the branches further down.
                        if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == strCMDNameString
                            && TotalDataSizeToAccept != 0)
                        {
                            //Rx data（圧縮データ）をbInflateDataにコピーを保存
                            Array.Copy(OptionData, 0, bInflateData, TotalAcceptSize, OptionData_length);
                            // TotalAcceptSize serves both as the write offset for the next chunk
                            // and as the count compared against the announced total.
                            TotalAcceptSize += OptionData_length;

                            // 1度でデータ受信した場合は完了フラグ=true
                            if (TotalAcceptSize == TotalDataSizeToAccept)
                            {
                                // A reply that fits in one packet is complete at once; no ACK is
                                // written and the loop below is skipped.
                                bReceiveDone = true;
                            }
                            // サーバに受信完了通知
                            else
                            {
                                // When more data is announced, an ACK is written before the next
                                // Read. The loop repeats the same pacing after each chunk except
                                // the last.
                                commonClass.CmdACK(theStream);
                            }
                            //更に受信があるかサーバからでデータを受け取るまで
                            while (bReceiveDone == false && TotalAcceptSize < TotalDataSizeToAccept)
                            {
                                // ParsePacket runs again on each packet and rewrites
                                // TotalDataSizeToAccept, so the loop bound follows the latest
                                // announced total while bInflateData keeps the size taken from the
                                // first packet.
                                if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                                {
                                    commonClass.ParsePacket(
                                        bCommand,
                                        CommandString,
                                        ref CMDNameString_length,
                                        OptionData,
                                        ref TotalDataSizeToAccept,
                                        ref ReceiveSize,
                                        ref OptionData_length,
                                        out mAlarm,
                                        out mResetAct,
                                        out m_bRunning);

                                    // RX パケットにデータ受信完了が無し，受信サイズがゼロの場合、送受信途中の転送失敗
                                    if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_ACK && TotalDataSizeToAccept == 0)
                                    {
                                        // An ACK that announces a zero total ends the loop. No
                                        // error code is stored here, so iRet keeps the value it
                                        // already had.
                                        break;
                                    }
                                    // RX のパケットのcommandString パラメータに strCMDNameString（"R_MDI_RUNCODE"）と同じの場合（正常な受信結果）
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == strCMDNameString)
                                    {
                                        // A continuation chunk is appended directly after the
                                        // bytes already collected.
                                        Array.Copy(OptionData, 0, bInflateData, TotalAcceptSize, OptionData_length);
                                        TotalAcceptSize += OptionData_length;

                                        //受信完了した場合
                                        if (TotalAcceptSize >= TotalDataSizeToAccept)
                                        {
                                            // The final chunk gets no ACK; the loop exits straight
                                            // to the decoding step.
                                            bReceiveDone = true;
                                            break;
                                        }
                                        //サーバに今の受信完了を連絡する
                                        commonClass.CmdACK(theStream);
                                    }
                                    // RX のパケットのcommandString パラメータに "ERR" ( 送受信途中エラー) の場合は送受信ERR INFO 解析
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                                    {
                                        // The ERR payload is the error number as ASCII digits.
                                        // Text that is not a number makes Convert.ToInt32 throw,
                                        // and the catch then reports API_RET_NETWORK_CONNECT_ERR
                                        // instead.
                                        iRet = Convert.ToInt32(
                                            ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length));
                                        break;
                                    }
                                    else
                                    {
                                        // Any other command name in the middle of a transfer is
                                        // reported as API_RET_RETURN_CMD_ERR.
                                        iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                // RXパケット受信が不可の場合
                                else
                                {
                                    // A read of HEADER_SIZE bytes or fewer, including 0 when the
                                    // peer has closed the connection, counts as a broken
                                    // connection during the transfer.
                                    iRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                    break;
                                }
                            }
                        }
                        // 送受信不要の場合
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_ACK)
                        {
                            // An ACK in place of data means the server has nothing to send.
                            // TotalAcceptSize stays 0, so if iRet still equals API_RET_SUCCESS,
                            // the decoding step returns API_RET_RETURN_NULL.
                            bReceiveDone = true;
                        }
                        // RX のパケットのcommandString パラメータに "ERR" ( 送受信途中エラー) の場合は送受信ERR INFO 解析
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                        {
                            // An ERR reply to the request itself carries the error number as ASCII
                            // digits, parsed the same way as an ERR reply during the transfer.
                            iRet = Convert.ToInt32(
                                ASCIIEncoding.ASCII.GetString(OptionData,0,OptionData_length));
                        }
                        else
                        {
                            // A reply naming some other command is reported as
                            // API_RET_RETURN_CMD_ERR.
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // A first reply no longer than the header is reported as
                        // API_RET_NETWORK_TRANSFER rather than as a connection error.
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }

                    #region 受信パケットの受信処理完了後、受信ERRコードを確認し、エラーがなければ、受信できたパケットを復号化し、必要な情報を分析して返す。
                    // Decoding runs only when no branch above has stored an error code.
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        // A success with no bytes received, as after a bare ACK, yields
                        // API_RET_RETURN_NULL, and the outputs stay null.
                        if (TotalAcceptSize == 0)
                        {
                            return (int)APIReturnCode.API_RET_RETURN_NULL;
                        }
                        //　受信した圧縮CNCデータを復号化
                        commonClass.DecompressData(bInflateData, out readData);
                        // The decompressed layout is a 4-byte int, which becomes the method's
                        // return value, followed by CodeCount records of 260 bytes each: a 4-byte
                        // line number and then a 256-byte ASCII code field padded with NULs. For
                        // CodeCount 3 that is 4 + 3 × 260 = 784 bytes; record 2 starts at 4 + 2 ×
                        // 260 = 524, and its code text starts at 528.
                        iPointDecompressed = 0;

                        //復号化したデータの先頭(4Byte)を戻り値として読み取る
                        iRet = BitConverter.ToInt32(readData, iPointDecompressed);
                        // Once the transfer succeeds, the returned status is whatever int the CNC
                        // placed at the start of the data, not an APIReturnCode chosen here.
                        iPointDecompressed += 4;  //ポインター　データサイズ(4Byte)を移動

                        //　入力されたCodeCount（行数）に応じて、復号化されたデータから実行行番号およびコードを行毎に抽出し、出力引数で返す
                        LineNo = new uint[CodeCount];
                        strCode = new string[CodeCount];
                        for (int i = 0; i < CodeCount; i++)
                        {
                            // Each record's line number is read at the current offset, which then
                            // moves past the 4-byte field to the code text.
                            LineNo[i] = BitConverter.ToUInt32(readData, iPointDecompressed);
                            iPointDecompressed += 4;  //ポインター　データサイズ(4Byte)を移動
                            strCode[i] = ASCIIEncoding.ASCII.GetString(readData, iPointDecompressed, 256);
                            // Everything from the first NUL on is dropped; a 256-byte field with
                            // no NUL is kept whole.
                            strCode[i] = strCode[i].Split('\0')[0];
                            // The offset moves over the full fixed 256-byte field, whatever the
                            // length of the text, so the next record always starts 260 bytes after
                            // the previous one.
                            iPointDecompressed += 256;  //ポインター　データサイズ(256Byte)を移動
                        }
                    }
                    #endregion

                }
                else
                {
                    iRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                iRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return iRet;
        }

		/// <summary>
		/// Lists a CNC directory. The path gets a wildcard appended and is sent with
		/// CLIENT_REQ_LIST. The server answers with one packet per entry, each acknowledged, until
		/// an ACK with a zero total. Each FileList row holds the name, the second field as
		/// received, "File" or "Directory", and the decoded timestamp. FileList stays null when no
		/// entry arrives.
		/// </summary>
		public int READ_dir_list(string strPath, out string[,] FileList)
        {
			List<string> FileListArr = new List<string>();
			int nRet = 0;
			FileList = null;	

			// A path such as PROG\ becomes PROG\*.*, while a path without a trailing backslash is
			// rejected before the network is touched.
			if(strPath[strPath.Length-1] =='\\')
			{
				strPath = strPath + "*.*";
			}
			else
			{
				return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
			}


            // The endpoint check comes after the path check, so a bad path is reported even when
            // no connection is configured.
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            CommonClass commonClass = new CommonClass();
            try
            {
                // Taken inside the try, so the finally releases it after the whole listing
                // exchange, whichever way it ends.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_LIST;
                    byte[] bCommand = new byte[4096];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint ReceiveSize = 0;
                    int nSeq = 0;
                    NetworkStream theStream = m_TcpClient.GetStream();
                    theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定

                    //コマンド設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);

                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    // The path is encoded with mFileSystemEncoding rather than ASCII, and the
                    // entries that come back are decoded with the same encoding.
                    bRxRequestData = mFileSystemEncoding.GetBytes(strPath);
                    OptionData_length = (ushort)bRxRequestData.Length;

                    //コマンドパケットを作る
                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,0,0,
                        OptionData_length);

                    //サーバーへ送信
                    theStream.Write(bCommand, 0, nSeq);

                    // One packet arrives per directory entry, and each is acknowledged before the
                    // next Read.
                    while (true)
                    {
                        //レスポンスを受け取る
                        if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                        {
                            //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                            commonClass.ParsePacket(
                                bCommand,
                                CommandString,
                                ref CMDNameString_length,
                                OptionData,
                                ref TotalDataSizeToAccept,
                                ref ReceiveSize,
                                ref OptionData_length,
                                out mAlarm,
                                out mResetAct,
                                out m_bRunning);

                            //   サーバで終了を通知したとき
                            if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_ACK && TotalDataSizeToAccept == 0)
                            {
                                // The end marker is an ACK with a zero announced total, and it is
                                // not acknowledged back.
                                break;
                            }
                            else
                            {
                                // Every other packet, whatever its command name, is stored as one
                                // entry. The payload is a comma-separated record of name, a second
                                // field, an attribute and FAT-packed date and time numbers.
                                FileListArr.Add(mFileSystemEncoding.GetString(OptionData, 0, OptionData_length));
                            }

                            // The ACK asks for the next entry; the loop relies on it to keep the
                            // server sending.
                            commonClass.CmdACK(theStream);

                        }
                        else
                        {
                            // Entries gathered before the failed read are still converted below,
                            // so FileList can be filled even though API_RET_NETWORK_TRANSFER is
                            // returned.
                            nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                            break;
                        }
                    }
                    // With no entries FileList stays null, and the status alone tells success from
                    // failure.
                    if (FileListArr.Count > 0)
                    {
                        int i = 0;
                        FileList = new string[FileListArr.Count,4];

                        foreach (string strFileList in FileListArr)
                        {
                            // Fields are split on every comma, so the record is taken as exactly
                            // name, second field, attribute, date and time. A record with fewer
                            // than five fields makes the indexing throw, which the catch reports
                            // as API_RET_NETWORK_CONNECT_ERR.
                            string[] strRespone = strFileList.Split(',');

                            FileList[i, 0] = strRespone[0];
                            FileList[i, 1] = strRespone[1];
                            // Only the exact text "32" marks a file; every other attribute value,
                            // including other numbers, is shown as "Directory".
                            FileList[i, 2] = strRespone[2] == "32" ? "File" : "Directory";
                            int iYear = 0, iMonth = 0, iDay = 0, iHour = 0, iMinute = 0, iSecond = 0;
                            int iDate, iTime;
                            // Date or time text that does not parse falls back to 0, which the
                            // clamps below raise to the lowest values they allow.
                            if (!int.TryParse(strRespone[3],out iDate))iDate = 0;
                            if (!int.TryParse(strRespone[4], out iTime)) iTime = 0;
                            // FAT_TIMEDATE structures
                            // year since 1980 (7 bits) -> 127 - 1980
                            iYear = (int)((iDate >> 9) + 1980);
                            // A FAT date keeps the year offset from 1980 in bits 9-15. A negative
                            // parsed number would give a year below 1980, so it is raised to 1980.
                            if (iYear < 1980) iYear = 1980;
                            // month (4 bits) -> 1 - 12
                            iMonth = (int)((iDate & 0x1FF) >> 5);
                            // Month comes from bits 5-8 and day from bits 0-4; for low bits 110
                            // that gives 110 >> 5 = 3 and 110 & 0x1F = 14. Month is forced into
                            // 1-12 and day into 1-31 on their own, so a day the month lacks, such
                            // as 30 with month 2, still reaches the DateTime constructor. The
                            // constructor throws, the catch returns API_RET_NETWORK_CONNECT_ERR,
                            // and rows filled before that one remain in FileList.
                            if (iMonth < 1) iMonth = 1;
                            else if (iMonth > 12) iMonth = 12;
                            // day (5 bits) -> 1-> 31
                            iDay = (int)(iDate & 0x1F);
                            if (iDay < 1) iDay = 1;
                            else if (iDay > 31) iDay = 31;
                            // hours (5 bits) -> 0 - 23
                            iHour = (int)(iTime >> 11);
                            // Hour is taken from bits 11-15, and values above 23 become 0 rather
                            // than 23, unlike the other fields, which clamp to their maximum. A
                            // time of 35965 gives hour 35965 >> 11 = 17, minute (35965 & 0x7FF) >>
                            // 5 = 35 and second (35965 & 0x1F) << 1 = 58.
                            if (iHour < 0) iHour = 0;
                            else if (iHour > 23) iHour = 0;
                            // minutes (6 bits) -> 0 - 59
                            iMinute = (int)((iTime & 0x7FF) >> 5);
                            if (iMinute < 0) iMinute = 0;
                            else if (iMinute > 59) iMinute = 59;
                            // seconds -> 0 - 29 (x2)
                            iSecond = (int)((iTime & 0x1F) << 1);
                            // Seconds are stored in 2-second units, so only even seconds come out,
                            // up to 62 before clamping to 59.
                            if (iSecond < 0) iSecond = 0;
                            else if (iSecond > 59) iSecond = 59;
                            DateTime modifiedDate=new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
                            
                            // In this custom format, '/' and ':' are replaced by the current
                            // culture's date and time separators, so the text can differ between
                            // machines.
                            FileList[i, 3] = modifiedDate.ToString("yyyy/MM/dd HH:mm:ss");
                            i++;
                        }
                    }
                    
                    
                }
                else
                {
                    // A configured but disconnected client is reported the same way as missing
                    // endpoints.
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// CNCへUPLOADする。
        /// </summary>
        /// <param name="strSrc">LOCALファイルパス</param>
        /// <param name="strDst">CNCファイルパス</param>
        /// <param name="Percent">出力:転送状況</param>
        /// <returns>エラーコード</returns>
        public int UPLOAD_file(string strSrc, string strDst, ref uint Percent)
        {
            // nRet first holds the CheckPermOnWorking result and is reused for the transfer status
            // afterwards.
            int nRet = 0;
            ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;

            // Declared outside the try, so the finally can close the file on every exit after it
            // is opened, including breaks, early returns and exceptions.
            FileStream fs = null;

            Percent = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            //AUTO 운전중 CHECK
            nRet = CheckPermOnWorking();
            // Any non-zero result from the running-state check is returned unchanged, before the
            // permission check or any file access.
            if (nRet != 0)
            {
                return nRet;
            }

            //권한체크
            nRet = Check_current_permission(dPermType);
            // Only a negative permission result is refused, and it is replaced by
            // API_RET_USER1_PERM_ERR whatever its value.
            if (nRet < 0) return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            CommonClass commonClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_WRITE;
                    byte[] bCommand = new byte[4096];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    byte[] bFileData = new byte[4096];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint ReceiveSize = 0;
                    int nSeq = 0;
                    bool bEnd = false;

                    UInt64 totalSize = 0;

                    uint readSize;
                    // Each data packet carries at most 3000 file bytes, read into the 4096-byte
                    // bFileData.
                    uint dFileDataSize = 3000;

                    FileInfo fileinfo = new FileInfo(strSrc);
                    string sFileInfo;
                    UInt64 FileSize = 0;

                    NetworkStream theStream = m_TcpClient.GetStream();

                    // The local file is checked and opened after the semaphore is taken. A missing
                    // file returns API_RET_FILE_ACC_ERR_CLIENT, and the finally still releases the
                    // semaphore.
                    if (fileinfo.Exists)
                    {
                        fs = new FileStream(strSrc, FileMode.Open, FileAccess.Read);
                        FileSize = (UInt64)fileinfo.Length;
                    }
                    else
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;

                    theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定
                    // The CNC path is uppercased, and the header payload is "DST,SIZE", such as
                    // "PROG.NC,7000" for a 7000-byte file, encoded with mFileSystemEncoding.
                    strDst = strDst.ToUpper();
                    sFileInfo = String.Format("{0},{1}", strDst, FileSize);

                    //　コマンドパケット　設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    bRxRequestData = mFileSystemEncoding.GetBytes(sFileInfo);
                    OptionData_length = (ushort)bRxRequestData.Length;

                    //コマンドパケットを作る
                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,
                        0,
                        0,
                        OptionData_length);
                    //サーバーへ送信
                    theStream.Write(bCommand, 0, nSeq);

                    //レスポンスを受け取る
                    if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                    {
                        //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                        commonClass.ParsePacket(
                            bCommand,
                            CommandString,
                            ref CMDNameString_length,
                            OptionData,
                            ref TotalDataSizeToAccept,
                            ref ReceiveSize,
                            ref OptionData_length,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning);

                        // The server must ACK the header before any file bytes are sent. An ERR
                        // reply here carries a comma-separated payload whose first field is the
                        // error number.
                        if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_ACK)
                        {
                            // Seq numbers the data packets from 0 and is incremented after each
                            // packet is built.
                            int Seq = 0;
                            //送信するとき
                            if (FileSize == 0)
                            {
                                nSeq = commonClass.MakePacket(
                                   bCommand,
                                   CMDNameString,
                                   (ushort)CMDNameString.Length,
                                   bFileData,
                                   0,
                                   (uint)Seq,
                                   0);
                            }
                            // One chunk per round trip: read up to 3000 bytes, send them with the
                            // file size and sequence number, then wait for the reply before the
                            // next chunk. A 7000-byte file goes out as 3000, 3000 and 1000 bytes
                            // with Seq 0, 1 and 2, and Percent 42, 85 and 100. A 0-byte file still
                            // sends one packet with no data, and Percent goes straight to 100.
                            while (!bEnd)
                            {
                                // readSize is the smaller of the bytes left and 3000, so the last
                                // chunk is short and totalSize lands exactly on FileSize.
                                readSize = ((uint)(FileSize - totalSize) < dFileDataSize) ? (uint)(FileSize - totalSize) : dFileDataSize;
                                fs.Read(bFileData, 0, (int)readSize);
                                nSeq = commonClass.MakePacket(
                                    bCommand,
                                    CMDNameString,
                                    (ushort)CMDNameString.Length,
                                    bFileData,
                                    (uint)FileSize,
                                    (uint)Seq++,
                                    (ushort)readSize);
                                theStream.Write(bCommand, 0, nSeq);
                                totalSize += readSize;

                                // Percent uses integer division and rounds down, so 6000 of 7000
                                // bytes gives 85, not 86.
                                if(FileSize != 0 )
                                Percent = (uint)(totalSize * 100 / (FileSize));
                                else
                                Percent = 100;

                                // Each chunk must be answered before the next one is read from
                                // disk; a missing or short answer ends the upload with
                                // API_RET_NETWORK_TRANSFER.
                                if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                                {
                                    commonClass.ParsePacket(
                                        bCommand,
                                        CommandString,
                                        ref CMDNameString_length,
                                        OptionData,
                                        ref TotalDataSizeToAccept,
                                        ref ReceiveSize,
                                        ref OptionData_length,
                                        out mAlarm,
                                        out mResetAct,
                                        out m_bRunning);

                                    // An ACK means the chunk was accepted and the loop continues.
                                    // An ERR reply here carries the whole payload as the error
                                    // number, unlike the comma-split ERR reply to the header.
                                    if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                            == CommonCommands.Define_Commands.CLIENT_ACK)
                                    {
                                    }
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                                    {
                                        nRet = Convert.ToInt32(
                                            ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                                // The loop ends normally only when the bytes sent equal the file
                                // size. An error above breaks out earlier with nRet set and
                                // Percent left at the last value reached.
                                if (totalSize == FileSize)
                                {
                                    bEnd = true;
                                    Percent = 100;
                                    break;
                                }
                            }
                        }
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                        {
                            // Only the first comma-separated field is the error number; -1 is
                            // reported as API_RET_DISK_ERR, and any other number is returned as
                            // sent.
                            string[] result= ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length).Split(',');
                            nRet = Convert.ToInt32(result[0]);
                            if(nRet == -1) nRet = (int)APIReturnCode.API_RET_DISK_ERR;
                        }
                        else
                        {
                            // A reply to the header that is neither ACK nor ERR is reported as
                            // API_RET_RETURN_CMD_ERR, and no file bytes are sent.
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Closing the local file here covers the success path, every break, the
                // missing-file return and exceptions alike.
                if (fs != null)
                    fs.Close();
                CMDSemaphore.Release();
            }
            return nRet;
        }
        
        /// <summary>
        /// CNCへUPLOAD　AND REPLACE MAIN PROGRAM FILE
        /// </summary>
        /// <param name="strSrc">LOCALファイルパス</param>
        /// <param name="strDst">CNCファイルパス</param>
        /// <param name="Percent">出力:転送状況</param>
        /// <returns>エラーコード</returns>
        public int UPLOAD_AND_REPLACE_MAIN_FILE(string strSrc, string strDst, ref uint Percent)
        {
            int nRet = 0;
            ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;

            FileStream fs = null;

            Percent = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            //AUTO 운전중 CHECK
            nRet = CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }

            //권한체크
            nRet = Check_current_permission(dPermType);
            if (nRet < 0) return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            CommonClass commonClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The header, chunking, ACK pacing, progress and error mapping are the same as
                    // in UPLOAD_file; only this request name differs, so any change to the
                    // transfer exchange has to be made in both methods.
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_UL_REPLACE_NC_MAIN;
                    byte[] bCommand = new byte[4096];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    byte[] bFileData = new byte[4096];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint ReceiveSize = 0;
                    int nSeq = 0;
                    bool bEnd = false;

                    UInt64 totalSize = 0;

                    uint readSize;
                    uint dFileDataSize = 3000;

                    FileInfo fileinfo = new FileInfo(strSrc);
                    string sFileInfo;
                    UInt64 FileSize = 0;
                    

                    NetworkStream theStream = m_TcpClient.GetStream();

                    // The local file is opened only after the semaphore is held, and a missing
                    // file returns API_RET_FILE_ACC_ERR_CLIENT through the finally.
                    if (fileinfo.Exists)
                    {
                        fs = new FileStream(strSrc, FileMode.Open, FileAccess.Read);
                        FileSize = (UInt64)fileinfo.Length;
                    }
                    else
                        return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;

                    theStream.ReadTimeout = mTimeout;    //ms단위의 타임아웃을 설정
                    // The destination is uppercased and sent as "DST,SIZE", exactly as for a plain
                    // upload.
                    strDst = strDst.ToUpper();
                    sFileInfo = String.Format("{0},{1}", strDst, FileSize);

                    //　コマンドパケット　設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    bRxRequestData = mFileSystemEncoding.GetBytes(sFileInfo);
                    OptionData_length = (ushort)bRxRequestData.Length;

                    //コマンドパケットを作る
                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,
                        0,
                        0,
                        OptionData_length);
                    //サーバーへ送信
                    theStream.Write(bCommand, 0, nSeq);

                    //レスポンスを受け取る
                    if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                    {
                      
                        //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                        commonClass.ParsePacket(
                            bCommand,
                            CommandString,
                            ref CMDNameString_length,
                            OptionData,
                            ref TotalDataSizeToAccept,
                            ref ReceiveSize,
                            ref OptionData_length,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning);

                        if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_ACK)
                        {
                            int Seq = 0;
                            //送信するとき
                            if (FileSize == 0)
                            {
                                nSeq = commonClass.MakePacket(
                                   bCommand,
                                   CMDNameString,
                                   (ushort)CMDNameString.Length,
                                   bFileData,
                                   0,
                                   (uint)Seq,
                                   0);
                            }
                            // The same one-chunk-per-reply loop as UPLOAD_file: at most 3000 bytes
                            // per packet, Seq counting from 0, and an ACK awaited after every
                            // chunk.
                            while (!bEnd)
                            {
                                readSize = ((uint)(FileSize - totalSize) < dFileDataSize) ? (uint)(FileSize - totalSize) : dFileDataSize;
                                fs.Read(bFileData, 0, (int)readSize);
                                nSeq = commonClass.MakePacket(
                                    bCommand,
                                    CMDNameString,
                                    (ushort)CMDNameString.Length,
                                    bFileData,
                                    (uint)FileSize,
                                    (uint)Seq++,
                                    (ushort)readSize);
                                theStream.Write(bCommand, 0, nSeq);
                                totalSize += readSize;

                                if(FileSize != 0 )
                                Percent = (uint)(totalSize * 100 / (FileSize));
                                else
                                Percent = 100;

                                if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                                {
                                    commonClass.ParsePacket(
                                        bCommand,
                                        CommandString,
                                        ref CMDNameString_length,
                                        OptionData,
                                        ref TotalDataSizeToAccept,
                                        ref ReceiveSize,
                                        ref OptionData_length,
                                        out mAlarm,
                                        out mResetAct,
                                        out m_bRunning);

                                    if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                            == CommonCommands.Define_Commands.CLIENT_ACK)
                                    {
                                    }
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                                    {
                                        nRet = Convert.ToInt32(
                                            ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                                if (totalSize == FileSize)
                                {
                                    bEnd = true;
                                    Percent = 100;
                                    break;
                                }
                            }
                        }
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                        {
                            // Only the first comma-separated field counts, and -1 is reported as
                            // API_RET_DISK_ERR.
                            string[] result = ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length).Split(',');
                            nRet = Convert.ToInt32(result[0]);
                            if (nRet == -1) nRet = (int)APIReturnCode.API_RET_DISK_ERR;
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                CMDSemaphore.Release();
            }
            return nRet;
        }


       /// <summary>
       /// Copies a CNC file to a local path. The local file is recreated first, then
       /// CLIENT_REQ_READ with the uppercased CNC path is sent, and the reply chunks are written in
       /// arrival order.
       /// </summary>
       public int DOWNLOAD_file(string strSrc, string strDst, ref uint Percent)
        {
            int nRet = 0;
            ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;

            FileStream fs = null;

            Percent = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            //AUTO 운전중 CHECK
            nRet = CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }

            //ファイル作成
                        
            try
            {
                // Any existing local file is removed so that FileMode.CreateNew can succeed.
                // File.Delete does not fail when the file is absent, so an exception here means
                // the path cannot be deleted or created, and it is reported as
                // API_RET_FILE_ACC_ERR_CLIENT.
                File.Delete(strDst);
                fs = new FileStream(strDst, FileMode.CreateNew, FileAccess.ReadWrite);
            }
            catch
            {
                if (fs != null)
                    fs.Close();
                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
            }

            //権限チェック
            nRet = Check_current_permission(dPermType);
            // The permission check comes after the local file is created, so on refusal the handle
            // is closed here, outside the try whose finally would otherwise close it.
            if (nRet < 0)
            {
                fs.Close();
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;
            }

            CommonClass commonClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_READ;
                    byte[] bCommand = new byte[4096];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    byte[] bFileData = new byte[4096];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint ReceiveSize = 0;
                    int nSeq = 0;
                    bool bEnd = false;

                    UInt64 totalSize = 0;

                    // Bytes are written straight to the writer's BaseStream, which is the fs
                    // opened above, so the StreamWriter's own text buffer is never used and
                    // closing fs in the finally flushes the data.
                    StreamWriter sw = new StreamWriter(fs);
                    Stream streamWriter = sw.BaseStream;

                    NetworkStream theStream = m_TcpClient.GetStream();
                    theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定
                    // The CNC source path is uppercased before it is encoded with
                    // mFileSystemEncoding, as the upload methods do with their destination.
                    strSrc = strSrc.ToUpper();
                    //　コマンドパケット　設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    bRxRequestData = mFileSystemEncoding.GetBytes(strSrc);
                    OptionData_length = (ushort)bRxRequestData.Length;

                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,
                        0,
                        0,
                        OptionData_length);

                    //　コマンドデータ送信
                    theStream.Write(bCommand, 0, nSeq);

                    //　レスポンスを受け取る
                    if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                    {
                        //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                        commonClass.ParsePacket(
                            bCommand,
                            CommandString,
                            ref CMDNameString_length,
                            OptionData,
                            ref TotalDataSizeToAccept,
                            ref ReceiveSize,
                            ref OptionData_length,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning);

                        // A data reply echoes CLIENT_REQ_READ and announces the full file size in
                        // TotalDataSizeToAccept.
                        if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_READ)
                        {
                            //サーバーからのResponース
                            streamWriter.Write(OptionData, 0, OptionData_length);
                            totalSize = totalSize + OptionData_length;

                            if (totalSize == TotalDataSizeToAccept)
                            {
                                bEnd = true;
                                // A file that fits in the first chunk is complete here too.
                                Percent = 100;
                            }
                            
                            // Unlike the MDI read, the first chunk is always acknowledged, even
                            // when it already completes the file.
                            commonClass.CmdACK(theStream);
                            //以下の受信処理が続く
                            while (!bEnd && totalSize < TotalDataSizeToAccept)
                            {

                                if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                                {
                                    commonClass.ParsePacket(
                                        bCommand,
                                        CommandString,
                                        ref CMDNameString_length,
                                        OptionData,
                                        ref TotalDataSizeToAccept,
                                        ref ReceiveSize,
                                        ref OptionData_length,
                                        out mAlarm,
                                        out mResetAct,
                                        out m_bRunning);

                                    // An ACK with a zero announced total ends the download early
                                    // without setting an error, and the bytes already written stay
                                    // in the local file.
                                    if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_ACK && TotalDataSizeToAccept == 0)
                                    {
                                        break;
                                    }
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_REQ_READ)
                                    {
                                        // Inside the loop, the ACK goes out before the chunk is
                                        // written to disk, and every chunk, the last included, is
                                        // acknowledged.
                                        totalSize += OptionData_length;
                                        commonClass.CmdACK(theStream);
                                        streamWriter.Write(OptionData, 0, OptionData_length);
                                        // Percent rounds down, so 4500 of 12000 bytes gives 37.
                                        if (TotalDataSizeToAccept != 0)
                                            Percent = (uint)(totalSize * 100 / TotalDataSizeToAccept);
                                        else
                                            Percent = 100;
                                        // Reaching or passing the announced size ends the loop and
                                        // forces Percent to 100.
                                        if (totalSize >= TotalDataSizeToAccept)
                                        {
                                            bEnd = true;
                                            Percent = 100;
                                            break;
                                        }
                                        
                                    }
                                    else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                                        == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                                    {
                                        // An ERR reply during the transfer carries the error
                                        // number as ASCII digits; non-numeric text throws, and the
                                        // catch reports API_RET_NETWORK_CONNECT_ERR.
                                        nRet = Convert.ToInt32(
                                            ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A read no longer than the header during the transfer is
                                    // reported as API_RET_NETWORK_TRANSFER, and the partial local
                                    // file is kept.
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }

                        }
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                        {
                            nRet = Convert.ToInt32(
                                ASCIIEncoding.ASCII.GetString(OptionData, 0, OptionData_length));
                        }
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                           == Define_Commands.CLIENT_ACK) // サーバでファイルがない事
                        {
                            // A bare ACK in reply to the request is taken as success, and the
                            // freshly created local file is left empty.
                            nRet = (int)APIReturnCode.API_RET_SUCCESS;
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // The local file is closed on every path that got this far, including exceptions
                // and the breaks out of the loop.
                if (fs != null)
                    fs.Close();
                CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// CNCのファイル、ディレクトリを削除する。
        /// </summary>
        /// <param name="strDeleteFile">　CNCの実際のファイルパス</param>
        /// <returns>エラーコード</returns>
       public int DELETE_file(string strDeleteFile)
       {
           int nRet = 0;
           ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;
           if (LocalIP == null || RemoteIP == null)
           {
               return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
           }

           //AUTO 운전중 CHECK
           nRet = CheckPermOnWorking();
           if (nRet != 0)
           {
               return nRet;
           }

           //権限チェック
           nRet = Check_current_permission(dPermType);
           if (nRet < 0) return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

           CommonClass commonClass = new CommonClass();
           try
           {
               // The semaphore is held for the whole single request and reply, and the finally
               // releases it.
               CMDSemaphore.WaitOne();

               if (m_TcpClient != null && m_TcpClient.Connected)
               {
                   string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_DELETE;
                   byte[] bCommand = new byte[4096];
                   byte[] CMDNameString = new byte[512];
                   byte[] bRxRequestData = new byte[0x800];
                   byte[] CommandString = new byte[512];
                   byte[] OptionData = new byte[0x800];
                   ushort CMDNameString_length = 0;
                   ushort OptionData_length = 0;
                   uint TotalDataSizeToAccept = 0;
                   uint ReceiveSize = 0;
                   int nSeq = 0;

                   NetworkStream theStream = m_TcpClient.GetStream();
                   theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定
                   
                   //　コマンドパケット　設定
                   Array.Clear(CMDNameString, 0, CMDNameString.Length);
                   CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                   Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                   // The path is sent as given, without the uppercasing that upload, download and
                   // rename apply.
                   bRxRequestData = mFileSystemEncoding.GetBytes(strDeleteFile);
                   OptionData_length = (ushort)bRxRequestData.Length;

                   nSeq = commonClass.MakePacket(
                       bCommand,
                       CMDNameString,
                       (ushort)CMDNameString.Length,
                       bRxRequestData,
                       0,
                       0,
                       OptionData_length);

                   //　コマンドデータ送信
                   theStream.Write(bCommand, 0, nSeq);

                   //　レスポンスを受け取る
                   if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                   {
                       //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                       commonClass.ParsePacket(
                           bCommand,
                           CommandString,
                           ref CMDNameString_length,
                           OptionData,
                           ref TotalDataSizeToAccept,
                           ref ReceiveSize,
                           ref OptionData_length,
                           out mAlarm,
                           out mResetAct,
                           out m_bRunning);

                       if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                           == CommonCommands.Define_Commands.CLIENT_ACK) //ファイルOK
                       {
                           // A CLIENT_ACK reply is the only result treated as a successful delete.
                           nRet = (int)APIReturnCode.API_RET_SUCCESS;
                       }
                          
                       else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                           == CommonCommands.Define_Commands.CLIENT_REQ_ERROR)
                       {
                           // Any ERR reply is reported as API_RET_FILE_PATH_NOT_EXIST; its payload
                           // is not read.
                           nRet = (int)APIReturnCode.API_RET_FILE_PATH_NOT_EXIST;
                       }
                       else
                       {
                           nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                       }

                   }
                   else
                   {
                       // A reply no longer than the header is reported as
                       // API_RET_NETWORK_TRANSFER.
                       nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                   }
               }
               else
               {
                   nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
               }
           }
           catch
           {
               nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
           }
           finally
           {
               CMDSemaphore.Release();
           }
           return nRet;
        }
        /// <summary>
        /// CNCのファイル、ディレクトリの名称を変更する。
        /// </summary>
        /// <param name="strSrc">strDstに変更するファイル、ディレクトリ名称</param>
        /// <param name="strDst">　CNCの変更後のファイル、ディレクトリの名称</param>
        /// <returns>エラーコード</returns>
       public int RENAME_file(string strSrc, string strDst)
       {
           int nRet = 0;
           ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;
           if (LocalIP == null || RemoteIP == null)
           {
               return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
           }

           //AUTO 운전중 CHECK
           nRet = CheckPermOnWorking();
           if (nRet != 0)
           {
               return nRet;
           }
           
           //権限チェック
           nRet = Check_current_permission(dPermType);
           if (nRet < 0) return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

           CommonClass commonClass = new CommonClass();
           try
           {
               // Held across the single request and reply; the finally releases it on every exit.
               CMDSemaphore.WaitOne();

               if (m_TcpClient != null && m_TcpClient.Connected)
               {
                   string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_RENAME;
                   byte[] bCommand = new byte[4096];
                   byte[] CMDNameString = new byte[512];
                   byte[] bRxRequestData = new byte[0x800];
                   byte[] CommandString = new byte[512];
                   byte[] OptionData = new byte[0x800];
                   ushort CMDNameString_length = 0;
                   ushort OptionData_length = 0;
                   uint TotalDataSizeToAccept = 0;
                   uint ReceiveSize = 0;
                   int nSeq = 0;
                   // Both names go in one payload as "SRC,DST" and are uppercased together, so
                   // "a.nc" and "b.nc" become "A.NC,B.NC".
                   string pathInfos = String.Format("{0},{1}", strSrc, strDst).ToUpper();

                   NetworkStream theStream = m_TcpClient.GetStream();
                   theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定
                  
                   
                   //　コマンドパケット　設定
                   Array.Clear(CMDNameString, 0, CMDNameString.Length);
                   CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                   Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                   bRxRequestData = mFileSystemEncoding.GetBytes(pathInfos);
                   OptionData_length = (ushort)bRxRequestData.Length;

                   nSeq = commonClass.MakePacket(
                       bCommand,
                       CMDNameString,
                       (ushort)CMDNameString.Length,
                       bRxRequestData,
                       0,
                       0,
                       OptionData_length);

                   //　コマンドデータ送信
                   theStream.Write(bCommand, 0, nSeq);

                   //　レスポンスを受け取る
                   if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                   {
                       //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                       commonClass.ParsePacket(
                           bCommand,
                           CommandString,
                           ref CMDNameString_length,
                           OptionData,
                           ref TotalDataSizeToAccept,
                           ref ReceiveSize,
                           ref OptionData_length,
                           out mAlarm,
                           out mResetAct,
                           out m_bRunning);

                       if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                           == CommonCommands.Define_Commands.CLIENT_ACK) //ファイルOK
                       {
                           nRet = (int)APIReturnCode.API_RET_SUCCESS;
                       }
                       else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                           == Define_Commands.CLIENT_REQ_ERROR)
                       {
                           // Any ERR reply is reported as API_RET_FILE_ACC_ERR_SERVER without
                           // reading its payload.
                           nRet = (int)APIReturnCode.API_RET_FILE_ACC_ERR_SERVER;
                       }
                       else
                       {
                           // A reply naming an unexpected command is reported as
                           // API_RET_RETURN_CMD_ERR.
                           nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                       }

                   }
                   else
                   {
                       nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                   }
               }
               else
               {
                   nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
               }
           }
           catch
           {
               nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
           }
           finally
           {
               CMDSemaphore.Release();
           }
           return nRet;
        }

        #region  ディレクトリ作成
        /// <summary>
        /// CNCへディレクトリ作成
        /// </summary>
        /// <param name="strDirectory">CNCへ作成するディレクトリ</param>
        /// <returns>エラーコード</returns>
        public int MAKE_directory(string strDirectory)
        {
            int nRet = 0;
            ushort dPermType = Define_Commands.PERMISSON_TYPE_OP1;
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            //AUTO 운전중 CHECK
            nRet = CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            //ディレクトリパス確認
            MatchCollection matches = Regex.Matches(strDirectory, @"\\");
            // The pattern @"\\" matches a single backslash, so "NEWDIR" and "\NEWDIR" pass while
            // "\A\B", with two backslashes, is rejected with API_RET_INPUT_PARAM_ERR. This check
            // runs after the running-state check and before the permission check.
            if (matches.Count > 1)    //区切り文字が2つ以上の場合はエラー
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }


            //権限チェック
            nRet = Check_current_permission(dPermType);
            if (nRet < 0) return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            CommonClass commonClass = new CommonClass();
            try
            {
                // The semaphore is taken only after the path and permission checks pass, so those
                // returns need no release.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMDNameString = CommonCommands.Define_Commands.CLIENT_REQ_MKD;
                    byte[] bCommand = new byte[4096];
                    byte[] CMDNameString = new byte[512];
                    byte[] bRxRequestData = new byte[0x800];
                    byte[] CommandString = new byte[512];
                    byte[] OptionData = new byte[0x800];
                    ushort CMDNameString_length = 0;
                    ushort OptionData_length = 0;
                    uint TotalDataSizeToAccept = 0;
                    uint ReceiveSize = 0;
                    int nSeq = 0;

                    NetworkStream theStream = m_TcpClient.GetStream();
                    theStream.ReadTimeout = mTimeout;    //ms単位のタイムアウトを設定

                    //　コマンドパケット　設定
                    Array.Clear(CMDNameString, 0, CMDNameString.Length);
                    CMDNameString = ASCIIEncoding.ASCII.GetBytes(strCMDNameString);
                    Array.Clear(bRxRequestData, 0, bRxRequestData.Length);
                    // The directory name is sent in mFileSystemEncoding without uppercasing,
                    // unlike the upload and rename paths.
                    bRxRequestData = mFileSystemEncoding.GetBytes(strDirectory);
                    OptionData_length = (ushort)bRxRequestData.Length;

                    nSeq = commonClass.MakePacket(
                        bCommand,
                        CMDNameString,
                        (ushort)CMDNameString.Length,
                        bRxRequestData,
                        0,
                        0,
                        OptionData_length);

                    //　コマンドデータ送信
                    theStream.Write(bCommand, 0, nSeq);

                    //　レスポンスを受け取る
                    if (theStream.Read(bCommand, 0, 4000) > CommonClass.HEADER_SIZE)
                    {
                        //サーバーからのレスポンスから実際のデータを分析してa変数に代入保存
                        commonClass.ParsePacket(
                            bCommand,
                            CommandString,
                            ref CMDNameString_length,
                            OptionData,
                            ref TotalDataSizeToAccept,
                            ref ReceiveSize,
                            ref OptionData_length,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning);

                        if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_ACK) //ディレクトリ作成 OK
                        {
                            nRet = (int)APIReturnCode.API_RET_SUCCESS;
                        }
                        else if (ASCIIEncoding.ASCII.GetString(CommandString, 0, CMDNameString_length)
                            == CommonCommands.Define_Commands.CLIENT_REQ_ERROR) //ディレクトリ作成 NG
                        {
                            // Any ERR reply is reported as API_RET_FILE_ACC_ERR_SERVER; the
                            // server's payload is not read.
                            nRet = (int)APIReturnCode.API_RET_FILE_ACC_ERR_SERVER;
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception during the exchange, a read timeout included, is reported as
                // API_RET_NETWORK_CONNECT_ERR.
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return nRet;
        }
        #endregion
    }
}
