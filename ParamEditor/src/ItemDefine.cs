/*
 * Declares delegate types for predicates that test an ID (ushort or uint, or no argument for
 * CompareAllIDs) and return bool, and for void callbacks that carry a scroll position, a FormOrg
 * with a group or item offset, or an ID with a bit order.
 */
namespace ParamEditor
{
    public delegate bool CompareAServoID_(uint nID);
    /// <summary>
    /// This is the only compare delegate without an ID parameter.
    /// </summary>
    public delegate bool CompareAllIDs();
    public delegate bool CompareAnID_(ushort nID);
    public delegate bool CompareAnUserVarID_(ushort nID);
    public delegate bool CompareCutterInfoID_(ushort nID);
    public delegate bool CompareEquipVarID_(ushort nID);
    public delegate bool CompareExtendedVarID_(uint nID);
    public delegate bool CompareGCoordID_(ushort nID);
    public delegate bool CompareHoldVarID_(uint nID);
    public delegate bool CompareLatheCutterOffsetID_(ushort nID);
    public delegate bool CompareLatheCutterPointID_(ushort nID);
    public delegate bool CompareLatheCutterWearID_(ushort nID);
    public delegate bool CompareMLCHoldVar_D_ID_(uint nID);
    public delegate bool CompareMLCHoldVar_M_ID_(uint nID);
    public delegate void ListViewScrollEvent(int nPos);
    /// <summary>
    /// This and SyncViewScrollCallback share the FormOrg first parameter and differ only in the
    /// meaning of the int.
    /// </summary>
    public delegate void SyncViewCallback(FormOrg frmOrg, int nGroup);
    public delegate void SyncViewIDCallback(ushort nID, int nbitOrder);
    public delegate void SyncViewScrollCallback(FormOrg frmOrg, int iItemOffset);
}
