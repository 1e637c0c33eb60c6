// Memory type of READ_SP_InterMem and WRITE_SP_InterMem: absolute (0) or incremental (1).
namespace CNCNetLib
{
    public enum EM_CNC_INTERMEM_TYPE
    {
        PLC_INTERMEM_ABSOLUTE = 0,
        PLC_INTERMEM_INCREASE = 1,
    }
}
