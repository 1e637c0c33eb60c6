/*
 * Reads and writes coordinate data on a networked CNC by exchanging tagged binary packets over the
 * class's shared TCP connection. Each method checks its arguments and builds a payload of
 * fixed-width values in BitConverter's byte order. Most methods then wait on CMDSemaphore, so only
 * one request and reply use the stream at a time, and let CommonClass.MakePacket frame the payload
 * with the ASCII command tag. On the reply, ParsePacket splits out the tag and payload and
 * refreshes the shared mAlarm, mResetAct and m_bRunning fields. A reply tagged like the request is
 * decoded, an ERR tag carries an ASCII error number, any other tag gives -38, a short read -9 and
 * an exception -1. The general-purpose read and write also move data in fragments, acknowledged
 * one piece at a time.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Management;

namespace CNCNetLib
{
    /// <summary>
    /// CNC Information API 類別
    /// </summary>
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// 取得CNC目前的座標資訊
        /// </summary>       
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Unit">設定回傳單位 (0:mm 1:inch)</param>
        /// <param name="AxisName">回傳軸向代碼</param>
        /// <param name="Coor_Mach">機械座標系內顯示的座標值</param>
        /// <param name="Coor_Abs">絕對座標系內顯示的座標值</param>
        /// <param name="Coor_Rel">相對座標系內顯示的座標值</param>
        /// <param name="Coor_Res">剩餘座標系內顯示的座標值</param>
        /// <param name="Coor_Offset">總偏移座標顯示的座標值</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int READ_POSITION(UInt16 Channel, UInt16 Unit, out string[] AxisName, out double[] Coor_Mach, out double[] Coor_Abs, out double[] Coor_Rel, out double[] Coor_Res,out double[] Coor_Offset)
        {
            int iResult = 0;
            // Every output starts as null, so any early return below leaves them null rather than
            // partly filled.
            AxisName = null;
            Coor_Mach = null;
            Coor_Abs = null;
            Coor_Rel = null;
            Coor_Res = null;
            Coor_Offset = null;

            // The Channel argument is overwritten here, so the request always carries channel 0
            // whatever the caller passed.
            Channel = 0;

            // Missing endpoint settings return -1 before the semaphore is taken. This is the same
            // code used further down for a missing or closed connection.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // Only 0 (mm) and 1 (inch) are accepted. Any other unit returns -17, the argument
            // error code these methods share.
            if ((Unit != 0) && (Unit != 1))
            {
                return -17;
            }            

            CommonClass cmclass = new CommonClass();
            try
            {                
                // Holding the semaphore keeps another call from writing or reading the shared
                // stream during this exchange. The finally block releases it on every path,
                // including the return -999 taken inside the try.
                CMDSemaphore.WaitOne();                
                if (m_TcpClient !=null && m_TcpClient.Connected)
                {                    
                    string SendTag = "R_POSITION";
                    UInt16 RcvCMDSize = 0;
                    // SendBuf holds the outgoing packet and, after the write, the raw reply that
                    // the coordinates are decoded from.
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];                    
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;


                    int iTotalSndCMDSize = 0;
                    int iNumberOfCoordinate = 0;

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    // A read that waits longer than mTimeout throws, and the catch turns that into
                    // -1.
                    NetStream.ReadTimeout = mTimeout;

                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    // GetBytes replaces the cleared 512-byte array with one exactly as long as the
                    // tag. From here on, SendTag_bytes.Length is the tag length used both for
                    // framing and for finding the payload in the reply.
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    // Payload is the channel and then the unit, two bytes each, 4 bytes in all.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Unit), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    // MakePacket writes header, tag and payload into SendBuf and returns the byte
                    // count to send. The two zeros fill the total-size and fragment-number slots
                    // that WRITE_GPOSITION uses for its data fragments.
                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize);
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);

                   
                    // Only one Read is made, so the whole reply must arrive in that call (at most
                    // 4000 bytes). MinPacketSize bytes or fewer count as no reply and give -9.
                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {                          
                        // ParsePacket puts the reply tag in RcvBuf and the payload in RcvBytes. It
                        // reuses SndBytesSize to return the payload length, and it overwrites the
                        // shared alarm, reset and running fields.
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0)
                        {
                            // Coordinates are read straight from the raw reply, starting just past
                            // the header and the echoed tag, rather than from RcvBytes.
                            int iTmp = CommonClass.HEADER_SIZE + SendTag_bytes.Length;
                            // A matching tag with an empty payload is reported as -999.
                            if (SndBytesSize == 0)
                                return -999;
                            // Each axis record is 44 bytes: a 4-byte ASCII name followed by five
                            // doubles. For example, a 132-byte payload gives 3 axes, and any
                            // remainder under 44 bytes is dropped by the integer division.
                            iNumberOfCoordinate = SndBytesSize / 44;
                            AxisName = new string[iNumberOfCoordinate];
                            Coor_Mach = new double[iNumberOfCoordinate];
                            Coor_Abs = new double[iNumberOfCoordinate];
                            Coor_Rel = new double[iNumberOfCoordinate];
                            Coor_Res = new double[iNumberOfCoordinate];
                            Coor_Offset = new double[iNumberOfCoordinate];

                            for (int i = 0; i < iNumberOfCoordinate; i++)
                            {
                                // The name is cut at the first NUL, so a zero-padded name reads as
                                // its visible characters and an all-NUL field becomes empty.
                                AxisName[i] = Encoding.ASCII.GetString(SendBuf, iTmp, 4).Split((char)0)[0];
                                iTmp += 4;
                                // An empty name marks an unused slot. Its five values are set to 0
                                // and its 40 coordinate bytes are skipped, so later records stay
                                // aligned.
                                if (AxisName[i].Length > 0)
                                {
                                    Coor_Mach[i] = BitConverter.ToDouble(SendBuf, iTmp);
                                    iTmp += 8;
                                    Coor_Abs[i] = BitConverter.ToDouble(SendBuf, iTmp);
                                    iTmp += 8;
                                    Coor_Rel[i] = BitConverter.ToDouble(SendBuf, iTmp);
                                    iTmp += 8;
                                    Coor_Res[i] = BitConverter.ToDouble(SendBuf, iTmp);
                                    iTmp += 8;
                                    Coor_Offset[i] = BitConverter.ToDouble(SendBuf, iTmp);
                                    iTmp += 8;
                                }
                                else
                                {
                                    Coor_Mach[i] = 0;
                                    Coor_Abs[i] = 0;
                                    Coor_Rel[i] = 0;
                                    Coor_Res[i] = 0;
                                    Coor_Offset[i] = 0;
                                    iTmp += 40;
                                }
                            }                            
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            // On ERR the payload holds the error number as ASCII text. Text that
                            // is not a number makes Convert throw, which ends as -1.
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            // -38 means the reply tag was neither the request tag nor ERR.
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }                 
                }
                else
                {
                    // -1 here means the client is null or reports itself not connected.
                    iResult = -1;
                }   
            }
            catch
            {
                iResult = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iResult;
        }

        /// <summary>
        /// 取得CNC目前的選擇座標資訊
        /// </summary>        
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Unit">設定回傳單位 (0:mm 1:inch)</param>
        /// <param name="CoordType">選擇的座標系類型</param>
        /// <param name="CoordArray">選擇座標系內顯示的座標值</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int READ_Select_POSITION(UInt16 Channel, UInt16 Unit, UInt16 CoordType, out double[] CoordArray)
        {
            int iResult = 0;
            string SendTag = "R_SELECT_POSITION";
            UInt16 SndBytesSize = 0;
            // RcvBytes is an out argument of NormalCommand, so the buffer allocated here is always
            // replaced by the one it returns.
            byte[] SndBytes = new byte[4096];
            UInt16 RcvBytesSize = 0;
            byte[] RcvBytes = new byte[4096];
            int iTmp = 0;
            CoordArray = null;

            // As in the other methods, the request always carries channel 0.
            Channel = 0;

            // CoordType must be 0 to 4. Larger values return -17 before any network work.
            if (CoordType > 4)
            {
                return -17;
            }

            if ((Unit != 0) && (Unit != 1))
            {
                return -17;
            }            

            // The request goes out only when CheckIPSetting returns 0. Any other code it gives is
            // returned unchanged.
            iResult = CheckIPSetting();
            if (iResult == 0)
            {
                try
                {
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    SndBytesSize = 0;
                    // Payload is channel, unit and coordinate type, two bytes each, 6 bytes in
                    // all.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Unit), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(CoordType), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    // Here locking, framing and reply checking are left to NormalCommand, which
                    // receives the semaphore by reference. A non-zero result skips decoding and is
                    // returned as is.
                    iResult = NormalCommand(ref CMDSemaphore, SendTag, SndBytes, SndBytesSize, out RcvBytes, out RcvBytesSize);

                    if (iResult == 0)
                    {
                        UInt16 NumOfAxis = 0;

                        iTmp = 0;
                        //取得回傳值
                        iResult = BitConverter.ToInt32(RcvBytes, iTmp);
                        iTmp += 4;

                        // The reply holds a 4-byte result code, then a UInt16 axis count, then
                        // that many doubles. The result code becomes the return value, and the
                        // array is filled whatever that code is. For example, a count of 3 copies
                        // 24 bytes starting at offset 6.
                        NumOfAxis = BitConverter.ToUInt16(RcvBytes, iTmp);
                        iTmp += 2;
                        CoordArray = new double[NumOfAxis];
                        // BlockCopy copies raw bytes into the double array, so NumOfAxis * 8 bytes
                        // fill exactly NumOfAxis elements. A count of 0 yields an empty array.
                        Buffer.BlockCopy(RcvBytes, iTmp, CoordArray, 0, NumOfAxis * 8);
                        iTmp += NumOfAxis * 8;

                    }

                }
                catch
                {
                    // Any exception gives -1, including a reply too short for the declared axis
                    // count.
                    iResult = -1;
                }
            }
            return iResult;
        }

        /// <summary>
        /// 取得CNC狀態
        /// </summary>        
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Unit">設定回傳單位 (0:mm 1:inch)</param>
        /// <param name="CoordGroup">選擇回傳的座標系群組</param>
        /// <param name="MainProg">取得Task所執行的主要程式</param>
        /// <param name="CurProg">取得Task目前正執行中的程式</param>
        /// <param name="ProgPath">取得程式路徑</param>
        /// <param name="CurSeq">取得Task目前正在執行行號</param>
        /// <param name="Mode">取得Task目前執行的模式</param>
        /// <param name="Status">取得Task目前執行狀態</param>
        /// <param name="IsHome">確認是否完成原點復歸動作 (1:已完成,0:未完成)</param>
        /// <param name="TotalWorkTime">取得Task環境目前的累積工作時間</param>
        /// <param name="SingleWorkTime">取得Task環境目前的單次加工工作時間</param>        
        /// <param name="target_part_count">取得目標零件數</param>
        /// <param name="finish_part_count">取得已完成之零件數</param>
        /// <param name="iSpSpeed">讀取主軸DA輸出量</param>
        /// <param name="iFeed">讀取進給DA輸出量</param>
        /// <param name="iActSpeed">讀取主軸速度回授</param>
        /// <param name="iActFeed">讀取進給速度回授</param>
        /// <param name="iDwellTime">讀取當行G04停止時間</param>
        /// <param name="iMCutter">讀取手動刀號</param>
        /// <param name="iCutterLib">讀取換刀目標刀號</param>
        /// <param name="iCmdCutter">讀取當前程式刀號</param>
        /// <param name="iStandbyCutter">讀取刀號預選</param>
        /// <param name="iStandbyCast">讀取換刀完成刀號</param>
        /// <param name="GGroup">讀取表示G碼群組1~20</param>
        /// <param name="iSpeedF">讀取程式指令進給速度</param>
        /// <param name="iSpeedRPD">讀取快速進給速度</param>
        /// <param name="iSpeedS">讀取程式指令的主軸速度</param>
        /// <param name="iSpeedJOG">讀取手動進給速度</param>
        /// <param name="iSpeedMPG">讀取手輪速度</param>
        /// <param name="taskModeSts">讀取Task模式狀態</param>
        /// <param name="AxisCount">取得軸數量</param>
        /// <param name="AxisID">取得軸號ID</param>
        /// <param name="AxisName">取得軸名稱</param>
        /// <param name="CoordValue">取得各座標系的軸值</param>
        /// <param name="WorkingFlag">取得是否為執行中之狀態</param>
        /// <param name="AlarmFlag">取得目前是否有Alarm訊息的狀態。 0表示無 1表示有</param>
        /// <param name="RestartActFlag">取得目前是否在重開機前的Tsak是否處於動作狀態。 0表示不啟動 1表示啟動</param>        
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int READ_PCNCINFO_T1(UInt16 Channel, UInt16 Unit, UInt16 CoordGroup,
                                    out string MainProg, out string CurProg, out string ProgPath, out int CurSeq,
                                    out int MDICur, out int Mode, out int Status, out UInt16 IsHome,
                                    out UInt32 TotalWorkTime, out UInt32 SingleWorkTime,
                                    out UInt16 target_part_count, out UInt16 finish_part_count,
                                    out UInt32 iSpSpeed, out double iFeed, out Int16 iLoad, out UInt32 iActSpeed, out double iActFeed,
                                    out UInt32 iDwellTime, out Int16 iMCutter, out UInt16 iCutterLib, out UInt16 iCmdCutter,
                                    out UInt16 iStandbyCutter, out UInt16 iStandbyCast, out UInt16 iDData, out UInt16 iHData, out UInt16 iTData, out UInt16 iMData,
                                    out char[] GGroup, out UInt16 iSpeedF, out UInt16 iSpeedRPD, out UInt16 iSpeedS, out double iSpeedJOG, out UInt16 iSpeedMPG,
                                    out Int16 taskModeSts,
                                    out UInt16 AxisCount, out UInt16[] AxisID, out string[] AxisName, out double[,] CoordValue,
                                    out bool WorkingFlag, out byte AlarmFlag, out byte RestartActFlag)
        {
            int iResult = 0;
            // Every output gets a default first, so each early return hands back zeros, nulls and
            // an empty 20-element GGroup.
            taskModeSts = 0;
            MainProg = null;
            CurProg = null;
            ProgPath = null;
            CurSeq = 0;
            Mode = 0;
            Status = 0;
            IsHome = 0;
            MDICur = 0;
            TotalWorkTime = 0;
            SingleWorkTime = 0;
            target_part_count = 0;
            finish_part_count = 0;
            iSpSpeed = 0;
            iFeed = 0;
            iLoad = 0;
            iActSpeed = 0;
            iActFeed = 0;
            iDwellTime = 0;
            iMCutter = 0;
            iCutterLib = 0;
            iCmdCutter = 0;
            iStandbyCutter = 0;
            iStandbyCast = 0;
            iDData = 0;
            iHData = 0;
            iTData = 0;
            iMData = 0;
            // GGroup is allocated up front, so it is never null, even on failure. It is filled
            // later with 20 bytes copied from the reply.
            GGroup = new char[20];
            iSpeedF = 0;
            iSpeedRPD = 0;
            iSpeedS = 0;
            iSpeedJOG = 0;
            iSpeedMPG = 0;
            WorkingFlag = false;
            AlarmFlag = 0;
            RestartActFlag = 0;
            UInt16 cnts = 0;
            // tmpCS is a working copy of the mask that the bit count below uses up.
            UInt16 tmpCS = CoordGroup;

            //座標轉換
            AxisCount = 0;
            AxisName = null;
            CoordValue = null;
            AxisID = null;
          
            // The request always carries channel 0 whatever Channel was passed.
            Channel = 0;

            if ((Unit != 0) && (Unit != 1))
            {
                return -17;
            }

            // CoordGroup is a mask of up to six coordinate systems, so values above 63 return -17.
            if (CoordGroup > 63)
                return -17;

            // Counts the set bits of the mask, since x & (x - 1) clears the lowest set bit on each
            // pass. For CoordGroup 45 (binary 101101) the loop runs 4 times, so cnts = 4 and every
            // axis record will carry 4 doubles.
            while (tmpCS > 0)
            {
                cnts++;
                tmpCS &= (ushort)(tmpCS - 1);
            }

            // A zero mask selects no coordinate system and returns -17.
            if (cnts == 0)
                return -17;

           
            // The API version picks the reply layout used below. It is queried only while
            // mApiVersion is still 0, and this happens before the endpoint check and before this
            // method takes the semaphore. A failed query sets it back to 0, so the fixed-length
            // layout is used.
            if (mApiVersion == 0)
            {
                UInt16 IPCver;
                iResult = READ_API_Version(out IPCver);
                if (iResult < 0)
                    mApiVersion = 0;
            }

            // Missing endpoint settings return -1 without touching the connection.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }


            CommonClass cmclass = new CommonClass();
            try
            {               
                // Held for the whole request and reply; released in finally, even on the return
                // -999 below.
                CMDSemaphore.WaitOne();              
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                
                    string SendTag = "R_PCNCINFO_T1";
                    UInt16 RcvCMDSize = 0;
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;
                    int iTotalSndCMDSize = 0;

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;

                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Unit), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    // Payload is channel, unit and coordinate mask, two bytes each, 6 bytes in
                    // all.
                    Array.Copy(BitConverter.GetBytes(CoordGroup), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;

                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize);
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);


                    // A single Read must deliver the whole reply; MinPacketSize bytes or fewer
                    // give -9.
                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0)
                        {
                            // Decoding reads the raw reply from just past the header and echoed
                            // tag.
                            int iTmp = CommonClass.HEADER_SIZE + SendTag_bytes.Length;

                            // A matching tag with an empty payload gives -999.
                            if (SndBytesSize == 0)
                                return -999;

                            //取得回傳值
                            iResult = BitConverter.ToInt32(SendBuf, iTmp);
                            iTmp += 4;                           

                            // The first four payload bytes are the controller's result, and only 0
                            // leads to decoding. Any other value is returned with the outputs left
                            // at their defaults, though the three status flags below are still
                            // set.
                            if (iResult == 0)
                            {
                                UInt16 MLen = 0;
                                UInt16 PLen = 0;
                                // From API version 47 on, the reply states the lengths of the
                                // program-name and path fields. Older or unknown versions use
                                // fixed 32-byte names and a 256-byte path.
                                if (mApiVersion >= 47)
                                {
                                    MLen = BitConverter.ToUInt16(SendBuf, iTmp);
                                    iTmp += 2;
                                    PLen = BitConverter.ToUInt16(SendBuf, iTmp);
                                    iTmp += 2;
                                }
                                else
                                {
                                    MLen = 32;
                                    PLen = 256;
                                }

                                // Names and path are decoded with mFileSystemEncoding and cut at
                                // the first NUL. Main and current program share the length MLen,
                                // so with the fixed layout the three fields span 32 + 32 + 256 =
                                // 320 bytes.
                                MainProg = mFileSystemEncoding.GetString(SendBuf, iTmp, MLen).Split((char)0)[0];
                                iTmp += MLen;
                                CurProg = mFileSystemEncoding.GetString(SendBuf, iTmp, MLen).Split((char)0)[0];
                                iTmp += MLen;
                                ProgPath = mFileSystemEncoding.GetString(SendBuf, iTmp, PLen).Split((char)0)[0];
                                iTmp += PLen;

                                // Both line counters are shifted up by one, so a received 0 is
                                // reported as 1.
                                CurSeq = BitConverter.ToInt32(SendBuf, iTmp) + 1;
                                iTmp += 4;
                                MDICur = BitConverter.ToInt32(SendBuf, iTmp) + 1;
                                iTmp += 4;
                                // The fields that follow have fixed widths and must be read in
                                // exactly this order. Each step of iTmp matches the size of the
                                // value just read, so changing one type shifts every later field.
                                Mode = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                Status = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                IsHome = BitConverter.ToUInt16(SendBuf, iTmp); //0:未完成 1:已完成
                                iTmp += 2;
                                TotalWorkTime = BitConverter.ToUInt32(SendBuf, iTmp);
                                iTmp += 4;
                                SingleWorkTime = BitConverter.ToUInt32(SendBuf, iTmp);
                                iTmp += 4;
                                target_part_count = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                finish_part_count = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iSpSpeed = BitConverter.ToUInt32(SendBuf, iTmp);
                                iTmp += 4;
                                // The commanded and actual feeds are 8-byte doubles, while the
                                // spindle values around them are 4-byte integers.
                                iFeed = BitConverter.ToDouble(SendBuf, iTmp);
                                iTmp += 8;
                                iLoad = BitConverter.ToInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iActSpeed = BitConverter.ToUInt32(SendBuf, iTmp);
                                iTmp += 4;
                                iActFeed = BitConverter.ToDouble(SendBuf, iTmp);
                                iTmp += 8;
                                iDwellTime = BitConverter.ToUInt32(SendBuf, iTmp);
                                iTmp += 4;
                                iMCutter = BitConverter.ToInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iCutterLib = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iCmdCutter = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iStandbyCutter = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iStandbyCast = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iDData = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iHData = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iTData = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iMData = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                // GGroup takes 20 consecutive bytes, one per G-code group 1 to 20.
                                Array.Copy(SendBuf, iTmp, GGroup, 0, 20);
                                iTmp += 20;
                                iSpeedF = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iSpeedRPD = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                iSpeedS = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                // JOG speed is the only double among the speed fields and takes 8
                                // bytes, where its neighbours take 2.
                                iSpeedJOG = BitConverter.ToDouble(SendBuf, iTmp);
                                iTmp += 8;
                                iSpeedMPG = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                //Task Status
                                taskModeSts = BitConverter.ToInt16(SendBuf, iTmp); //[2]
                                iTmp += 2;
                                //取得軸資訊
                                AxisCount = BitConverter.ToUInt16(SendBuf, iTmp);
                                iTmp += 2;
                                // Each axis record is a UInt16 ID, a 4-byte ASCII name and one
                                // double per selected coordinate system. With cnts = 2 a record is
                                // 2 + 4 + 16 = 22 bytes.
                                AxisID = new UInt16[AxisCount];
                                AxisName = new string[AxisCount];
                                // CoordValue is indexed [system, axis]. The first index runs from
                                // 0 to cnts - 1 over the selected systems, not over bit positions
                                // of the mask.
                                CoordValue = new double[cnts, AxisCount];                               
                                for (int i = 0; i < AxisCount; i++)
                                {
                                    AxisID[i] = BitConverter.ToUInt16(SendBuf, iTmp);
                                    iTmp += 2;
                                    AxisName[i] = Encoding.ASCII.GetString(SendBuf, iTmp, 4).Split((char)0)[0];
                                    iTmp += 4;                                   
                                    for (UInt16 j = 0; j < cnts; j++)
                                    {
                                        CoordValue[j, i] = BitConverter.ToDouble(SendBuf, iTmp);
                                        iTmp += 8;
                                    }
                                }
                            }
                            // These flags come from the reply header that ParsePacket decoded.
                            // They are copied out whenever the tag matched, even if the result
                            // code was non-zero.
                            WorkingFlag = m_bRunning;
                            AlarmFlag = mAlarm;
                            RestartActFlag = mResetAct;

                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            // The ERR payload is an ASCII number; non-numeric text throws and ends
                            // as -1.
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }                  
                }
                else
                {
                    iResult = -1;
                }  
            }
            catch
            {
                iResult = -1;
            }
            finally
            {
                // The semaphore is released whether the exchange succeeded, failed or threw.
                CMDSemaphore.Release();
            }

            return iResult;
        }

        /// <summary>
        /// 將指定軸的相對座標清除為0
        /// </summary>        
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Axis">清除的軸向編號</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int CLEAR_Relative_Coord(UInt16 Channel,UInt16 Axis)
        {
            int iResult = 0;            
            // 0x49 is the sub-command sent after the channel. CLEAR_Relative_Coord_all sends the
            // same code under the same C_POSITION tag.
            UInt16 SET_REL_COORD = 0x49;
            // Channel is forced to 0 for the request.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            // Only axis numbers 0 to 8 are accepted; 9 or more return -17.
            if (Axis >= 9)
            {
                return -17;
            }
            
            CommonClass cmclass = new CommonClass();
            try
            {                
                CMDSemaphore.WaitOne();              
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                  
                    string SendTag = "C_POSITION";
                    UInt16 RcvCMDSize = 0;
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];                    
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;

                    int iTotalSndCMDSize = 0;

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    // Payload is channel, sub-command and axis, two bytes each, 6 bytes in all.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(SET_REL_COORD), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Axis), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize);
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);
                    
                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                       
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0)
                        {                            
                            int iTmp = CommonClass.HEADER_SIZE + SendTag_bytes.Length;

                            // A matching tag with an empty payload gives -999.
                            if (SndBytesSize == 0)
                                return -999;

                            // A successful reply carries its result as ASCII digits, parsed the
                            // same way as an ERR payload. Non-numeric text throws and becomes -1.
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));

                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }                  
                }
                else
                {
                    iResult = -1;
                }  
            }
            catch
            {
                iResult = -1;
            }
            finally
            {
                // Released on every path, including the early -999 return.
                CMDSemaphore.Release();
            }

            return iResult;   
        }

        /// <summary>
        /// 將所有軸的相對座標清除為0
        /// </summary>       
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int CLEAR_Relative_Coord_all(UInt16 Channel)
        {
            int iResult = 0;           
            UInt16 SET_REL_COORD = 0x49;
            // 0xFF in the axis slot selects all axes. Otherwise the payload matches
            // CLEAR_Relative_Coord, and no axis range check is needed.
            UInt16 SET_ALL_AXIS = 0xFF;
            // Channel is forced to 0 for the request.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass cmclass = new CommonClass();
            try
            {                
                CMDSemaphore.WaitOne();              
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                 
                    string SendTag = "C_POSITION";
                    UInt16 RcvCMDSize = 0;
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];                   
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;

                    int iTotalSndCMDSize = 0;

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(SET_REL_COORD), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(SET_ALL_AXIS), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize);
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);
                    
                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {                      
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0)
                        {
                            
                            int iTmp = CommonClass.HEADER_SIZE + SendTag_bytes.Length;

                            if (SndBytesSize == 0)
                                return -999;

                            // The result arrives as ASCII digits in the payload, the same form as
                            // an ERR code.
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));

                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }                    
                }
                else
                {
                    iResult = -1;
                }        
            }
            catch
            {
                iResult = -1;
            }
            finally
            {
                // Released on every path, including the early -999 return.
                CMDSemaphore.Release();
            }

            return iResult;
        }

        /// <summary>
        /// 讀取General Purpose的值
        /// </summary>       
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Unit">設定回傳單位 (0:mm 1:inch)</param>
        /// <param name="Index">讀取的General Purpose起始變數編號</param>
        /// <param name="Length">讀取的長度</param>
        /// <param name="GPositionArray">讀出的值</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功</returns>
        public int READ_GPOSITION(UInt16 Channel, UInt16 Unit, UInt16 Index, UInt16 Length, out double[,] GPositionArray)
        {
            int iResult = 0;
            // bReceiveOK records that the full transfer, or a bare ACK, has arrived.
            bool bReceiveOK = false;
            GPositionArray = null;
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // Index is 0-based and the requested range must lie within 70 entries: Index below 70,
            // Length at least 1 and Index + Length at most 70. For example, Index 68 with Length 3
            // reaches 71 and returns -17, and units above 1 are rejected too.
            if (!(Index < 70 && Length != 0 && Index + Length <= 70) || Unit > 1)
            {
                return -17;
            }

            CommonClass cmclass = new CommonClass();
            try
            {               
                CMDSemaphore.WaitOne();              
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                 
                    string SendTag = "R_GPOSITION";
                    UInt16 RcvCMDSize = 0;
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];
                    // TmpByte collects the data fragments in arrival order. A total beyond its
                    // 16384 bytes makes the copy throw, which becomes -1.
                    byte[] TmpByte = new byte[16384];
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;

                    UInt32 SndTotalBytesSize = 0;
                    int iTotalSndCMDSize = 0;
                    int iNumberOIndex = 0;

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    // The index goes out one higher than the caller gave, so caller index 0 is
                    // sent as 1.
                    Index += 1;
                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    // Payload is channel, unit, index and length, two bytes each, 8 bytes in all.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Unit), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Index), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Length), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;

                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize);                   
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);


                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {                     
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        // A data reply must carry the request tag and a non-zero dwSeq.
                        // ParsePacket fills dwSeq with the byte total of the whole transfer, while
                        // SndBytesSize is this fragment's length.
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0 && dwSeq != 0)
                        {
                            Array.Copy(RcvBytes, 0, TmpByte, SndTotalBytesSize, SndBytesSize);
                            SndTotalBytesSize += SndBytesSize;
                            // If the first fragment already holds every byte, the transfer is
                            // done. Otherwise CmdACK asks the controller for the next fragment.
                            if (SndTotalBytesSize == dwSeq)
                            {
                                bReceiveOK = true;
                            }
                            else
                                cmclass.CmdACK(NetStream);
                            // Fragments are gathered until the declared total is reached. For
                            // example, dwSeq 2400 arriving as 2048 then 352 bytes takes one pass
                            // of this loop, after one ACK for the first fragment. An ACK with
                            // dwSeq 0, an ERR, another tag or a short read ends the loop early.
                            while (!bReceiveOK && SndTotalBytesSize < dwSeq)
                            {
                                if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                                {
                                    cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                                    // An ACK with dwSeq 0 leaves the loop without setting
                                    // bReceiveOK. iResult stays 0, so whatever bytes were gathered
                                    // are still decoded below.
                                    if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ACK") == 0 && dwSeq == 0)
                                    {
                                        break;
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0)
                                    {
                                        Array.Copy(RcvBytes, 0, TmpByte, SndTotalBytesSize, SndBytesSize);
                                        SndTotalBytesSize += SndBytesSize;
                                        // Using >= also ends the transfer when a last fragment
                                        // runs past the declared total.
                                        if (SndTotalBytesSize >= dwSeq)
                                        {
                                            bReceiveOK = true;
                                            break;
                                        }
                                        else
                                            cmclass.CmdACK(NetStream);
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                                    {
                                        iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                                        break;
                                    }
                                    else
                                    {
                                        iResult = -38;
                                        break;
                                    }
                                }
                                else
                                {
                                    iResult = -9;
                                    break;
                                }
                            }

                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ACK") == 0)
                        {
                            // A bare ACK as the first reply counts as received, but no bytes were
                            // gathered, so the check below returns -23.
                            bReceiveOK = true;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }
                    
                    // Any outcome that gathered no bytes returns -23, replacing a code set above
                    // such as -9 or an ERR value. The finally block still releases the semaphore.
                    if (SndTotalBytesSize == 0)
                    {
                        return -23;
                    }

                    if (iResult == 0)
                    {
                        // The bytes are split into Length rows of equal width, where width = total
                        // / Length / 8. For example, 72 bytes with Length 3 gives 3 doubles per
                        // row, filled row by row from the start of TmpByte.
                        iNumberOIndex = (int)SndTotalBytesSize / Length / 8;
                        GPositionArray = new double[Length,iNumberOIndex];
                        int iTmp = 0;
                        for (int i = 0; i < Length; i++)
                        {
                            for (int j = 0; j < iNumberOIndex; j++)
                            {
                                GPositionArray[i,j] = BitConverter.ToDouble(TmpByte, iTmp);
                                iTmp += 8;
                            }
                        }

                    }
                }
                else
                {
                    // -1 here means the client is null or reports itself not connected.
                    iResult = -1;
                }          
            }
            catch
            {
                // Any exception, including a read timeout or a non-numeric ERR text, gives -1.
                iResult = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iResult;
        }

        /// <summary>
        /// 設定General Purpose的值
        /// </summary>       
        /// <param name="Channel">CNC上的Channel編號</param>
        /// <param name="Unit">設定回傳單位 (0:mm 1:inch)</param>
        /// <param name="Index">設定的General Purpose起始變數編號</param>
        /// <param name="Length">設定的長度</param>
        /// <param name="GPositionArray">寫入的數值</param>
        /// <returns>錯誤值,負值為各類錯誤,0為成功,1為CNC執行中</returns>
        public int WRITE_GPOSITION(UInt16 Channel, UInt16 Unit, UInt16 Index, UInt16 Length, double[,] GPositionArray)
        {
            // Each data fragment carries at most 2048 bytes, the size of SndBytes.
            int iSendByteSize = 2048;
            int iResult = 0;
            bool bReceiveOK = false;
            byte[] SndByteBuf = null;            
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // Besides the same index and length range as the read, the array must be non-null and
            // have exactly Length rows. Its column count is not checked here.
            if (!(Index < 70 && Length != 0 && Index + Length <= 70 &&
                Unit <= 1 && GPositionArray != null &&
                GPositionArray.GetLongLength(0) == Length))
            {
                return -17;
            }


            CommonClass cmclass = new CommonClass();
            try
            {               
                CMDSemaphore.WaitOne();                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                    
                    string SendTag = "W_GPOSITION";
                    UInt16 RcvCMDSize = 0;
                    byte[] SendBuf = new byte[4000];
                    byte[] SendTag_bytes = new byte[512];
                    byte[] SndBytes = new byte[2048];
                    byte[] RcvBuf = new byte[512];
                    byte[] RcvBytes = new byte[2048];
                    byte[] TmpByte = new byte[16384];
                    UInt16 SndBytesSize = 0;
                    UInt32 dwSeq = 0;
                    UInt32 dwFrag = 0;

                    int iTotalSndCMDSize = 0;
                    // Total data size is the element count times 8 bytes. For example, 3 rows of
                    // 100 columns is 300 doubles, or 2400 bytes.
                    UInt32 uTotalSndSize = (UInt32)(GPositionArray.Length * 8);
                    UInt32 uSndedSize = 0;
                    int iSndbytesize;
                    // DimCnt tells the controller the column count so it can split the flat data
                    // back into rows.
                    UInt16 DimCnt = (UInt16)GPositionArray.GetLongLength(1);

                    NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    SndByteBuf = new byte[uTotalSndSize];
                    // BlockCopy flattens the rectangular array in row-major order, so all of row 0
                    // comes first, then row 1.
                    Buffer.BlockCopy(GPositionArray, 0, SndByteBuf, 0, (int)uTotalSndSize);
                    // As in READ_GPOSITION, the index goes out one higher than given.
                    Index += 1;
                    Array.Clear(SendTag_bytes, 0, SendTag_bytes.Length);
                    SendTag_bytes = Encoding.ASCII.GetBytes(SendTag);
                    Array.Clear(SndBytes, 0, SndBytes.Length);
                    // Header payload is channel, unit, column count, index and length (two bytes
                    // each), then the 4-byte data total, 14 bytes in all. This packet announces
                    // the transfer before any data is sent.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Unit), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(DimCnt), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Index), 0, SndBytes, SndBytesSize, 2);
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(Length), 0, SndBytes, SndBytesSize, 2);                 
                    SndBytesSize += 2;
                    Array.Copy(BitConverter.GetBytes(uTotalSndSize), 0, SndBytes, SndBytesSize, 4);
                    SndBytesSize += 4;

                    iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes, 0, 0, SndBytesSize); 
                    NetStream.Write(SendBuf, 0, iTotalSndCMDSize);

                    if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                        // The controller must answer the header with ACK before data is sent. ERR
                        // returns its code, and any other tag gives -38.
                        if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ACK") == 0)
                        {
                            // SendFragCount numbers the fragments from 0 and goes into each packet
                            // together with the total size.
                            int SendFragCount = 0;
                            //送出命令
                            while (!bReceiveOK)
                            {
                                //剩餘資料長度
                                iSndbytesize = SndByteBuf.Length - (long)uSndedSize < iSendByteSize ? (int)(SndByteBuf.Length - uSndedSize) : iSendByteSize;
                                Array.Clear(SndBytes, 0, SndBytes.Length);
                                // Each fragment is the smaller of the bytes left and 2048. For
                                // 2400 bytes, fragment 0 carries 2048 bytes and fragment 1 carries
                                // 352.
                                Array.Copy(SndByteBuf, uSndedSize, SndBytes, 0, iSndbytesize);

                                iTotalSndCMDSize = cmclass.MakePacket(SendBuf, SendTag_bytes, (UInt16)SendTag_bytes.Length, SndBytes,
                                                                    (UInt32)SndByteBuf.Length, (UInt32)(SendFragCount++), (UInt16)iSndbytesize);
                                NetStream.Write(SendBuf, 0, iTotalSndCMDSize);
                                uSndedSize += (uint)iSndbytesize;

                                // After the last fragment the loop exits without reading a
                                // per-fragment ACK, and the next read takes the final reply
                                // instead. Each earlier fragment must be answered by ACK before
                                // the next one is sent.
                                if (uSndedSize == SndByteBuf.Length)
                                {
                                    bReceiveOK = true;
                                    break;
                                }
                                if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                                {
                                    cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                                    // An ACK only lets the loop send the next fragment.
                                    if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ACK") == 0)
                                    {
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                                    {
                                        iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                                        break;
                                    }
                                    else
                                    {
                                        iResult = -38;
                                        break;
                                    }
                                }
                                else
                                {
                                    iResult = -9;
                                    break;
                                }
                            }
                            //取得回傳值
                            if (bReceiveOK)
                            {
                                if (NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                                {
                                    cmclass.ParsePacket(SendBuf, RcvBuf, ref RcvCMDSize, RcvBytes, ref dwSeq, ref dwFrag, ref SndBytesSize, out mAlarm, out mResetAct, out m_bRunning);
                                    // A final reply tagged SendTag or ERR gives the result, one
                                    // with an unexpected tag leaves iResult at 0, and a short read
                                    // gives -9.
                                    if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), SendTag) == 0 || string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                                    {
                                        iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                                    }
                                    // A successful write while the CNC reports running becomes 1
                                    // instead of 0. This uses the running flag that ParsePacket
                                    // has just refreshed.
                                    if (iResult == 0 && m_bRunning)
                                    {
                                        iResult = 1;
                                    }
                                }
                                else
                                {
                                    iResult = -9;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RcvBuf, 0, RcvCMDSize), "ERR") == 0)
                        {
                            // An ERR answer to the header packet returns its ASCII error number,
                            // and no data is sent.
                            iResult = Convert.ToInt32(Encoding.ASCII.GetString(RcvBytes, 0, SndBytesSize));
                        }
                        else
                        {
                            // Any other tag in answer to the header gives -38.
                            iResult = -38;
                        }
                    }
                    else
                    {
                        iResult = -9;
                    }
                }
                else
                {
                    iResult = -1;
                }
            }            
            catch
            {
                iResult = -1;
            }
            finally
            {
                // Released on every path, so the next command can use the stream.
                CMDSemaphore.Release();
            }

            return iResult;
        }

        
    }
}
