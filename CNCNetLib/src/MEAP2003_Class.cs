namespace CNCNetLib
{
    /// <summary>
    /// Permission IDs are bit values: 0x1, 0x2, 0x10, 0x80 and 0x4000. The numeric value is what
    /// gets passed as permission_id.
    /// </summary>
    public enum Permission
    {
        /// <summary>
        /// 最低權限，預設為 0
        /// </summary>
        Normal = (int)0x0000,

        /// <summary>
        /// user 1 權限
        /// </summary>
        User_1 = (int)0x0001,

        /// <summary>
        /// user 2 權限
        /// </summary>
        User_2 = (int)0x0002,

        /// <summary>
        /// 機床權限
        /// </summary>
        Machine = (int)0x0010,

        /// <summary>
        /// 過期權限
        /// </summary>
        Expire = (int)0x0080,

        /// <summary>
        /// 系統權限
        /// </summary>
        System = (int)0x4000,
    }

    /// <summary>
    /// Values for the ParamType argument of UPLOAD_cnc_full_param.
    /// </summary>
    public enum UploadParamType
    {
        /// <summary>
        /// 完整資訊上傳
        /// </summary>
        Full = (int)255,

        /// <summary>
        /// 補正資訊上傳
        /// </summary>
        Compensation = 256,

        /// <summary>
        /// 進階補正資訊上傳
        /// </summary>
        CompensationAdv = 257
    }

    /// <summary>
    /// The two values differ only in the low bit: 0xfffe includes servo parameters and 0xffff
    /// leaves them out.
    /// </summary>
    public enum PARAMETER_TYPE
    {
        /// <summary>
        /// Get with servo
        /// </summary>
        PARAMETER_WITH_SERVO = 0xfffe,

        PARAMETER_WITHOUT_SERVO = 0xffff,
    }

    /// <summary>
    /// Indexes into the Para arrays used by READ_Gain_Para, WRITE_Gain_Para and
    /// READ_ComputeGain_Para. The values run from 0 to 22 with no gaps, so those arrays need 23
    /// elements.
    /// </summary>
    public enum ServoGainPara
    {
        gc_P1_37 = 0,
        gc_P2_00 = 1,
        gc_P2_02 = 2,
        gc_P2_04 = 3,
        gc_P2_06 = 4,
        gc_P2_25 = 5,
        gc_P2_26 = 6,
        gc_P2_49 = 7,
        gc_P2_47 = 8,
        gc_P2_23 = 9,
        gc_P2_24 = 10,
        gc_P2_43 = 11,
        gc_P2_44 = 12,
        gc_P2_45 = 13,
        gc_P2_46 = 14,
        gc_RigidHolding = 15,
        gc_Bandwidth = 16,
        gc_RatioofInertia = 17,
        gc_AccTime = 18,
        gc_ScurveTime = 19,
        gc_TvlSpeed = 20,
        gc_JogSpeed= 21,
        gc_TimeCycle=22,
    }

}
