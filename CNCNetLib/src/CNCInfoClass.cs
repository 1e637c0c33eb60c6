using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        private const int CMD_PORT = 6000;
        private const ushort MinPacketSize = 18;

        private Semaphore CMDSemaphore = new Semaphore(1, 1);
        private TcpClient m_TcpClient = null;
        private IPAddress LocalIP = null;
        private IPAddress RemoteIP = null;
        private int RemotePort = CMD_PORT;
        private int mTimeout = 3000;
        private bool m_bRunning = false;
        private byte mAlarm = 0;
        private byte mResetAct = 0;
        private ushort mApiVersion = 0;
        private Encoding mFileSystemEncoding = Encoding.GetEncoding("GB2312");

        #region CNCInfoClass 成员

        public CNCInfoClass()
        {
            m_TcpClient = null;
            CMDSemaphore = new Semaphore(1, 1);
        }

        /// <summary>
        /// Dispose closes the link; calling it again is harmless because Disconnect ignores a null
        /// client.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            GC.Collect();
        }

        /// <summary>
        /// Invalid address strings are ignored silently, leaving the addresses null. Later calls
        /// then fail their IP checks.
        /// </summary>
        public CNCInfoClass(string strLocalIP, string strRemoteIP, int iTimeout)
        {
            m_TcpClient = null;
            CMDSemaphore = new Semaphore(1, 1);

            try
            {
                LocalIP = IPAddress.Parse(strLocalIP);
                RemoteIP = IPAddress.Parse(strRemoteIP);
                mTimeout = iTimeout;
            }
            catch
            { }
        }

        public string LocalIPAddress
        {
            get { return LocalIP == null ? "" : LocalIP.ToString(); }
            set
            {
                try
                {
                    LocalIP = IPAddress.Parse(value);
                }
                catch
                { }
            }
        }

        public string RemoteIPAddress
        {
            get { return RemoteIP == null ? "" : RemoteIP.ToString(); }
            set
            {
                try
                {
                    RemoteIP = IPAddress.Parse(value);
                }
                catch
                { }
            }
        }

        public int Timeout
        {
            get { return mTimeout; }
            set
            {
                try
                {
                    mTimeout = value;
                }
                catch
                { }
            }
        }

        public int SetConnectInfo(string strLocalIP, string strRemoteIP, int iTimeout)
        {
            int iRet = 0;
            try
            {
                // Addresses can only be changed while no live connection exists; otherwise -24 is
                // returned. A parse failure returns -17, and may leave LocalIP already updated.
                if (m_TcpClient == null || !m_TcpClient.Connected)
                {
                    LocalIP = IPAddress.Parse(strLocalIP);
                    RemoteIP = IPAddress.Parse(strRemoteIP);
                    mTimeout = iTimeout;
                }
                else
                {
                    iRet = -24;
                }
            }
            catch
            {
                iRet = -17;
            }

            return iRet;
        }

        public int Connect()
        {
            int iRet = 0;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                // An existing live connection is reused. The encoding, API version and status are
                // still re-read on every Connect.
                if (m_TcpClient == null
                    || !m_TcpClient.Connected)
                {
                    m_TcpClient = clsCommon.ConnectTo(LocalIP.ToString(), RemoteIP.ToString(), RemotePort, mTimeout);
                }

                if (m_TcpClient == null)
                {
                    // Called even though the client is null; the reference is passed so that
                    // CloseConnect can clear the field.
                    clsCommon.CloseConnect(ref m_TcpClient);
                    iRet = -1;
                }
                else
                {
                    #region 读取用户的FileSystemEncoding, 如果失败则设置为默认的GB2312

                    // Codes 1 to 3 select GB2312, UTF-8 or UTF-16 ("Unicode"). Any other code, or
                    // a failed read, falls back to GB2312.
                    ushort fse = 1; //默认为GB2312
                    iRet = READ_FileSystemEncoding(out fse);

                    if (iRet == 0)
                    {
                        switch (fse)
                        {
                            case 1:
                                mFileSystemEncoding = Encoding.GetEncoding("GB2312");
                                break;

                            case 2:
                                mFileSystemEncoding = Encoding.GetEncoding("UTF-8");
                                break;

                            case 3:
                                mFileSystemEncoding = Encoding.GetEncoding("Unicode");
                                break;

                            default:
                                mFileSystemEncoding = Encoding.GetEncoding("GB2312");
                                break;
                        }
                    }
                    else
                    {
                        mFileSystemEncoding = Encoding.GetEncoding("GB2312");
                    }

                    #endregion

                    #region 读取用户的API版本, 如果失败则设置为默认的0 (undefined)

                    // Only a negative result resets the version to 0. This block never assigns the
                    // value that was read into mApiVersion.
                    ushort api_ver = 0;
                    iRet = READ_API_Version(out api_ver);

                    if (iRet < 0)
                    {
                        mApiVersion = 0;
                    }

                    #endregion

                    // The return value is the status read's result, so errors from the encoding or
                    // version reads do not fail Connect.
                    iRet = ReadCNCStatus();
                }
            }
            catch
            {
                clsCommon.CloseConnect(ref m_TcpClient);
                iRet = -1;
            }

            return iRet;
        }

        public void Disconnect()
        {
            try
            {
                if (m_TcpClient != null)
                {
                    CommonClass clsCommon = new CommonClass();
                    clsCommon.CloseConnect(ref m_TcpClient);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// This reflects only TcpClient.Connected, which reports the state of the last I/O
        /// operation, not whether the peer is still reachable.
        /// </summary>
        public bool IsConnect()
        {
            bool bRet = true;
            if (m_TcpClient == null
                || !m_TcpClient.Connected)
                bRet = false;

            return bRet;
        }

        public int NOOP()
        {
            int iRet = 0;

            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv;
            Byte[] btRcv = new Byte[4096];

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                ushort iSnd = 0;
                // Sends an empty payload to keep the link alive. Any exception becomes -1.
                iRet = NOOPCommand(ref CMDSemaphore, btSnd, iSnd, out btRcv, out iRcv);
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        /// <summary>
        /// 读取CNC状态
        /// </summary>
        /// <param name="WorkingFlag">是否正常工作</param>
        /// <param name="AlarmFlag">是否报警</param>
        public int READ_CNCFlag(out bool WorkingFlag, out bool AlarmFlag)
        {
            int iRet = 0;
            WorkingFlag = false;
            AlarmFlag = false;

            iRet = ReadCNCStatus();
            if (iRet == 0)
            {
                WorkingFlag = m_bRunning;
                // Only an alarm byte of exactly 1 counts as an alarm; other nonzero values read as
                // no alarm.
                AlarmFlag = (mAlarm == 0x01) ? true : false;
            }
            return iRet;
        }

        public int READ_CNCFlag(out bool WorkingFlag, out bool AlarmFlag, out byte RestartAct)
        {
            int iRet = 0;
            WorkingFlag = false;
            AlarmFlag = false;
            RestartAct = 0;

            iRet = ReadCNCStatus();
            if (iRet == 0)
            {
                WorkingFlag = m_bRunning;
                AlarmFlag = (mAlarm == 0x01) ? true : false;
                // The restart action is passed through raw from the last status packet.
                RestartAct = mResetAct;
            }
            return iRet;
        }

        public int READ_current_permission(out UInt16 permission_id)
        {
            int iRet = 0;

            const string strCmd = "R_CONNECT_PERM";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];

            Int32 iUsedLen = 0;

            permission_id = 0;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    // The current level is the first two bytes of the reply payload, read in
                    // machine byte order.
                    permission_id = BitConverter.ToUInt16(btRcv, iUsedLen);
                    iUsedLen += 2;

                    //READ_current_permission successfully
                }

            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int LockPermission(UInt16 permission_id)
        {
            int iRet = 0;

            const string strCmd = "LOCK_CONNECT_PERM";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];

            Int32 iUsedLen = 0;

            // The level must be a defined value of Permission, otherwise -17 is returned without
            // any network traffic.
            if (CheckValueInArray(permission_id, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    // On success, the command's own result is the first Int32 of the payload and
                    // replaces the transport status.
                    iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    iUsedLen += 4;
                }

            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int LockPermission()
        {
            int iRet = 0;

            const string strCmd = "LOCK_CONNECT_USRPERM";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];

            Int32 iUsedLen = 0;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    // Without a payload this returns -999 instead of reading stale buffer bytes.
                    if (iRcv > 0)
                    {
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    }
                    else
                    {
                        iRet = -999;
                    }
                }

            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int UnLockPermission(UInt16 permission_id, String strPassword)
        {
            int iRet = 0;

            const string strCmd = "UNLOCK_CONNECT_PERM";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];

            Int32 iUsedLen = 0;

            // The level password must be exactly 4 characters and is sent as 4 ASCII bytes after
            // the 2-byte level. A non-ASCII character still fills its slot, as '?'.
            if (strPassword == null || strPassword.Length != 4)
                return -19;

            if (CheckValueInArray(permission_id, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                // Payload: 2-byte level, then 4 password bytes, so iSnd ends at 6.
                Array.Copy(Encoding.ASCII.GetBytes(strPassword), 0, btSnd, (int)iSnd, strPassword.Length);
                iSnd += 4;
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    iUsedLen += 4;

                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int UnLockPermission(UInt16 Permission_Level, String User_Name, String Password)
        {
            int iRet = 0;

            const string strCmd = "UNLOCK_CONNECT_USRPERM";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];
            byte[] btEncode_pass;
            Int32 iUsedLen = 0;

            // Account names and passwords must be 1 to 24 characters. The encrypted form's length
            // must fit in a one-byte prefix, otherwise Convert.ToByte throws and the call returns
            // -1.
            if (User_Name == null || User_Name.Length <= 0 || User_Name.Length > 24
                || Password == null || Password.Length <= 0 || Password.Length > 24)
            {
                return -17;
            }

            if (CheckValueInArray(Permission_Level, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(Permission_Level), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;

                //copy username
                btEncode_pass = Encryption(User_Name);
                // Each field is sent as a one-byte length followed by the encrypted bytes.
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += Convert.ToUInt16(btEncode_pass.Length);

                //copy pwd
                btEncode_pass = Encryption(Password);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += Convert.ToUInt16(btEncode_pass.Length);

                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    // A success reply with no payload has no status to read, so it is reported as
                    // -999.
                    if (iRcv > 0)
                    {
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    }
                    else
                    {
                        iRet = -999;
                    }

                }

            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int Change_Password(UInt16 permission_id, String strOrgPwd, String strNewPwd)
        {
            int iRet = 0;

            const string strCmd = "W_PERM_PWD";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];

            Int32 iUsedLen = 0;


            // Both the old and new level passwords must be exactly 4 characters. The payload
            // becomes level(2) + old(4) + new(4) = 10 bytes.
            if (strOrgPwd == null || strNewPwd == null
                || strOrgPwd.Length != 4
                || strNewPwd.Length != 4)
            {
                return -17;
            }

            if (CheckValueInArray(permission_id, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                Array.Copy(Encoding.ASCII.GetBytes(strOrgPwd), 0, btSnd, (int)iSnd, strOrgPwd.Length);
                iSnd += (UInt16)strOrgPwd.Length;
                Array.Copy(Encoding.ASCII.GetBytes(strNewPwd), 0, btSnd, (int)iSnd, strNewPwd.Length);
                iSnd += (UInt16)strNewPwd.Length;
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    iUsedLen += 4;

                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int Change_Password(UInt16 Permission_Level, String Org_User_Name, String New_User_Name, String Org_Pwd, String New_Pwd)
        {
            int iRet = 0;

            const string strCmd = "W_USR_PWD";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];
            byte[] btEncode_pass;
            Int32 iUsedLen = 0;


            // All four strings follow the 1 to 24 character rule. They are sent in the order: old
            // name, new name, old password, new password.
            if (Org_User_Name == null || Org_User_Name.Length <= 0 || Org_User_Name.Length > 24
                || New_User_Name == null || New_User_Name.Length <= 0 || New_User_Name.Length > 24
                || Org_Pwd == null || Org_Pwd.Length <= 0 || Org_Pwd.Length > 24
                || New_Pwd == null || New_Pwd.Length <= 0 || New_Pwd.Length > 24)
            {
                return -17;
            }

            if (CheckValueInArray(Permission_Level, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(Permission_Level), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                //copy org name
                btEncode_pass = Encryption(Org_User_Name);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                //copy new name
                btEncode_pass = Encryption(New_User_Name);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                //copy org pwd
                btEncode_pass = Encryption(Org_Pwd);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                //copy new pwd
                btEncode_pass = Encryption(New_Pwd);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    if (iRcv > 0)
                    {
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    }
                    else
                    {
                        iRet = -999;
                    }

                }

            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int Permission_Account_Add(UInt16 Permission_Level, String User_Name, String User_Pwd)
        {
            int iRet = 0;

            const string strCmd = "W_USR_ADD";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];
            byte[] btEncode_pass;
            Int32 iUsedLen = 0;

            if (User_Name == null || User_Name.Length <= 0 || User_Name.Length > 24
                || User_Pwd == null || User_Pwd.Length <= 0 || User_Pwd.Length > 24)
            {
                return -17;
            }

            if (CheckValueInArray(Permission_Level, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(Permission_Level), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                //copy username
                btEncode_pass = Encryption(User_Name);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                //copy pwd
                btEncode_pass = Encryption(User_Pwd);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += (UInt16)btEncode_pass.Length;

                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    if (iRcv > 0)
                    {
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    }
                    else
                    {
                        iRet = -999;
                    }
                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int Permission_Account_Delete(UInt16 Permission_Level, String User_Name, String User_Pwd)
        {
            int iRet = 0;

            const string strCmd = "W_USR_DEL";
            UInt16 iSnd = 0;
            Byte[] btSnd = new Byte[4096];
            UInt16 iRcv = 0;
            Byte[] btRcv = new Byte[4096];
            byte[] btEncode_pass;
            Int32 iUsedLen = 0;

            if (User_Name == null || User_Name.Length <= 0 || User_Name.Length > 24
                || User_Pwd == null || User_Pwd.Length <= 0 || User_Pwd.Length > 24)
            {
                return -17;
            }

            if (CheckValueInArray(Permission_Level, typeof(Permission)) < 0)
                return -17;

            iRet = CheckIPSetting();
            if (iRet != 0)
            {
                return iRet;
            }

            try
            {
                Array.Clear(btSnd, 0, btSnd.Length);
                iSnd = 0;
                Array.Copy(BitConverter.GetBytes(Permission_Level), 0, btSnd, (int)iSnd, 2);
                iSnd += 2;
                //copy username
                btEncode_pass = Encryption(User_Name);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += Convert.ToUInt16(btEncode_pass.Length);

                //copy pwd
                btEncode_pass = Encryption(User_Pwd);
                btSnd[iSnd] = Convert.ToByte(btEncode_pass.Length); iSnd++;
                Array.Copy(btEncode_pass, 0, btSnd, (int)iSnd, btEncode_pass.Length);
                iSnd += Convert.ToUInt16(btEncode_pass.Length);
                iRet = NormalCommand(ref CMDSemaphore, strCmd, btSnd, iSnd, out btRcv, out iRcv);
                if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                {
                    if (iRcv > 0)
                    {
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                    }
                    else
                    { 
                        iRet = -999;
                    }
                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        public int Permission_Account_List(out UInt16 Permission_Count, out UInt16[] Permission_Level, out String[] User_Name, out String[] User_Pwd)
        {
            int iRet = 0;

            Permission_Count = 0;
            Permission_Level = null;
            User_Name = null;
            User_Pwd = null;

            // Unlike the other commands, this skips CheckIPSetting and needs only both addresses
            // set. It also requires CheckPermOnWorking to pass first.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            iRet = CheckPermOnWorking();
            if (iRet != 0)
            {
                return iRet;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                // The semaphore serialises request/response pairs on the one stream. Without it,
                // two threads could interleave writes and read each other's replies. Every path
                // after WaitOne reaches the Release in finally.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string strCmd = "R_USR_LIST";
                    Byte[] btSendBuffer = new Byte[4000];
                    Byte[] btSrc = new Byte[512];
                    Byte[] btSnd = new Byte[2048];
                    Byte[] btDst = new Byte[512];
                    Byte[] btRcv = new Byte[2048];
                    UInt16 iSrc = 0, iRcv = 0;
                    UInt32 iReserved1 = 0, iReserved2 = 0;
                    Int32 iUsedLen = 0;
                    int iSend = 0, iRead = 0;

                    // The timeout is applied before every exchange so that a change to Timeout
                    // takes effect on the next call.
                    NetworkStream streamSocket = m_TcpClient.GetStream();
                    streamSocket.ReadTimeout = mTimeout;

                    Array.Clear(btSrc, 0, btSrc.Length);
                    btSrc = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(btSnd, 0, btSnd.Length);
                    iSend = clsCommon.MakePacket(btSendBuffer, btSrc, (UInt16)btSrc.Length, btSnd, 0, 0, 0);

                    streamSocket.Write(btSendBuffer, 0, iSend);
                    // The reply is read whole, however many reads it arrives in.
                    iRead = clsCommon.ReadPacket(streamSocket, ref btSendBuffer);

                    // Reads of 18 bytes or fewer are treated as no response (-9). A header-only
                    // packet of exactly 18 bytes is rejected the same way.
                    if (iRead > MinPacketSize)
                    {
                        // Parsing any reply also overwrites the cached alarm, restart action and
                        // running flags. A permission query therefore refreshes what READ_CNCFlag
                        // would report.
                        clsCommon.ParsePacket(btSendBuffer, btDst, ref iSrc, btRcv, ref iReserved1, ref iReserved2, ref iRcv, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), strCmd) == 0)
                        {
                            //接收到预期的包

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), "ERR") == 0)
                        {
                            // An "ERR" reply carries its error code as ASCII digits. Non-numeric
                            // text makes Convert throw, and the catch turns that into -1.
                            iRet = Convert.ToInt32(Encoding.ASCII.GetString(btRcv, 0, (int)iRcv));
                        }
                        else
                        {
                            iRet = -38;
                        }

                    }
                    else
                    {
                        iRet = -9; //"无响应";            
                    }
                    if (iRet == 0)
                    {
                        iUsedLen = 0;

                        // The first four bytes of the payload are the server's status. Account
                        // records follow only when it is nonnegative.
                        iRet = BitConverter.ToInt32(btRcv, iUsedLen);
                        iUsedLen += 4;

                        if (iRet >= 0)
                        {
                            List<CAccount> permlist = new List<CAccount>();
                            // Each group holds a level, a record count, and then that many pairs
                            // of length-prefixed encrypted strings (name, then password). Groups
                            // repeat until iRcv bytes have been consumed.
                            while (iUsedLen < iRcv)
                            {
                                UInt16 iperm_id_tmp = BitConverter.ToUInt16(btRcv, iUsedLen);
                                iUsedLen += 2;
                                UInt16 iperm_count_tmp = BitConverter.ToUInt16(btRcv, iUsedLen);
                                iUsedLen += 2;
                                for (int i = 0; i < iperm_count_tmp; i++)
                                {
                                    // Each length is one byte, so a single encrypted field is at
                                    // most 255 bytes.
                                    Byte ilen = btRcv[iUsedLen];
                                    iUsedLen++;
                                    Byte[] tmp = new Byte[ilen];
                                    Array.Copy(btRcv, iUsedLen, tmp, 0, ilen);
                                    string strUser_tmp = Decryption(tmp);
                                    iUsedLen += ilen;
                                    ilen = btRcv[iUsedLen];
                                    iUsedLen++;
                                    tmp = new Byte[ilen];
                                    Array.Copy(btRcv, iUsedLen, tmp, 0, ilen);
                                    string strPsw_tmp = Decryption(tmp);
                                    iUsedLen += ilen;
                                    CAccount ca = new CAccount();
                                    ca.Level = iperm_id_tmp;
                                    ca.AccountID = strUser_tmp;
                                    ca.AccountPWD = strPsw_tmp;
                                    permlist.Add(ca);
                                }
                            }

                            // With no records, the count stays 0 and all three output arrays stay
                            // null rather than empty.
                            if (permlist.Count > 0)
                            {
                                Permission_Count = (ushort)(permlist.Count);
                                Permission_Level = new ushort[Permission_Count];
                                User_Name = new System.String[Permission_Count];
                                User_Pwd = new System.String[Permission_Count];
                                for (int i = 0; i < permlist.Count; i++)
                                {
                                    Permission_Level[i] = permlist[i].Level;
                                    User_Name[i] = permlist[i].AccountID;
                                    User_Pwd[i] = permlist[i].AccountPWD;
                                }
                            }
                        }
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        public int Reset_Password(UInt16 permission_id)
        {
            int iRet = 0;

            //只支持客户密码和机内程序保护密码
            if (permission_id != 1
                && permission_id != 2)
            {
                return -17;
            }

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string strCmd = "C_PERM_PWD";
                    Byte[] btSendBuffer = new Byte[4000];
                    Byte[] btSrc = new Byte[512];
                    Byte[] btSnd = new Byte[2048];
                    Byte[] btDst = new Byte[512];
                    Byte[] btRcv = new Byte[2048];
                    UInt16 iSrc = 0, iRcv = 0;
                    UInt32 iReserved1 = 0, iReserved2 = 0;
                    int iSend = 0, iRead = 0;

                    NetworkStream streamSocket = m_TcpClient.GetStream();
                    streamSocket.ReadTimeout = mTimeout;

                    Array.Clear(btSrc, 0, btSrc.Length);
                    btSrc = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(btSnd, 0, btSnd.Length);
                    UInt16 iSnd = 0;
                    Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                    iSnd += 2;
                    iSend = clsCommon.MakePacket(btSendBuffer, btSrc, (UInt16)btSrc.Length, btSnd, 0, 0, iSnd);

                    streamSocket.Write(btSendBuffer, 0, iSend);
                    iRead = streamSocket.Read(btSendBuffer, 0, 4000);

                    if (iRead > MinPacketSize)
                    {
                        clsCommon.ParsePacket(btSendBuffer, btDst, ref iSrc, btRcv, ref iReserved1, ref iReserved2, ref iRcv, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), strCmd) == 0)
                        {
                            // On a matching echo, the first four bytes of the payload are the
                            // reset result.
                            iRet = BitConverter.ToInt32(btRcv, 0);
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), "ERR") == 0)
                        {
                            iRet = Convert.ToInt32(Encoding.ASCII.GetString(btRcv, 0, (int)iRcv));
                        }
                        else
                        {
                            iRet = -38;
                        }
                    }
                    else
                    {
                        iRet = -9; //"无响应"
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        public int CHECK_CNC_permission(UInt16 permission_id)
        {
            int iRet = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string strCmd = "CHKCNCPERM";
                    Byte[] btSendBuffer = new Byte[4096];
                    Byte[] btSrc = new Byte[512];
                    Byte[] btSnd = new Byte[2048];
                    Byte[] btDst = new Byte[512];
                    Byte[] btRcv = new Byte[2048];
                    UInt16 iSrc = 0, iRcv = 0;
                    UInt32 iReserved1 = 0, iReserved2 = 0;
                    Int32 iUsedLen = 0;
                    int iSend = 0, iRead = 0;

                    NetworkStream streamSocket = m_TcpClient.GetStream();
                    streamSocket.ReadTimeout = mTimeout;

                    Array.Clear(btSrc, 0, btSrc.Length);
                    btSrc = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(btSnd, 0, btSnd.Length);
                    UInt16 iSnd = 0;
                    Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                    iSnd += 2;
                    iSend = clsCommon.MakePacket(btSendBuffer, btSrc, (UInt16)btSrc.Length, btSnd, 0, 0, iSnd);

                    streamSocket.Write(btSendBuffer, 0, iSend);
                    iRead = streamSocket.Read(btSendBuffer, 0, 4000);

                    if (iRead > MinPacketSize)
                    {
                        clsCommon.ParsePacket(btSendBuffer, btDst, ref iSrc, btRcv, ref iReserved1, ref iReserved2, ref iRcv, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), strCmd) == 0)
                        {
                            // The answer is read straight from the raw receive buffer, not from
                            // btRcv. The offset 13 plus the command name length is taken to be
                            // where the payload begins after the header and the echoed name. If
                            // the packet layout changes, this offset must change with it.
                            iUsedLen = CommonClass.HEADER_SIZE + btSrc.Length;
                            // This return happens inside the try block, so the finally block still
                            // releases the semaphore.
                            if (iRcv == 0)
                                return -999;
                            // Only one byte is read, as a boolean, so the result is 1 when that
                            // byte is nonzero and 0 otherwise.
                            iRet = Convert.ToInt32(BitConverter.ToBoolean(btSendBuffer, iUsedLen));
                            iUsedLen++;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), "ERR") == 0)
                        {
                            iRet = Convert.ToInt32(Encoding.ASCII.GetString(btRcv, 0, (int)iRcv));
                        }
                        else
                        {
                            iRet = -38;
                        }
                    }
                    else
                    {
                        iRet = -9;
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        public int Check_current_permission(UInt16 permission_id)
        {
            int iRet = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string strCmd = "CHKAUTH";
                    Byte[] btSendBuffer = new Byte[4096];
                    Byte[] btSrc = new Byte[512];
                    Byte[] btSnd = new Byte[2048];
                    Byte[] btDst = new Byte[512];
                    Byte[] btRcv = new Byte[2048];
                    UInt16 iSrc = 0, iRcv = 0;
                    UInt32 iReserved1 = 0, iReserved2 = 0;
                    Int32 iUsedLen = 0;
                    int iSend = 0, iRead = 0;

                    NetworkStream streamSocket = m_TcpClient.GetStream();
                    streamSocket.ReadTimeout = mTimeout;

                    Array.Clear(btSrc, 0, btSrc.Length);
                    btSrc = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(btSnd, 0, btSnd.Length);
                    UInt16 iSnd = 0;
                    Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                    iSnd += 2;
                    iSend = clsCommon.MakePacket(btSendBuffer, btSrc, (UInt16)btSrc.Length, btSnd, 0, 0, iSnd);

                    streamSocket.Write(btSendBuffer, 0, iSend);
                    iRead = streamSocket.Read(btSendBuffer, 0, 4000);

                    if (iRead > MinPacketSize)
                    {
                        clsCommon.ParsePacket(btSendBuffer, btDst, ref iSrc, btRcv, ref iReserved1, ref iReserved2, ref iRcv, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), strCmd) == 0)
                        {
                            // Same raw-buffer offset as in CHECK_CNC_permission: 13 bytes plus the
                            // length of "CHKAUTH" points at the first payload byte, read here as a
                            // 32-bit result.
                            iUsedLen = CommonClass.HEADER_SIZE + btSrc.Length;
                            if (iRcv == 0)
                                return -999;
                            iRet = BitConverter.ToInt32(btSendBuffer, iUsedLen);
                            iUsedLen += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), "ERR") == 0)
                        {
                            iRet = Convert.ToInt32(Encoding.ASCII.GetString(btRcv, 0, (int)iRcv));
                        }
                        else
                        {
                            iRet = -38;
                        }
                    }
                    else
                    {
                        iRet = -9;
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        public int Check_default_password(UInt16 permission_id)
        {
            int iRet = 0;

            // The default-password check accepts only levels 1, 2, 16 and 16384.
            if (permission_id != 1
                && permission_id != 2
                && permission_id != 16
                && permission_id != 16384)
            {
                return -17;
            }

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass clsCommon = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string strCmd = "CHKDEFAULTPWD";
                    Byte[] btSendBuffer = new Byte[4096];
                    Byte[] btSrc = new Byte[512];
                    Byte[] btSnd = new Byte[2048];
                    Byte[] btDst = new Byte[512];
                    Byte[] btRcv = new Byte[2048];
                    UInt16 iSrc = 0, iRcv = 0;
                    UInt32 iReserved1 = 0, iReserved2 = 0;
                    Int32 iUsedLen = 0;
                    int iSend = 0, iRead = 0;

                    NetworkStream streamSocket = m_TcpClient.GetStream();
                    streamSocket.ReadTimeout = mTimeout;

                    Array.Clear(btSrc, 0, btSrc.Length);
                    btSrc = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(btSnd, 0, btSnd.Length);
                    UInt16 iSnd = 0;
                    Array.Copy(BitConverter.GetBytes(permission_id), 0, btSnd, (int)iSnd, 2);
                    iSnd += 2;
                    iSend = clsCommon.MakePacket(btSendBuffer, btSrc, (UInt16)btSrc.Length, btSnd, 0, 0, iSnd);

                    streamSocket.Write(btSendBuffer, 0, iSend);
                    iRead = streamSocket.Read(btSendBuffer, 0, 4000);

                    if (iRead > MinPacketSize)
                    {
                        clsCommon.ParsePacket(btSendBuffer, btDst, ref iSrc, btRcv, ref iReserved1, ref iReserved2, ref iRcv, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), strCmd) == 0)
                        {
                            // Same raw-buffer offset rule: 13 plus the length of "CHKDEFAULTPWD"
                            // (13 characters) gives offset 26 into btSendBuffer.
                            iUsedLen = CommonClass.HEADER_SIZE + btSrc.Length;
                            if (iRcv == 0)
                                return -999;
                            iRet = BitConverter.ToInt32(btSendBuffer, iUsedLen);
                            iUsedLen += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(btDst, 0, (int)iSrc), "ERR") == 0)
                        {
                            iRet = Convert.ToInt32(Encoding.ASCII.GetString(btRcv, 0, (int)iRcv));
                        }
                        else
                        {
                            iRet = -38;
                        }
                    }
                    else
                    {
                        iRet = -9;
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        #endregion
    }
}
