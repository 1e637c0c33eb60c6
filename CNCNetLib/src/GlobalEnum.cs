/*
 * Declares the shared enumerations of the CNCNetLib namespace: machine operating mode, run status,
 * axis names, measurement unit, work coordinate systems, axis kind and the numeric result codes of
 * API calls. None of them has behavior. Every enum except APIReturnCode takes C#'s implicit
 * numbering from zero in declaration order, so reordering or inserting members changes the
 * integers they convert to. APIReturnCode fixes each integer explicitly instead, so its members
 * can be cast to and from raw codes.
 */
namespace CNCNetLib
{
    /// <summary>
    /// Members are numbered 0 through 6, from AUTO_MODE = 0 to HOME_MODE = 6. Casting an int
    /// outside that range yields an unnamed CNCMode value rather than throwing.
    /// </summary>
    public enum CNCMode
    {
        AUTO_MODE,
        EDIT_MODE,
        MDI_MODE,
        MPG_MODE,
        JOG_MODE,
        RPD_MODE,
        HOME_MODE
    }

    /// <summary>
    /// Numbered 0 (STATE_READY) through 6 (STATE_MLC_STOP). A new member is safe at the end, but
    /// one inserted in the middle shifts every later value.
    /// </summary>
    public enum CNCStatus
    {
        STATE_READY,
        STATE_STOP,
        STATE_RUN,
        STATE_PROCESS,
        STATE_EMG_STOP,
        STATE_SERVO_NOT_READY,
        STATE_MLC_STOP,
    }

    /// <summary>
    /// Eleven members, X = 0 up to SP2 = 10. Code that indexes arrays by (int)Axis relies on this
    /// order staying fixed.
    /// </summary>
    public enum Axis
    {
        X,
        Y,
        Z,
        A,
        B,
        C,
        U,
        V,
        W,
        SP,
        SP2,
    };

    /// <summary>
    /// metric is 0, so an unassigned CNCUnit field or default(CNCUnit) reads as metric, and inch is
    /// 1.
    /// </summary>
    public enum CNCUnit
    {
        metric,
        inch,
    }

    /// <summary>
    /// Seventy members. G54 to G59 take 0 to 5, and the G54Pnn series continues from there.
    /// </summary>
    public enum GCoord
    {
        G54,
        G55,
        G56,
        G57,
        G58,
        G59,
        /// <summary>
        /// G54Pnn has the value nn + 5. For example, G54P01 = 6, G54P10 = 15 and G54P64 = 69.
        /// Removing or inserting any earlier member breaks this offset.
        /// </summary>
        G54P01,
        G54P02,
        G54P03,
        G54P04,
        G54P05,
        G54P06,
        G54P07,
        G54P08,
        G54P09,
        G54P10,
        G54P11,
        G54P12,
        G54P13,
        G54P14,
        G54P15,
        G54P16,
        G54P17,
        G54P18,
        G54P19,
        G54P20,
        G54P21,
        G54P22,
        G54P23,
        G54P24,
        G54P25,
        G54P26,
        G54P27,
        G54P28,
        G54P29,
        G54P30,
        G54P31,
        G54P32,
        G54P33,
        G54P34,
        G54P35,
        G54P36,
        G54P37,
        G54P38,
        G54P39,
        G54P40,
        G54P41,
        G54P42,
        G54P43,
        G54P44,
        G54P45,
        G54P46,
        G54P47,
        G54P48,
        G54P49,
        G54P50,
        G54P51,
        G54P52,
        G54P53,
        G54P54,
        G54P55,
        G54P56,
        G54P57,
        G54P58,
        G54P59,
        G54P60,
        G54P61,
        G54P62,
        G54P63,
        G54P64,
    }

    /// <summary>
    /// None is 0, so default(AxisType) and any unset AxisType field read as None rather than NC or
    /// MLC.
    /// </summary>
    public enum AxisType
    {
        None,
        NC,   //NC軸
        MLC,  //MLC軸
    }

    /// <summary>
    /// Every member has an explicit value, so declaration order does not affect the numbers.
    /// API_RET_SUCCESS is 0, the codes 1 to 3 are the only positive ones, and all others are
    /// negative. Not every integer in the range is named. Casting an unnamed code gives a value for
    /// which Enum.IsDefined returns false and whose ToString prints the bare number.
    /// </summary>
    public enum APIReturnCode
    {
        /// <summary>
        /// Members are listed from highest to lowest value, starting at 3, and each later entry
        /// must keep its explicit number when new codes are added.
        /// </summary>
        API_RET_BSERIES_CNC = 3,
        API_RET_MAIN_FILE_OPENED = 2,
        API_RET_DONE_WORKING = 1,
        API_RET_SUCCESS = 0,
        API_RET_NETWORK_CONNECT_ERR = -1,
        API_RET_DEL_ERR = -2,
        API_RET_NETWORK_TRANSFER = -9,
        API_RET_WORKING = -10,
        API_RET_TRANSFERING = -11,
        API_RET_BACKUP_ERR = -12,
        API_RET_OVERBUFF = -13,
        API_RET_DISK_ERR = -14,
        API_RET_FILE_ACC_ERR_SERVER = -15,
        API_RET_FILE_WRITE_ERR_SERVER = -16,
        API_RET_INPUT_PARAM_ERR = -17,
        API_RET_AXIS_ERR = -18,
        API_RET_PERMISSION_ERR = -19,
        API_RET_SET_ERR = -20,
        API_RET_FILE_ACC_ERR_CLIENT = -21,
        API_RET_COMP_PAR_IMPORT_ERR = -22,
        API_RET_RETURN_NULL = -23,
        API_RET_CONNECTING_SET_ERR = -24,
        API_RET_IMPORT_TWICE_ERR = -25,
        API_RET_OPEN_MAIN_FILE_ERR = -26,
        API_RET_CNANNEL_ERR = -27,
        API_RET_PAR_NOT_ENABLE = -28,
        API_RET_PAR_READONLY_ERR = -29,
        API_RET_SYS_AUTH_ERR = -30,
        API_RET_EQUIP_AUTH_ERR = -31,
        API_RET_USER1_PERM_ERR = -32,
        API_RET_USER2_PERM_ERR = -33,
        API_RET_AUTH_ERR = -34,
        API_RET_PWD_ERR = -35,
        API_RET_API_INEXISTENCE = -36,
        API_RET_API_UNAVAILABLE = -37,
        API_RET_RETURN_CMD_ERR = -38,
        API_RET_MLC_RW_BUFFER_NULL = -39,
        /// <summary>
        /// Numbering jumps here from -39 to -44, so -40 through -43 have no name.
        /// </summary>
        API_RET_Servo_ERR = -44,
        API_RET_ParValue_Over = -45,
        API_RET_Channel_ERR = -46,
        API_RET_FEEDHOLD = -47,
        API_RET_BIT_CANNOT_SET = -48,
        API_RET_BLOCK_NOT_COMPLETE = -49,
        API_RET_Read_ERR = -50,
        API_RET_Spindle_Axis_Enable_ERR = -51,
        API_RET_Servo_Axis_Enable_ERR = -52,
        API_RET_HANDLE_OPERATE_ERR = -53,
        API_RET_SERVO_DISCONECT_ERR = -54,
        API_RET_PORT_USE_ERR = -55,
        API_RET_PORT_RANGE_ERR = -56,
        API_RET_DISPLAYNAME_ERR = -57,
        /// <summary>
        /// -58 is skipped between -57 and -59 and has no member.
        /// </summary>
        API_RET_MLC_FILE_NOT_EXIST = -59,
        API_RET_MLC_FILE_OPEN_FAIL = -60,
        API_RET_MLC_FILE_CRC_ERROR = -61,
        API_RET_MLC_FILE_FILECODE_ERROR = -62,
        API_RET_MLC_FILE_COMPILE_ERROR = -63,
        API_RET_MLC_LOAD_MODE_ERROR = -64,
        API_RET_MLC_EDIT_LOCK = -65,
        API_RET_MLC_PERMISSION_ERROR = -66,
        API_RET_MLC_EMG_STATUS_ERROR = -67,
        API_RET_MLC_LAD_NOT_EXIST = -68,
        API_RET_MLC_LCM_NOT_EXIST = -69,
        API_RET_SoftPanel_PLCComm = -70,
        API_RET_FILE_NULL = -71,
        API_RET_REG_NOT_EXIST = -72,
        API_RET_ACTION_FORBIDDEN = -73,
        API_RET_EXPIRATION = -74,
        API_RET_SEARCHCODEING = -75,
        API_RET_SEARCHCODE_SET_ERR = -76,
        API_RET_FILE_FORMAT_ERR = -77,
        API_RET_UPDATE_MODEL_ERR = -78,
        API_RET_UPDATE_VERSION_ERR = -79,
        API_RET_UPDATE_HMI_FAIL = -80,
        API_RET_UPDATE_MLC_FAIL = -81,
        API_RET_UPDATE_MOTION_FAIL = -82,
        API_RET_UPDATE_FPGA_FAIL = -83,
        API_RET_UPDATE_COMM_FAIL = -84,
        API_RET_GCODEBUFFER_WRITE_ERR = -85,
        API_RET_GCODEBUFFER_SIZE_ERR = -86,
        API_RET_GCODEBUFFER_LINE_ERR = -87,
        API_RET_GCODEBUFFER_CODE_ERR_1 = -88,
        API_RET_GCODEBUFFER_CODE_ERR_2 = -89,
        API_RET_GCODEBUFFER_CODE_ERR_3 = -90,
        API_RET_GCODEBUFFER_CODE_ERR_4 = -91,
        API_RET_GCODEBUFFER_NOT_ENABLE = -92,
        API_RET_GCODEBUFFER_ALREADY_ENABLE = -93,
        API_RET_MOTOR_TYPE_ERR = -94,
        API_RET_MLC_MONIOR_ERR = -95,
        API_RET_CUTTER_LOCK_ERR = -96,
        API_RET_EXPIRATION_SET = -97,
        API_RET_LOCK_CODE_ERR = -98,
        API_RET_MDI_ERR = -99,
        API_RET_START_CODE_ERR = -100,
        API_RET_EXPIRATION_NOSET = -101,
        API_RET_EXPIRE_PERM_ERR = -102,
        API_RET_GAINTUNING_START = -103,
        API_RET_GAINTUNING_STOP = -104,
        API_RET_WRITE_ERR = -105,
        API_RET_SERVO_ALARM_ERR = -106,
        API_RET_SERVO_ON_ERR = -107,
        API_RET_SERVO_GPOSITION_ERR = -108,
        API_RET_SYNMOVE_NO_SETTING = -109,
        API_RET_SYNMOVE_SETTING_ERR = -110,
        API_RET_DIR_LEVEL_ERROR = -111,
        API_RET_FILE_RENAME_FAIL = -112,
        API_RET_REMOVE_FILE_FAIL = -113,
        API_RET_FILE_PATH_NOT_EXIST = -114,
        API_RET_MAKE_DIR_FAIL = -115,
        API_RET_GAINTUNING_NOT_INIT = -116,
        API_RET_FILE_ILLEGAL = -117,
        API_RET_SN_ILLEGAL = -118,
        API_RET_SYSTIME_ERR = -119,
        API_RET_BATT_POWER_ERR = -120,
        API_RET_EXPIRE_DB_NO_RECORD = -121,
        API_RET_EXPIRE_PUNISHING = -122,
        API_RET_EXPIRE_ID_MISMATCH = -123,
        API_RET_EXPIRE_ACTIVATE_CNT_ERR = -124,
        API_RET_EXPIRE_EXTEND_DAYS_ERR = -125,
        API_RET_EXPIRE_LOCK_START_TIME_ERR = -126,
        API_RET_EXPIRE_RANDOM_CODE_ERR = -127,
        API_RET_EXPIRE_VERSION_INCOMPATIBLE = -128,
        API_RET_SYSTEM_MODE_ERR = -129,
        API_RET_CURRENT_LEVEL_EXIST = -130,
        API_RET_CURRENT_USRNAME_EXIST = -131,
        API_RET_CURRENT_USRNAME_NOTEXIST = -132,
        API_RET_FILE_QUEUE_IS_LOADED = -133,
        API_RET_OMACRO_PRELOAD_OVER_50_FILE = -134,
        API_RET_OMACRO_PRELOAD_OVER_512K = -135,
        /// <summary>
        /// Codes jump from -135 to -200, leaving -136 through -199 unnamed. The three values from
        /// -200 to -202 form a separate run.
        /// </summary>
        API_RET_INSPECTOR_RECORD_STOP = -200,
        API_RET_INSPECTOR_ID_ERR = -201,
        API_RET_INSPECTOR_STARTED = -202,
        /// <summary>
        /// After -202 the next named codes are -501 through -504, and the range between them is
        /// unnamed.
        /// </summary>
        API_RET_NOT_ALL_SUCCESS = -501,
        API_RET_ALL_FAILED = -502,
        API_RET_READ_DATA_NULL = -503,
        API_RET_READ_DATA = -504,
        /// <summary>
        /// -999 is the lowest named code. No member lies between -504 and this value.
        /// </summary>
        API_RET_UNKNOWN_ERR = -999,
    }
}
