using System;
using System.Linq;

namespace CNCNetLib
{
    /// <summary>
    /// 定義CNC ICNCInfo.cs 有作用到的 Method_API Definition
    /// </summary>
    public interface ICNCInfo
    {
        #region (1) Connection

        /// <summary>
        /// 1.1 Set connection-associated information.(Set前必須先AddRef, 之後需要AddRef. realse)
        /// </summary>
        int SetConnectInfo(string strLocalIP, string strRemoteIP, int iTimeout);

        /// <summary>
        /// 1.2 To initiate a connection with controller based on permission.
        /// </summary>
        int Connect();

        /// <summary>
        /// 1.3 To disconnect from controller.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// 1.4 To check if current connection is disconnected or not.
        /// </summary>
        bool IsConnect();

        #endregion

        #region (2) Permission

        /// <summary>
        /// 2.1 To check the specific permission associated with password.
        /// </summary>
        int Check_current_permission(ushort permission_id);

        /// <summary>
        /// 2.2 To check the specific permission associated with default password.
        /// </summary>
        int Check_default_password(ushort permission_id);

        /// <summary>
        /// 2.3 To read current permission level.
        /// </summary>
        int READ_current_permission(out ushort permission_id);

        /// <summary>
        /// 2.4 To set specific permission as locking. 
        /// </summary>
        int LockPermission(ushort permission_id);
        /// <summary>
        /// 2.5 To set all permission as locking.
        /// </summary>
        int LockPermission();

        /// <summary>
        /// 2.6 To unlock specific permission associated with password.
        /// </summary>
        int UnLockPermission(ushort permission_id, string strPassword);

        /// <summary>
        /// 2.7 To unlock specific permission associated with user name and password.
        /// </summary>
        int UnLockPermission(ushort Permission_Level, string User_Name, string User_Pwd);

        /// <summary>
        /// 2.8 To change password of specific permission. 
        /// </summary>
        int Change_Password(ushort permission_id, string strOrgPwd, string strNewPwd);

        /// <summary>
        /// 2.9 To change user name and password of specific permission. 
        /// </summary>
        int Change_Password(ushort Permission_Level, string Org_User_Name, string New_User_Name, string Org_Pwd, string New_Pwd);

        /// <summary>
        /// 2.10 To add User Level level with specific user name/password.
        /// </summary>
        int Permission_Account_Add(ushort Permission_Level, string User_Name, string User_Pwd);

        /// <summary>
        /// 2.11 To delete User Level level with specific user name/password.
        /// </summary>
        int Permission_Account_Delete(ushort Permission_Level, string User_Name, string User_Pwd);

        /// <summary>
        /// 2.12 To read all current permission information.
        /// </summary>
        int Permission_Account_List(out ushort Permission_Count,
                                    out ushort[] Permission_Level,
                                    out string[] User_Name,
                                    out string[] User_Pwd);

        /// <summary>
        /// 2.13 To reset the specific permission password to default password.
        /// </summary>
        int Reset_Password(ushort permission_id);

        #endregion

        #region (3) Monitoring

        /// <summary>
        /// 3.1.1 To read CNC running/alarm flag.
        /// </summary>
        int READ_CNCFlag(out bool WorkingFlag, out bool AlarmFlag);
        /// <summary>
        /// 3.1.2 To read CNC running/alarm flag/restart cause.
        /// </summary>
        int READ_CNCFlag(out bool WorkingFlag, out bool AlarmFlag, out byte RestartAct);

        /// <summary>
        /// 3.2 To read CNC type, APP resource, system version, scre
        /// </summary>
        int READ_CNC_information(out uint CncType,
                                 out ushort MaxChannels,
                                 out ushort Series,
                                 out string Nc_Ver,
                                 out ushort ScrewUnit,
                                 out ushort DisplayUnit,
                                 out uint ApiVersion);

        /// <summary>
        /// 3.2.2 To read CNC channel information.
        /// </summary>
        int READ_Channel_information(out uint Channels,
                                      out ushort[] AxesOfChannel,
                                      out ushort[] ServoAxesofChannel,
                                      out ushort[] MaxAxisOfChannel,
                                      out string[,] AxisNameOfChannel,
                                      out ushort[] DecPointOfChannel);

        /// <summary>
        /// 3.3.1 To read total axes in specific channel.
        /// </summary>
        int READ_axis_count(ushort Channel, out ushort AxisCount);

        /// <summary>
        /// 3.3.2 To read total spindles in specific channel.
        /// </summary>
        int READ_spindle_count(ushort Channel, out ushort SpindleCount);

        /// <summary>
        /// 3.4.1 To read current status in specific channel.
        /// </summary>        
        int READ_status(ushort Channel,
                        out string MainProg,
                        out string CurProg,
                        out string ProgPath,
                        out int CurSeq,
                        out int MDICur,
                        out int Mode,
                        out int Status,
                        out bool IsAlarm,
                        out bool IsWorking,
                        out byte RestartAct);

        /// <summary>
        /// 3.4.2 To read current nc motion information in specific channel.
        /// </summary>      
        int READ_NCMOTION(ushort Channel,
                          ushort Unit,
                          out uint iSpSpeed,
                          out double iFeed,
                          out short iLoad,
                          out uint iActSpeed,
                          out double iActFeed,
                          out uint iDwellTime,
                          out short iMCutter,
                          out ushort iCutterLib,
                          out ushort iCmdCutter,
                          out ushort iStandbyCutter,
                          out ushort iStandbyCast,
                          out ushort iDData,
                          out ushort iHData,
                          out ushort iTData,
                          out ushort iMData,
                          out char[] GGroup,
                          out ushort iSpeedF,
                          out ushort iSpeedRPD,
                          out ushort iSpeedS,
                          out double iSpeedJOG,
                          out ushort iSpeedMPG);

        /// <summary>
        /// <para>(舊版)請參考，READ_NCMOTION</para> 
        /// </summary>
        int READ_feed_spindle(ushort Channel,
                              ushort Unit,
                              out double OvFeed,
                              out uint OvSpindle,
                              out double ActFeed,
                              out uint ActSpindle);

        /// <summary>
        /// 3.4.3 To read 21 lines of G-code in specific channel.
        /// </summary>       
        int READ_gcode(ushort Channel,
                       out string[] Gdata);

        /// <summary>
        /// <para>(舊版)請參考，READ_NCMOTION</para> 
        /// </summary>
        int READ_othercode(ushort Channel,
                           out int HCode,
                           out int DCode,
                           out int TCode,
                           out int MCode,
                           out int FCode,
                           out int SCode);

        /// <summary>
        /// 3.5.1 To read CNC host name in the current connection.
        /// </summary>
        int READ_CNC_HostName(out string strName);

        /// <summary>
        /// 3.5.2 To write CNC host name in the current connection.
        /// </summary>
        int WRITE_CNC_HostName(string strName);

        /// <summary>
        /// 3.6 To read G-code/M-code format of controller.
        /// </summary>
        int READ_CodeLine();

        /// <summary>
        /// 3.7 To read customed type.
        /// </summary>
        int READ_Customed_Type(out ushort customed_Type);

        /// <summary>
        /// 3.8.1 To read Position value of specific channel, use unit and mode.
        /// </summary>
        int READ_POSITION(ushort Channel,
                          ushort Unit,
                          out string[] AxisName,
                          out double[] Coor_Mach,
                          out double[] Coor_Abs,
                          out double[] Coor_Rel,
                          out double[] Coor_Res,
                          out double[] Coor_Offset);

        /// <summary>
        /// 3.8.2 將座標系里特定軸的座標值歸零
        /// </summary>
        int CLEAR_Relative_Coord(ushort Channel,
                                 ushort Axis);
        /// <summary>
        /// 3.8.3 To clear all axis' Relative coordinate value.
        /// </summary>
        int CLEAR_Relative_Coord_all(ushort Channel);

        /// <summary>
        /// 3.9.1 To read G-Code position value of specific channel.
        /// </summary>
        int READ_GPOSITION(ushort Channel,
                           ushort Unit,
                           ushort Index,
                           ushort Length,
                           out double[,] GPositionArray);

        /// <summary>
        /// 3.9.2 To write G-Code position value of specific channel.
        /// </summary>
        int WRITE_GPOSITION(ushort Channel,
                            ushort Unit,
                            ushort Index,
                            ushort Length,
                            double[,] GPositionArray);

        /// <summary>
        /// 3.9.3 To read G-Code position table title.
        /// </summary>    
        int READ_GPOSITION_Title(out string[] GPOSITION_Title);


        /// <summary>
        /// 3.10.1 To read Offset Coordinate.
        /// In API version 4 用  READ_MT_ZAXIS_INFO 設定
        /// In API version 2 控制器上的設定 當機床彩用 ”坐標平移” 功能，則 PosOffset 的值為平移的值
        /// In API version 3/4 坐標平移的那一軸的 PosOffset 的值為平移的值, 但在 计数\机械坐标 选 机械坐标 会显示 0
        /// </summary>
        int READ_Offset_Coord(ushort Channel,
                              ushort Unit,
                              out double[] CoordArray);
        /// <summary>
        /// 3.10.2 To write Offset Coordinate.
        /// </summary>   
        int WRITE_Offset_Coord(ushort Channel,
                               ushort Unit,
                               double[] CoordArray);

        /// <summary>
        /// 3.11 To read total CNC runtime & time of a single task.
        /// </summary>    
        int READ_processtime(out uint TotalWorkTime,
                             out uint SingleWorkTime);
        /// <summary>
        /// 3.12 To clear total CNC runtime.
        /// </summary>    
        int CLEAR_processtime();


        /// <summary>
        /// 3.13.1 To read target/finish part count.
        /// </summary>    
        int READ_part_count(out ushort target_part_count,
                            out ushort finish_part_count);
        /// <summary>
        /// 3.13.2 To write target/finish part count.
        /// </summary>
        int WRITE_part_count(ushort target_part_count,
                             ushort finish_part_count);
        /// <summary>
        /// 3.13.3 To clear target/finish part count.
        /// </summary>   
        int CLEAR_part_count();

        /// <summary>
        /// 3.14.1 To read macro variable value.
        /// </summary>   
        int READ_MacroVariable(ushort Channel,
                               uint VarType,
                               uint VarIndex,
                               uint VarLength,
                               out double[] RetArray);
        /// <summary>
        /// Reads a single macro variable addressed by its ID rather than by the type/index/length
        /// range that READ_MacroVariable takes. The value comes back in RetValue and is valid only
        /// when the returned status indicates success.
        /// </summary>
        int READ_MacroVariablebyID(ushort Channel,
                               uint MacroID,
                               out double RetValue);

        /// <summary>
        /// 3.14.2 To write macro variable value.
        /// </summary>   
        int WRITE_MacroVariable(ushort Channel,
                                uint VarType,
                                uint VarIndex,
                                uint VarLength,
                                double[] VarArray);
        /// <summary>
        /// Writes one macro variable by its ID. It is the single-value counterpart of
        /// WRITE_MacroVariable, so no VarLength or array sizing is involved.
        /// </summary>
        int WRITE_MacroVariablebyID(ushort Channel,
                                uint MacroID,
                                double SetValue);


        /// <summary>
        /// 3.15.1 To read PLC address value count.
        /// </summary>   
        int READ_PLC_ADDR_BUFFSIZE(uint DevType, uint DevStart, uint DevNum);

        /// <summary>
        /// 3.15.2 To read PLC address value.
        /// </summary>   
        int READ_PLC_ADDR(uint DevType,
                          uint DevStart,
                          uint DevNum,
                          out byte[] RetArray);

        /// <summary>
        /// 3.15.3 To write PLC address value.
        /// </summary>   
        int WRITE_PLC_ADDR(uint DevType,
                           uint DevStart,
                           uint DevNum,
                           byte[] SetArray);
        /// <summary>
        /// 3.15.4 To write PLC address value by Customer permission. need default
        /// </summary>   
        int WRITE_Customized_PLC_ADDR(uint DevType,
                           uint DevStart,
                           uint DevNum,
                           byte[] SetArray);

        /// <summary>
        /// 3.16 To read current alarm message count.
        /// </summary>   
        int READ_current_alarm_count(out uint AlarmCount);
        /// <summary>
        /// 3.17 To read history alarm message count.
        /// </summary>  
        int READ_history_alarm_count(out uint AlarmCount);

        /// <summary>
        /// 3.18 To read current alarm message.
        /// </summary>   
        int READ_alm_current(out ushort AlarmCount,
                             out ushort[] AlarmCode,
                             out ushort[] AlarmDataLen,
                             out ushort[,] AlarmData,
                             out string[] AlarmMsg,
                             out string[] AlarmDateTime);

        /// <summary>
        /// 3.18.1 To read current alarm message.
        /// </summary>   
        int READ_alm_current(out ushort AlarmCount,
                             out ushort[] AlarmCode,
                             out ushort[] AlarmType,
                             out ushort[] AlarmDataLen,
                             out ushort[,] AlarmData,
                             out byte[,] AlarmMsgBytes,
                             out string[] AlarmDateTime);
        /// <summary>
        /// 3.18.2 To read the maximum (AlarmCode=45,积单数/警讯数溢位) of the current alarm message.
        /// </summary> 
        int READ_alm_current_NEW(out ushort AlarmCount,
                           out ushort[] AlarmCode,
                           out ushort[] AlarmDataLen,
                           out ushort[,] AlarmData,
                           out string[] AlarmMsg,
                           out string[] AlarmDateTime);
        /// <summary>
        /// 3.19 To read all/part history alarm message.
        /// </summary>  
        int READ_alm_history_all(out ushort AlarmCount,
                                 out ushort[] AlarmCode,
                                 out ushort[] AlarmDataLen,
                                 out ushort[,] AlarmData,
                                 out string[] AlarmMsg,
                                 out string[] AlarmDateTime);

        /// <summary>
        /// 3.19.1 To read all/part history alarm message.
        /// </summary>  
        int READ_alm_history_all(out ushort AlarmCount,
                                 out ushort[] AlarmCode,
                                 out ushort[] AlarmType,
                                 out ushort[] AlarmDataLen,
                                 out ushort[,] AlarmData,
                                 out byte[,] AlarmMsgBytes,
                                 out string[] AlarmDateTime);

        /// <summary>
        /// 3.20 To clear history alarm message.
        /// </summary> 
        int CLEAR_alm_history();

        /// <summary>
        /// 3.21 To read specific history alarm message.
        /// </summary>  
        int READ_alm_history(ushort AlarmIndex,
                             ushort AlarmLength,
                             out ushort AlarmCount,
                             out ushort[] AlarmCode,
                             out ushort[] AlarmDataLen,
                             out ushort[,] AlarmData,
                             out string[] AlarmMsg,
                             out string[] AlarmDateTime);

        /// <summary>
        /// This overload adds AlarmType and returns each message as raw bytes in AlarmMsgBytes
        /// rather than as strings. The caller chooses the text encoding, for example by using
        /// READ_FileSystemEncoding.
        /// </summary>
        int READ_alm_history(ushort AlarmIndex,
                             ushort AlarmLength,
                             out ushort AlarmCount,
                             out ushort[] AlarmCode,
                             out ushort[] AlarmType,
                             out ushort[] AlarmDataLen,
                             out ushort[,] AlarmData,
                             out byte[,] AlarmMsgBytes,
                             out string[] AlarmDateTime);
        #endregion

        #region (4)FTP

        /// <summary>
        /// 4.1 To read specific disk space available.
        /// </summary>    
        int READ_disk_quota(char disktype,
                            out int diskquota);

        /// <summary>
        /// 4.2 To read internal disk space available.
        /// </summary>  
        int READ_inter_disk_quota(out uint diskquota);

        /// <summary>
        /// 4.3 To read directory list on specific path.
        /// </summary>  
        int READ_dir_list(string strPath,
                          out string[,] FileList);

        /// <summary>
        /// 4.4 To upload file from PC to controller
        /// </summary>  
        int UPLOAD_file(string strSrc,
                        string strDst,
                        ref uint Percent);
        /// <summary>
        /// 4.4.1 To upload file from PC to controller, and replace main file
        /// </summary>  
        int UPLOAD_AND_REPLACE_MAIN_FILE(string strSrc,
                        string strDst,
                        ref uint Percent);

        /// <summary>
        /// 4.5 To download file from controller to PC.
        /// </summary> 
        int DOWNLOAD_file(string strSrc,
                          string strDst,
                          ref uint Percent);

        /// <summary>
        /// 4.6 To delete file from specific path.
        /// </summary> 
        int DELETE_file(string strDeleteFile);

        /// <summary>
        /// 4.7 To rename specific file.
        /// </summary> 
        int RENAME_file(string strSrc,
                        string strDst);

        /// <summary>
        /// 4.8 創牌一個名字为 strDirectory 的资料夹
        /// </summary> 
        int MAKE_directory(string strDirectory);

        /// <summary>
        /// 4.9 移除一个名字为 strDirectory 的资料夹
        /// </summary> 
        int REMOVE_directory(string strDirectory);


        /// <summary>
        /// 4.10 To write file to controller temporarily to be main program. 
        /// </summary> 
        int WRITE_nc_main(ushort Channel,
                          string strFilePath);
        /// <summary>
        /// 4.11 To close temporary file in controller.
        /// </summary>        
        int CLOSE_nc_main(ushort Channel);

        /// <summary>
        /// 4.12 To read current progress, MDI is 2-tuple {MDI, layer_index}
        /// </summary>
        int READ_nc_pointer(
            out int LineNum,
            out int MDILineNum);

        /// <summary>
        /// 4.13 To read preview 5 lines of G-code
        /// </summary> 
        int READ_preview_code(ushort CodeCount,
                              out uint[] LineNo,
                              out string[] strCode);

        /// <summary>
        /// 4.14 To read current 5 lines of G-code
        /// </summary> 
        int READ_current_code(ushort CodeCount,
                              out uint[] LineNo,
                              out string[] strCode);


        /// <summary>
        /// 4.15 To split file.
        /// </summary> 
        int SplitFile(string SpliteFile,
                      string CreateDirPath,
                      out ushort SpliteFileCount,
                      char CheckChar = '_');
        #endregion

        #region (5) Cutter

        /// <summary>
        /// 5.1 To read calibration parameter title.
        /// </summary> 
        int READ_cutter_title(out string[] CutterTitle);

        /// <summary>
        /// 5.2 To read calibration parameter total count.
        /// </summary> 
        int READ_cutter_count(out ushort cutter_count);

        /// <summary>
        /// 5.3 To read calibration parameter value.
        /// </summary> 
        int READ_cutter(ushort Unit,
                        ushort Index,
                        ushort Length,
                        out double[,] CutterData);

        /// <summary>
        /// 5.4 To write calibration parameter value.
        /// </summary> 
        int WRITE_cutter(ushort Unit,
                         ushort Index,
                         ushort Length,
                         double[,] CutterData);

        /// <summary>
        /// 5.5 To read magazine information value.
        /// </summary> 
        int READ_magazine_info(ushort MagaID,
                               out ushort CutterNum,
                               out ushort CMDCutterID,
                               out ushort StandbyCutterID,
                               out ushort StandbyMagaID,
                               out short SPCutterID,
                               out short[] CutterID);

        /// <summary>
        /// 5.6 To write magazine info at specific set.
        /// </summary> 
        int WRITE_magazine_info(ushort MagaID,
                                ushort SetID,
                                short CutterID);

        /// <summary>
        /// 5.7 重置刀库上的所有刀具信息，不可在开机后使用，依刀库容量，耗时5到20分钟
        /// </summary> 
        int RESET_magazine_info(ushort MagaID);


        /// <summary>
        /// 5.8 To lock magazine at specific set.
        /// </summary> 
        int WRITE_lock_magazine(ushort MagaID,
                                ushort SetID);
        /// <summary>
        /// 5.9 To unlock magazine at specific set.
        /// </summary> 
        int WRITE_unlock_magazine(ushort MagaID,
                                  ushort SetID);
        #endregion

        #region (6) System Parameter
        /// <summary>
        /// To read servo load peak of axes in specific channel.
        /// </summary>
        int READ_servo_load_peak(ushort Channel,
                                 out ushort AxisCount,
                                 out ushort[] AxisNr,
                                 out bool[] Result,
                                 out int[] AxisValue);

        /// <summary>
        /// To read spindle load peak of axes in specific channel.
        /// </summary>
        int READ_spindle_load_peak(ushort Channel,
                                   out ushort AxisCount,
                                   out ushort[] AxisNr,
                                   out bool[] Result,
                                   out int[] AxisValue);

        /// <summary>
        /// To read servo load of axes in specific channel.
        /// </summary>
        int READ_servo_load(ushort Channel,
                            out ushort AxisCount,
                            out ushort[] AxisNr,
                            out bool[] Result,
                            out int[] AxisValue);

        /// <summary>
        /// To read spindle load of axes in specific channel.
        /// </summary>
        int READ_spindle_load(ushort Channel,
                              out ushort AxisCount,
                              out ushort[] AxisNr,
                              out bool[] Result,
                              out int[] AxisValue);

        /// <summary>
        /// To read servo speed of axes in specific channel.
        /// </summary>
        int READ_servo_speed(ushort Channel,
                             out ushort AxisCount,
                             out ushort[] AxisNr,
                             out bool[] Result,
                             out int[] AxisValue);

        /// <summary>
        /// To read spindle speed of axes in specific channel.
        /// </summary>
        int READ_spindle_speed(ushort Channel,
                               out ushort AxisCount,
                               out ushort[] AxisNr,
                               out bool[] Result,
                               out int[] AxisValue);

        /// <summary>
        /// To read servo temperature of axes in specific channel.
        /// </summary>
        int READ_servo_temperature(ushort Channel,
                                   out ushort AxisCount,
                                   out ushort[] AxisNr,
                                   out bool[] Result,
                                   out int[] AxisValue);

        /// <summary>
        /// To read spindle temperature of axes in specific channel.
        /// </summary>
        int READ_spindle_temperature(ushort Channel,
                                     out ushort AxisCount,
                                     out ushort[] AxisNr,
                                     out bool[] Result,
                                     out int[] AxisValue);

        /// <summary>
        /// Writes one servo parameter, addressed by channel, axis, group and parameter ID. Unlike
        /// the CNC parameter calls, all four selectors are signed shorts here, so values above
        /// short.MaxValue cannot be passed.
        /// </summary>
        int WRITE_single_servo_parameter(short Channel, short AXNr, short GroupID, short ParaID, uint Data);

        /// <summary>
        /// Reads one CNC parameter. The raw value arrives in Data with DataSize bytes, and DataType
        /// tells how to interpret those bytes. The out fields GroupID, SubGroupID, ParaChannel and
        /// ParaAxis echo where the controller actually found the parameter.
        /// </summary>
        int READ_CNCParameter_Single(ushort Channel,
                                             uint ParaID,
                                             short SubItem,
                                             short AXNr,
                                             out ushort GroupID,
                                             out short SubGroupID,
                                             out short ParaChannel,
                                             out short ParaAxis,
                                             out short DataType,
                                             out ushort DataSize,
                                             out byte[] Data);

        /// <summary>
        /// Writes one CNC parameter as raw bytes. Data must match the type and size that
        /// READ_CNCParameter_Single reports for the same ParaID, SubItem and AXNr.
        /// </summary>
        int WRITE_CNCParameter_Single(ushort Channel,
                                               uint ParaID,
                                               short SubItem,
                                               short AXNr,
                                               byte[] Data);

        /// <summary>
        /// Sets the spindle (S) setting value. READ_SF_Limit reports the range the controller
        /// allows for it.
        /// </summary>
        int WRITE_S_setting(uint SetValue);

        /// <summary>
        /// Sets the feed (F) setting value. READ_SF_Limit reports the range the controller allows
        /// for it.
        /// </summary>
        int WRITE_F_setting(uint SetValue);

        /// <summary>
        /// Sets S and F together in one call, in place of two separate writes.
        /// </summary>
        int WRITE_SF_setting(uint S_Value, uint F_Value);

        /// <summary>
        /// Reports the minimum and maximum values for S and F. Values written through
        /// WRITE_S_setting, WRITE_F_setting or WRITE_SF_setting are expected to fall within these
        /// limits.
        /// </summary>
        int READ_SF_Limit(out int MinOfS,
                          out int MaxOfS,
                          out int MinOfF,
                          out int MaxOfF);

        /// <summary>
        /// Returns the controller clock as a string. The format is whatever the controller sends.
        /// </summary>
        int READ_System_Time(out string strSystemTime);

        /// <summary>
        /// Resets the controller system. The connection may drop afterwards, so check IsConnect
        /// before making further calls.
        /// </summary>
        int Reset_System();
        #endregion

        #region (7) Variable
        /// <summary>
        /// 7.1 To read system variable. (include system/equipment/interface)
        /// </summary>  
        int READ_system_variable(out ushort SysVarNum,
                                 out ushort AxisVarNum,
                                 out ushort[] SysVarChannel,
                                 out ushort[] SysVarID,
                                 out ushort[] SysVarType,
                                 out byte[,] SysVarValue,
                                 out ushort[] AxisVarChannel,
                                 out ushort[] AxisNum,
                                 out ushort[] AxisVarID,
                                 out ushort[] AxisVarType,
                                 out ushort[,] AxisID,
                                 out byte[,,] AxisVarValue);


        /// <summary>
        /// 7.2.1 To read User Variable.
        /// </summary>  
        int READ_user_variable(out ushort VarNum,
                               out ushort[] VarReg,
                               out ushort[] VarValue);
        /// <summary>
        /// 7.2.2 To write User Variable Register.
        /// </summary>  
        int WRITE_user_variable_register(ushort VarID, ushort VarReg);
        /// <summary>
        /// 7.2.3 To set User Variable value.
        /// </summary>  
        int WRITE_user_variable_value(ushort VarID, ushort SetValue);
        /// <summary>
        /// 7.2.4 To delete User Variable.
        /// </summary>  
        int DELETE_user_variable(ushort VarID);


        /// <summary>
        /// 7.3.1 To read Interface Variable.
        /// </summary>  
        int READ_equip_variable(out ushort VarNum,
                                out ushort[] VarReg,
                                out ushort[] VarValue);
        /// <summary>
        /// 7.3.2 To write Interface Variable Register.
        /// </summary>  
        int WRITE_equip_variable_register(ushort VarID, ushort VarReg);
        /// <summary>
        /// 7.3.3 To set Interface Variable value.
        /// </summary>  
        int WRITE_equip_variable_value(ushort VarID, ushort SetValue);
        /// <summary>
        /// 7.3.4 To delete Interface Variable.
        /// </summary>  
        int DELETE_equip_variable(ushort VarID);

        #endregion

        #region (8) Communication
        /// <summary>
        /// Returns system status as a list of ParaCount entries. Each entry has an ID, a name, a
        /// DataType and a DataSize, and row i of Data holds the raw bytes for entry i.
        /// </summary>
        int READ_system_status(out ushort ParaCount,
                               out ushort[] ParaID,
                               out string[] ParaName,
                               out ushort[] DataType,
                               out ushort[] DataSize,
                               out byte[,] Data);


        /// <summary>
        /// Returns firmware version entries in the same list layout as READ_system_status.
        /// </summary>
        int READ_FW_version(out ushort ParaCount,
                            out ushort[] ParaID,
                            out string[] ParaName,
                            out ushort[] DataType,
                            out ushort[] DataSize,
                            out byte[,] Data);


        /// <summary>
        /// Returns hardware version entries in the same list layout as READ_system_status.
        /// </summary>
        int READ_HW_version(out ushort ParaCount,
                            out ushort[] ParaID,
                            out string[] ParaName,
                            out ushort[] DataType,
                            out ushort[] DataSize,
                            out byte[,] Data);

        /// <summary>
        /// 8.9 To read the specification of communication interface.
        /// </summary>  
        int READ_equip_infomation(out ushort InfoCount,
                                  out string[] EquipInfo);

        /// <summary>
        /// 8.10 To write the specification of communication interface.
        /// </summary>  
        int WRITE_equip_infomation(ushort EquipID,
                                   string strInfo);

        /// <summary>
        /// 8.11 To delete the specification of communication interface.
        /// </summary>  
        int DELETE_equip_infomation(ushort EquipID);

        /// <summary>
        /// 8.12 To read file system encoding 
        /// encodingType 0 - UTF8, 1 - Big5, 2 - others.
        /// </summary>  
        int READ_FileSystemEncoding(out ushort encodingType);

        /// <summary>
        /// 8.13 To read api version. (If the API version number is 3, it is necessary to consider the condition of leap year when checking the warranty period.)
        /// </summary>  
        int READ_API_Version(out ushort apiVersion);
        #endregion

        #region (9) Monitor
        /// <summary>
        /// 9.1.1 To read total Remote I/O module count.
        /// 1.1 alone the will continue getting following information on specific module.
        /// if is equal to zero, please reinitialize and do not use signal monitor record function.
        /// </summary> 
        int READ_RIO_MONITOR(out ushort RIONum,
                             out bool[] IsEnable,
                             out bool[] IsConnect,
                             out ushort[] RIOType);

        /// <summary>
        /// 9.2.1 To read total Servo module count.
        /// 2.1 alone the will continue getting following information on specific module .
        /// if is zero, please reinitialize or restart program before using information function.
        /// </summary> 
        int READ_SERVO_MONITOR(out ushort Num,
                          out short[] Channel,
                          out short[] AxisID,
                          out bool[] IsConnect,
                          out bool[] IsServoOn,
                          out short[] Load,
                          out short[] Peak,
                          out double[] MechCoord,
                          out bool[] IsHome,
                          out bool[] AbsHomeSet,
                          out ushort[] EncoderType);

        /// <summary>
        /// Sets the home position for one axis in a channel. READ_SERVO_MONITOR then reports the
        /// result through IsHome and AbsHomeSet.
        /// </summary>
        int WRITE_home_setting(ushort Channel, ushort AxisID);

        /// <summary>
        /// 9.3.1 To read system variable current value.
        /// </summary> 
        int READ_Variable_MONITOR_SysVar(out ushort Type0_Num,
                                         out ushort Type1_Num,
                                         out ushort[] Type0_Value,
                                         out float[] Type1_Value);

        /// <summary>
        /// 9.3.2 To read channel variable current value.
        /// </summary> 
        int READ_Variable_MONITOR_ChannelVar(ushort Channel,
                                             out ushort Type0_Num,
                                             out ushort Type1_Num,
                                             out ushort Type2_Num,
                                             out ushort[] Type0_Value,
                                             out float[] Type1_Value,
                                             out double[] Type2_Value);


        /// <summary>
        /// 9.3.3 To read axis variable current value.
        /// </summary> 
        int READ_Variable_MONITOR_AxisVar(ushort Channel,
                                          out ushort AxisNum,
                                          out ushort[] AxisID,
                                          out ushort Type0_Num,
                                          out ushort Type1_Num,
                                          out ushort Type2_Num,
                                          out ushort[,] Type0_Value,
                                          out float[,] Type1_Value,
                                          out double[,] Type2_Value);

        /// <summary>
        /// 9.3.4 To read HMI variable current value.
        /// </summary> 
        int READ_Variable_MONITOR_HMIVar(out ushort Type0_Num,
                                         out ushort Type1_Num,
                                         out ushort Type2_Num,
                                         out ushort Type3_Num,
                                         out ushort[] Type0_Value,
                                         out uint[] Type1_Value,
                                         out byte[,] Type2_Value,
                                         out string[] Type3_Value);
        /// <summary>
        /// 9.3.5 To read MLC variable current value.Base on specific PLC port number.
        /// </summary> 
        int READ_Variable_MONITOR_MLCVar(out ushort VarNum,
                                         out ushort[] MLCVar);

        /// <summary>
        /// 9.4.1 To read memory value from ME Access Memory. If read HMI cache, please use this function with 4 (交握请求) set 6.
        /// </summary> 
        int READ_SP_InterMem(ushort memType, ushort offset, ushort length, out ushort[] memValue);

        /// <summary>
        /// 9.4.2 To write memory value into ME Access Memory.
        /// </summary> 
        int WRITE_SP_InterMem(ushort memType, ushort offset, ushort length, ushort[] memValue);

        /// <summary>
        /// 9.4.3 To read memory value of barcode data from ME Access Memory.
        /// </summary> 
        int READ_SP_BarCodeData(ushort offset,
                                ushort length,
                                out byte[] BarcodeValue);
        /// <summary>
        /// 9.4.4 To write memory value of barcode data into ME Access Memory.
        /// </summary> 
        int WRITE_SP_BarCodeData(ushort offset,
                                 ushort length,
                                 byte[] memValue);
        #endregion

        #region (10) Setting
        /// <summary>
        /// 10.1.1  To read axis setting, include channel ID, and other axis information.
        /// </summary> 
        int READ_channel_setting(ushort Channel,
                                 out ushort AxisNum,
                                 out ushort[] AxisID,
                                 out bool[] IsEnable,
                                 out short[] AxisTypeID,
                                 out short[] PortID,
                                 out string[] AxisName);

        /// <summary>
        /// 10.1.2 To write setting of a specific axis into controller.
        /// </summary> 
        int WRITE_channel_setting_single(ushort Channel,
                                         ushort AxisID,
                                         bool IsEnable,
                                         short AxisTypeID,
                                         short PortID,
                                         string AxisName);
        /// <summary>
        /// 10.1.3 To write setting of all axis into controller.
        /// </summary> 
        int WRITE_channel_setting_all(ushort Channel,
                                      bool[] IsEnable,
                                      short[] AxisTypeID,
                                      short[] PortID,
                                      string[] AxisName);


        /// <summary>
        /// 10.2.1 To read port setting.
        /// </summary> 
        int READ_port_info(out ushort PortNum,
                           out ushort[] PortID,
                           out bool[] IsEnable,
                           out short[] ChannelID,
                           out short[] AxisID,
                           out short[] AxisTypeID);

        /// <summary>
        /// 10.3.1 To read Search Line Number.
        /// </summary> 
        int READ_CodeSearch_LineNo(ushort Channel, out int LineNo);

        /// <summary>
        /// 10.3.2 To read Search position.
        /// </summary> 
        int READ_CodeSearch_POSITION(ushort Channel,
                                     ushort Unit,
                                     out ushort AxisNum,
                                     out ushort[] AxisID,
                                     out double[] Coor_Mach,
                                     out double[] Coor_Abs,
                                     out double[] Coor_Rel,
                                     out double[] Coor_Res,
                                     out double[] Coor_Offset);


        /// <summary>
        /// 10.3.3 To set Search instruction.
        /// </summary> 
        int WRITE_CodeSearch_Exec(ushort Channel, string SearchStr);

        /// <summary>
        /// 10.3.4 To initialize MST.
        /// </summary> 
        int READ_CodeSearch_Status(ushort Channel);


        /// <summary>
        /// 10.4.1 To read remote IO status.
        /// </summary> 
        int READ_RIO_Status(out ushort IO_Num,
                            out bool[] RIO_Status);

        /// <summary>
        /// 10.5.1 To read remote IO setting information by specific IO ID.
        /// </summary> 
        int READ_RIO_setting_single(ushort IO_ID,
                                    out bool IsEnable,
                                    out short RIOType,
                                    out uint Polarity,
                                    out bool IsDisc);

        /// <summary>
        /// 10.5.2 To read all remote IO setting information.
        /// </summary> 
        int READ_RIO_setting_all(out ushort IO_Num,
                                 out bool[] IsEnable,
                                 out short[] RIOType,
                                 out uint[] Polarity,
                                 out bool[] IsDisc);
        /// <summary>
        /// 10.5.3 To set remote IO setting information.
        /// </summary> 
        int WRITE_RIO_setting_single(ushort IO_ID,
                                     bool IsEnable,
                                     short RIOType,
                                     uint Polarity,
                                     bool IsDisc);
        /// <summary>
        /// 10.5.4 To set batch remote IO setting information.
        /// </summary> 
        int WRITE_RIO_setting_all(bool[] IsEnable,
                                  short[] RIOType,
                                  uint[] Polarity,
                                  bool[] IsDisc);


        /// <summary>
        /// 10.6.1 To read limit enable setting of specific remote IO port in specific channel.
        /// </summary> 
        int READ_RIO_home_limit(ushort Channel,
                                out ushort Port_Num,
                                out bool[] Homelimit);

        /// <summary>
        /// 10.6.2 To wirte limit enable setting of specific remote IO port in specific channel.
        /// </summary> 
        int WRITE_RIO_home_limit(ushort Channel,
                                 bool[] Homelimit);


        /// <summary>
        /// 10.7.1 To read remote IO filter level.
        /// </summary> 
        int READ_RIO_filter(out ushort FilterLevel);

        /// <summary>
        /// 10.7.2 To write remote IO filter level.
        /// </summary> 
        int WRITE_RIO_filter(ushort FilterLevel);


        /// <summary>
        /// 10.8.1 To write M-code into controller.
        /// </summary> 
        int WRITE_MDI_Load(ushort Cursor, string[] MDIBuffer);

        /// <summary>
        /// 10.8.2 To read M-code content.
        /// </summary> 
        int READ_MDI_code(out uint LineNo,
                          out string[] strCode);

        /// <summary>
        /// 10.8.3 To clear M-code.
        /// </summary> 
        int CLEAR_MDI();


        /// <summary>
        /// 10.9 To read M-code load status.
        /// </summary> 
        int READ_MDI_Load_Status(out bool LoadStatus);

        /// <summary>
        /// 10.10.1 To read current progress of MDI call program.
        /// </summary> 
        int READ_MDI_Current_File(out int LayerIndex,
                                  out string FileName);

        /// <summary>
        /// 10.10.2 To read current progress of MDI 5 lines of G-code.
        /// </summary>
        int READ_MDI_current_code(ushort CodeCount,
                                  out uint[] LineNo,
                                  out string[] strCode);

        #endregion

        #region(11) Graph

        /// <summary>
        /// 11.1.1 To start tool track graph.
        /// </summary> 
        int WRITE_GraphPath_Start();

        /// <summary>
        /// 11.1.2 To stop tool track graph in controller.
        /// </summary>  
        int WRITE_GraphPath_Stop();

        /// <summary>
        /// 11.2.1 To start tool track preview graph.
        /// </summary>
        int WRITE_PreviewGraphPath_Start();

        /// <summary>
        /// 11.2.2 To stop tool track preview graph in controller.
        /// </summary>
        int WRITE_PreviewGraphPath_Stop();

        /// <summary>
        /// 11.3 To start reading tool track graph.
        /// </summary> 
        int READ_GraphPath_Coord(out ushort Count,
                                 out ushort LostCount,
                                 out float[,] MachCoord,
                                 out ushort[] GType,
                                 out ushort[] CutterNo,
                                 out float[] CenterCoord);


        /// <summary>
        /// 11.4 To read Z axis information.
        /// </summary> 
        int READ_MT_ZAXIS_INFO(ushort Channel,
                               out bool[] IsEnable,
                               out short[] PortID,
                               out string[] AxisName);

        /// <summary>
        /// Reads the enable state of each Z axis in the channel. Element order matches
        /// READ_MT_ZAXIS_INFO.
        /// </summary>
        int READ_MT_ZAXIS_Status(ushort Channel,
                               out bool[] IsEnable);

        /// <summary>
        /// Enables or disables one Z axis. ZAxis indexes the same list that READ_MT_ZAXIS_Status
        /// returns.
        /// </summary>
        int WRITE_MT_ZAXIS_Status(ushort Channel,
                               ushort ZAxis,
                               bool IsEnable);

        /// <summary>
        /// Reads rows Index through Index+Length-1 of the per-channel cutter table, converted to
        /// Unit.
        /// </summary>
        int READ_MT_CUTTERINFO(ushort Channel,
                               ushort Unit,
                               ushort Index,
                               ushort Length,
                               out double[,] CutterData);

        /// <summary>
        /// Writes cutter rows to the controller. Note that this takes float[,] while the matching
        /// read returns double[,], so values lose precision on the way in.
        /// </summary>
        int WRITE_MT_CUTTERINFO(ushort Channel,
                               ushort Unit,
                               ushort Index,
                               ushort Length,
                               float[,] CutterData);

        /// <summary>
        /// Reads rows Index through Index+Length-1 of the tool life table for the channel.
        /// </summary>
        int READ_MT_CUTTER_LIFE_INFO(ushort Channel,
                               ushort Index,
                               ushort Length,
                               out ushort[,] LifeData);

        /// <summary>
        /// Writes tool life rows. The layout of LifeData matches what READ_MT_CUTTER_LIFE_INFO
        /// returns.
        /// </summary>
        int WRITE_MT_CUTTER_LIFE_INFO(ushort Channel,
                               ushort Index,
                               ushort Length,
                               ushort[,] LifeData);
        #endregion

        /// <summary>
        /// Converts a value between units. The float and double overloads behave the same and
        /// differ only in precision.
        /// </summary>
        int TransferUnit(float value, ushort Unit, ushort Mode, out float TransferValue);
        /// <summary>
        /// This is the double-precision overload of TransferUnit.
        /// </summary>
        int TransferUnit(double value, ushort Unit, ushort Mode, out double TransferValue);
        /// <summary>
        /// Formats a value with exactly DecPoint decimal places. Using this instead of the default
        /// ToString keeps the digit count the controller expects.
        /// </summary>
        String TransferToString(double value, ushort DecPoint);		//因為double與float轉string會導致底層無法取得所需的資料
        /// <summary>
        /// This is the float overload. The result depends only on DecPoint.
        /// </summary>
        String TransferToString(float value, ushort DecPoint);		//根據小數點位數決定輸出結果

        /// <summary>
        /// Works like WRITE_MacroVariable, but the name indicates it is used without the permission
        /// step.
        /// </summary>
        int WRITE_MacroVariableNoPerm(ushort Channel,
                               uint VarType,
                               uint VarIndex,
                               uint VarLength,
                               double[] VarArray);

		/// <summary>
		/// Works like WRITE_cutter, but the name indicates it is used without the permission step.
		/// </summary>
		int WRITE_cutterNoPerm(ushort Unit,
                         ushort Index,
                         ushort Length,
                         double[,] CutterData);

        //新增取得ＨＭＩ的程式資訊
        int READ_HMIINFO(out int HMIStatus,
                         out ushort HMIMode,
                         out ushort UserPerm,
                         out ushort ScreenID,
                         out ushort CNCVer,
                         out ushort HMIVer,
                         out uint CNCType,
                         out ushort[] AlarmType,
                         out ushort[] AlarmCode,
                         out ushort[,] AlarmData);


        /// <summary>
        /// Reads a CNC parameter by group, parameter ID, channel and axis, and returns it as raw
        /// bytes.
        /// </summary>
        int READ_CNCPARA_S(ushort GroupID, ushort ParaID,
                                       ushort CHNr, ushort AXNr,
                                       out byte[] PARA);

        /// <summary>
        /// Reads a servo parameter by group, parameter ID, channel and axis, and returns it as raw
        /// bytes.
        /// </summary>
        int READ_SERPARA_S(ushort GroupID, ushort ParaID,
                                    ushort CHNr, ushort AXNr,
                                    out byte[] PARA);

        /// <summary>
        /// Returns the whole tool table in Unit. Each array is indexed by cutter, and CutterMaga
        /// holds the magazine placement of each cutter.
        /// </summary>
        int READ_NCCUTTER(ushort Unit,
                              out float[] CutterLength,
                              out float[] CutterRadius,
                              out float[] WearLength,
                              out float[] WearRadius,
                              out int[] CutterLife,
                              out short[,] CutterMaga);


        #region (3) Graph
        /// <summary>
        /// Sends the three MLC files to the controller. All three paths are passed together, so
        /// they should form one matching set.
        /// </summary>
        int UPLOAD_MLC(string GMCFileString, string LADFileString, string LCMFileString);
        /// <summary>
        /// Fetches the three MLC files from the controller into the given paths.
        /// </summary>
        int DOWNLOAD_MLC(string GMCFileString, string LADFileString, string LCMFileString);

        //220059 softpanel 7優化
        int UPLOAD_Softpanel(string CINFileString, string IMGFileString,
            string SCIFileString, string COMFileString);
        /// <summary>
        /// Fetches the soft panel files into strFolder.
        /// </summary>
        int DOWNLOAD_Softpanel(string strFolder);
        #endregion

        #region (4) 軌跡監看
        /// <summary>
        /// Starts MLC signal monitoring for the named devices. Data is collected until
        /// MLC_Monitor_End is called.
        /// </summary>
        int MLC_Monitor_Start(string strMonitorDevice);

        /// <summary>
        /// Stops a monitoring session that MLC_Monitor_Start began.
        /// </summary>
        int MLC_Monitor_End();

        /// <summary>
        /// Reads BufferSize bytes of monitor data. Get the size first from
        /// READ_MLC_Monitor_BUFFSIZE.
        /// </summary>
        int READ_MLC_Monitor_Buffer(int BufferSize, out Byte[] MLCBuffer);

        /// <summary>
        /// Reports how many monitor bytes are currently available for READ_MLC_Monitor_Buffer.
        /// </summary>
        int READ_MLC_Monitor_BUFFSIZE(out int BufferSize);
        #endregion

        /// <summary>
        /// Imports a parameter file. ParamType takes a value from UploadParamType, and bForceImport
        /// asks the controller to accept the file even where it would otherwise refuse.
        /// </summary>
        int UPLOAD_cnc_full_param(string strFileName, ushort ParamType, bool bForceImport);

        /// <summary>
        /// Exports the full parameter set to strFileName.
        /// </summary>
        int DOWNLOAD_cnc_full_param(string strFileName);

        /// <summary>
        /// Uses the same list layout as READ_FW_version.
        /// </summary>
        int READ_FW_version_Hidden(out ushort ParaCount,
                            out ushort[] ParaID,
                            out string[] ParaName,
                            out ushort[] DataType,
                            out ushort[] DataSize,
                            out byte[,] Data);

        #region (17) Firmware upgrade

        /// <summary>
        /// Sends a firmware image to the controller. Percent is updated by ref while the transfer
        /// runs, so the caller can show progress.
        /// </summary>
        int Update_CNC_Firmware(string strFileName, ref ushort Percent);

        /// <summary>
        /// This overload does the same without reporting progress.
        /// </summary>
        int Update_CNC_Firmware(string strFileName);

        #endregion

        #region (18)VP-510

        /// <summary>
        /// Reads the machine ID used by the expiry code exchange. The length is returned alongside
        /// the text.
        /// </summary>
        int READ_Expiration_MachineID(out int MachineID_Length, out string strMachineID);

        /// <summary>
        /// Writes a lock code to the controller.
        /// </summary>
        int WRITE_Expiration_LockCode(string strLockCode);

        /// <summary>
        /// Reads the release code generated by the controller. The length is returned alongside the
        /// text.
        /// </summary>
        int READ_Expiration_ReleaseCode(out int ReleaseCode_Length, out string strReleaseCode);

        /// <summary>
        /// Writes a start code to the controller.
        /// </summary>
        int WRITE_Expiration_StartCode(string strStartCode);

        /// <summary>
        /// Reads the current expiry deadline as text. READ_API_Version notes that version 3 needs
        /// leap-year handling when checking this period.
        /// </summary>
        int READ_Expiration_Deadline(out string strDeadline);

        /// <summary>
        /// Downloads the lock file to DestFilename, using TarFilename as the source.
        /// </summary>
        int Expiration_Download_LockFile_With_File(string TarFilename, string DestFilename);

        /// <summary>
        /// Downloads the lock file to DestFilename without a source file.
        /// </summary>
        int Expiration_Download_LockFile_Without_File(string DestFilename);

        /// <summary>
        /// Uploads a lock file to the controller.
        /// </summary>
        int Expiration_Upload_LockFile_With_File(string TarFilename);

        /// <summary>
        /// Downloads the release file, with a source file.
        /// </summary>
        int Expiration_Download_ReleaseFile_With_File(string TarFilename, string DestFilename);

        /// <summary>
        /// Downloads the release file without a source file.
        /// </summary>
        int Expiration_Download_ReleaseFile_Without_File(string DestFilename);

        /// <summary>
        /// Uploads a release file to the controller.
        /// </summary>
        int Expiration_Upload_ReleaseFile_With_File(string TarFilename);

        /// <summary>
        /// Downloads the extend file, with a source file.
        /// </summary>
        int Expiration_Download_ExtendFile_With_File(string TarFilename, string DestFilename);

        /// <summary>
        /// Downloads the extend file without a source file.
        /// </summary>
        int Expiration_Download_ExtendFile_Without_File(string DestFilename);

        /// <summary>
        /// Uploads an extend file to the controller.
        /// </summary>
        int Expiration_Upload_ExtendFile_With_File(string TarFilename);

        #endregion

        #region (19) 伺服調機軟體作動
        /// <doc3 Para="A">
        /// 可以選擇 ＭＯＤＥ
        /// 目前只有　１　裸機
        /// </doc3>
        int READ_Gain_Para(short Mode, out int[] Para);
       
        /// <summary>
        /// Writes the gain parameters. Para is indexed by ServoGainPara. Mode is a ushort here but
        /// a short in READ_Gain_Para.
        /// </summary>
        int WRITE_Gain_Para(ushort Mode, int[] Para);
       
        /// <summary>
        /// Fills the caller's array with the computed gain values, also indexed by ServoGainPara.
        /// </summary>
        int READ_ComputeGain_Para(ref int[] Para);
      
        /// <summary>
        /// Sets tuning position Index. Position is passed by ref and may be updated by the call.
        /// </summary>
        int WRITE_Gain_Position(short Index, ref double Position);
     
        /// <summary>
        /// Jogs the axis under tuning. Direction picks the sense of travel and ActiveType picks the
        /// jog action.
        /// </summary>
        int WRITE_Gain_JOG(bool Direction, bool ActiveType);
    
        /// <summary>
        /// Returns the current value and the EstJ estimate through ref parameters.
        /// </summary>
        int READ_Gain_Curt_EstJ(ref UInt32 Curt, ref UInt32 EstJ);

        /// <summary>
        /// Selects the channel and axis to tune. This must come before WRITE_Gain_Start, and
        /// WRITE_Gain_Deinitial releases the selection.
        /// </summary>
        int WRITE_Gain_Initial(ushort Channel, ushort AxisID);

        /// <summary>
        /// Ends the tuning session that WRITE_Gain_Initial opened.
        /// </summary>
        int WRITE_Gain_Deinitial();
       
        /// <summary>
        /// Starts a tuning run on the axis chosen by WRITE_Gain_Initial.
        /// </summary>
        int WRITE_Gain_Start();

        /// <summary>
        /// Stops a tuning run that WRITE_Gain_Start began.
        /// </summary>
        int WRITE_Gain_Stop();

        #endregion

        /// <summary>
        /// Returns the recorded bytes for the IDs passed to WRITE_Record_MonitorIDandStart.
        /// </summary>
        int READ_Record_Data(out byte[] Data);
        /// <summary>
        /// Starts recording IDCount monitor IDs. They are described in IDInfo.
        /// </summary>
        int WRITE_Record_MonitorIDandStart(int IDCount, Byte[] IDInfo);
        /// <summary>
        /// Ends recording. Data read afterwards covers the session up to this point.
        /// </summary>
        int WRITE_Record_Stop();	

    }
}
