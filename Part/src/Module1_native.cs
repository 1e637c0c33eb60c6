/*
 * Native entry points in C++_lconvert_library.dll that the managed helpers call with raw pointers.
 * Most use ThisCall, where p0 is the object the native method works on, and the rest use Cdecl or
 * StdCall; each DllImport sets SetLastError, so Marshal.GetLastWin32Error can read the native
 * error after a call. Overloads such as aqe, arm, asy and atn are chosen by the managed argument
 * types, so the pointer or value type passed decides which native routine runs. bool results and
 * parameters marked MarshalAs(U1) cross the boundary as one byte.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Under ThisCall, p0 is the locale id object and the uint is the only stack argument.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern std.locale.id* apw(std.locale.id* p0, uint p1);
    
    /// <summary>
    /// The one-byte native bool result is widened by MarshalAs(U1); p0 is the ios_base object.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool apx(std.ios_base* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int apy(std.ios_base* p0);
    
    /// <summary>
    /// C# chooses between the two apz forms by argument count, and the result is 64-bit because C#
    /// long always is.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long apz(std.ios_base* p0);
    
    /// <summary>
    /// This form passes a 64-bit value as well as returning one.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long apz(std.ios_base* p0, long p1);
    
    /// <summary>
    /// The three aqa overloads take a QChar pointer with a QLatin1Char, an int or a uint; the C#
    /// type of the second argument picks the native routine, so an int literal binds the int form
    /// rather than the uint one.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QChar* aqa(QChar* p0, QLatin1Char p1);
    
    /// <summary>
    /// afb, afc and afe call this on byte arrays stored in map nodes or about to be freed; afe
    /// calls it before delete, never after.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqb(QByteArray* p0);
    
    /// <summary>
    /// acv indexes the returned pointer up to the count from aso, so it must address at least that
    /// many readable bytes.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* aqc(QByteArray* p0);
    
    /// <summary>
    /// The QChar is passed by value as a struct; the other aqd overloads take a QString pointer, a
    /// QLatin1String value or a QStringRef pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqd(QString* p0, QChar p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqd(QString* p0, QString* p1);
    
    /// <summary>
    /// aqe has overloads taking a QLatin1String, a QString pointer, nothing, a QChar pointer with
    /// an int, a QChar value and a QStringDataPtr.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0, QLatin1String p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int aqf(QString* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aqg(QString* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QChar* aqh(QString* p0);
    
    /// <summary>
    /// abj binds this overload, passing a node slot as p0 and its t argument as p1.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0);
    
    /// <summary>
    /// aci, acb, aax and ace call this on string objects and string slots before freeing or leaving
    /// them, and abq and abt call it on the string 8 bytes into a hash node.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqi(QString* p0);
    
    /// <summary>
    /// ThisCall overload taking the list object; the Cdecl overload taking the data block is the
    /// one abi and its siblings call after emptying the slots.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqj(QListData* p0);
    
    /// <summary>
    /// Used as the element count: ado and agi loop up to it, aia range-checks against it, and agq
    /// and agr compare or insert at it.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int aqk(QListData* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aql(QListData* p0);
    
    /// <summary>
    /// aia passes the returned slot address to ack, which reads the message pointer stored there.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** aqm(QListData* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** aqn(QListData* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** aqo(QListData* p0);
    
    /// <summary>
    /// afo, afp, afw and afy read each source node's color here and set it on the copy with aqq, so
    /// copied trees keep the original coloring.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMapNodeBase.Color aqp(QMapNodeBase* p0);
    
    /// <summary>
    /// The copy helpers call this right after creating each node and before linking its children.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqq(QMapNodeBase* p0, QMapNodeBase.Color p1);
    
    /// <summary>
    /// Called as aqr(child, parent) after a copied child has been stored in its parent's link
    /// field.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqr(QMapNodeBase* p0, QMapNodeBase* p1);
    
    /// <summary>
    /// The bool parameter is marshaled as one byte to match the native parameter.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqs(std.bl* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern std.bk* aqt(std.bl* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* aqu(std.bl* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* aqv(std.bb* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int aqw(std.bk* p0, sbyte p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqx(std.bb* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long aqy(std.bk* p0, sbyte* p1, long p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte aqz(std.bl* p0);
    
    /// <summary>
    /// Besides the list it takes an int pointer and an int, and returns a data block of the same
    /// type abi reads begin and end indices from.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QListData.Data* ara(QListData* p0, int* p1, int p2);
    
    /// <summary>
    /// Cdecl with no arguments, so there is no object pointer, unlike the ThisCall map routines.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMapDataBase* arb();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void arc(QMapDataBase* p0, QMapNodeBase* p1);
    
    /// <summary>
    /// Besides the map it takes two ints, a node pointer and a one-byte bool, and returns a node
    /// pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMapNodeBase* ard(QMapDataBase* p0, int p1, int p2, QMapNodeBase* p3, [MarshalAs(UnmanagedType.U1)] bool p4);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void are();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void arf(QMapDataBase* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** ari(QListData* p0);
    
    /// <summary>
    /// Takes the list and an int and returns a data-block pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QListData.Data* arj(QListData* p0, int p1);
    
    /// <summary>
    /// Cdecl with no arguments; the one-byte result is widened by MarshalAs(U1).
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ark();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void arl(sbyte* p0);
    
    /// <summary>
    /// arm has overloads whose second argument is a QChar value, a QLatin1String value or a QString
    /// pointer, each followed by a CaseSensitivity enum passed by value.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool arm(QString* p0, QChar p1, Qt.CaseSensitivity p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arn(QString* p0, int p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool arm(QString* p0, QLatin1String p1, Qt.CaseSensitivity p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QStringList* aro(QStringList* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void arp(QCoreApplication* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QCoreApplication* arq(QCoreApplication* p0, int* p1, sbyte** p2, int p3);
    
    /// <summary>
    /// arr has four overloads, distinguished by the number and types of their trailing arguments,
    /// including one with a 64-bit long.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arr(QString* p0, QString* p1, QString* p2, int p3, QChar p4);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* ars(QString* p0, sbyte* p1, sbyte* p2, sbyte* p3, int p4);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void art(QDir* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDir* aru(QDir* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* arv(QString* p0, QByteArray* p1);
    
    /// <summary>
    /// agp, ahk and ajy assign strings through this; it returns p0, which those callers ignore.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arw(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arx(QString* p0, QStringList* p1, QChar* p2, int p3);
    
    /// <summary>
    /// abi, abo, abs, abv and aby hand the data block here only after every slot in it has been
    /// processed.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aqj(QListData.Data* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ary(QString* p0, QLatin1String p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void arz(sbyte* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void qt_assert_x(sbyte* p0, sbyte* p1, sbyte* p2, int p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* asa(int p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* asb(int p0);
    
    /// <summary>
    /// ajh checks the result for null before constructing into it, and stores null in its slot when
    /// it is null.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);
    
    /// <summary>
    /// The exception-support routines here take and return raw pointers and ints with no marshaling
    /// attributes, so their values cross unchanged.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    
    /// <summary>
    /// StdCall, unlike the Cdecl helpers around it, so the callee removes its two pointer arguments
    /// from the stack.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void asc(void* p0);
    
    /// <summary>
    /// Standard memmove semantics: overlapping ranges are allowed and p0 is returned; the byte
    /// count is an unsigned 32-bit value.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, uint p2);
    
    /// <summary>
    /// Frees the memory that aci, ack, aax and the other deleting helpers pass after their cleanup
    /// call; the managed two-pointer delete overload does not free anything.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* asd(QByteArray* p0, QByteArray* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqd(QString* p0, QLatin1String p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* ase(QString* p0, sbyte* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* asf(QLocale* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QLocale.Language asg(QLocale* p0);
    
    /// <summary>
    /// Cdecl, taking the array, a char pointer and an int length.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* ash(QByteArray* p0, sbyte* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void asi(QLocale* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void asj(QStringList* p0, Qt.CaseSensitivity p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMessageLogger* ask(QMessageLogger* p0, sbyte* p1, int p2, sbyte* p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QChar* aqa(QChar* p0, int p1);
    
    /// <summary>
    /// Returns a 16-bit unsigned value for the character at p0.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern ushort asl(QChar* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int asm(QByteArray* p0);
    
    /// <summary>
    /// asn has overloads taking nothing more, a second array, or a char pointer with an int length.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* asn(QByteArray* p0);
    
    /// <summary>
    /// acv compares the two arrays' results here before reading any byte, so unequal results end
    /// the comparison at once.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int aso(QByteArray* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool asp(QByteArray* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* asq(QByteArray* p0);
    
    /// <summary>
    /// adi hashes the zero-terminated bytes at the returned pointer and treats a null result as
    /// empty input.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* axc(QByteArray* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* asn(QByteArray* p0, QByteArray* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* asr(QByteArray* p0, QByteArray* p1);
    
    /// <summary>
    /// ano and anq move strings between slots through this, always as axa(destination, source).
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* axa(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QChar* ass(QString* p0, QChar* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arw(QString* p0, QLatin1String p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arr(QString* p0, QString* p1, int p2, int p3, int p4, QChar p5);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QCharRef* ast(QCharRef* p0, QChar p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QCharRef* asu(QString* p0, QCharRef* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool asv(QString* p0, QString* p1, Qt.CaseSensitivity p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMapNodeBase* asw(QMapNodeBase* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QIODevice* asx(QDataStream* p0);
    
    /// <summary>
    /// Returns the stream it was given, which ado passes straight to atn; the (byte) casts in ado
    /// select this overload over the ushort and uint ones.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* asy(QDataStream* p0, byte p1);
    
    /// <summary>
    /// Chosen only when the second argument has the C# type ushort.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* asy(QDataStream* p0, ushort p1);
    
    /// <summary>
    /// Chosen only when the second argument has the C# type uint.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* asy(QDataStream* p0, uint p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QTextCodec* asz(sbyte* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QTextCodec.ConverterState* ata(QTextCodec.ConverterState* p0, eb p1);
    
    /// <summary>
    /// Takes the codec, a result string, a char pointer with an int length, and a converter-state
    /// pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* atb(QTextCodec* p0, QString* p1, sbyte* p2, int p3, QTextCodec.ConverterState* p4);
    
    /// <summary>
    /// The map teardowns call this last on every path, after any tree walk and atd.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atc(QMapDataBase* p0);
    
    /// <summary>
    /// The teardown helpers pass the map, its root node and the int 4, and only when a root exists.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atd(QMapDataBase* p0, QMapNodeBase* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0, QChar* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* ate(QDataStream* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool atf(QDataStream* p0);
    
    /// <summary>
    /// atg has overloads whose second argument is a byte array, a byte array with an aw mode, or a
    /// device pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* atg(QDataStream* p0, QByteArray* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* ath(QIODevice* p0, QByteArray* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* axb(QByteArray* p0, QByteArray* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atj(QByteArray* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* atg(QDataStream* p0, QByteArray* p1, aw p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atk(QByteArray* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int atl(QDataStream* p0, sbyte* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atm(QDataStream* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* atg(QDataStream* p0, QIODevice* p1);
    
    /// <summary>
    /// Cdecl free function taking the stream first; ado gives it the stream returned by asy, so
    /// each tag is followed by its data.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* atn(QDataStream* p0, QByteArray* p1);
    
    /// <summary>
    /// Bound instead of the byte-array form when the second argument is a QString pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDataStream* atn(QDataStream* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ato(QTextCodec.ConverterState* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QMapNodeBase* axd(QMapNodeBase* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* atp(QString* p0, QByteArray* p1);
    
    /// <summary>
    /// agg chains three calls and stops at the first false; the byte-array form of acv is the
    /// managed one in this class.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool acv(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QByteArray* asn(QByteArray* p0, sbyte* p1, int p2);
    
    /// <summary>
    /// adj, afs and afx use only the sign: a negative result orders p0 before p1.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int qstrcmp(QByteArray* p0, QByteArray* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void* atq(uint p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int atr(QString* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** ats(QListData* p0, void** p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** att(QListData* p0, int p1);
    
    /// <summary>
    /// aia calls this after ack has freed the message in slot p1, so the slot is dropped only after
    /// its object is gone.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atu(QListData* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void qt_assert(sbyte* p0, sbyte* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool atv(QString* p0, QLatin1String p1);
    
    /// <summary>
    /// The four-pointer arr overload takes three strings after p0.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arr(QString* p0, QString* p1, QString* p2, QString* p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool atw(QHashData* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void atx(QHashData* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QHashData.Node* aty(QHashData* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDir* atz(QDir* p0, QDir* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern sbyte aub(std.bl* p0, sbyte p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* auc(std.bb* p0, sbyte p1);
    
    /// <summary>
    /// Takes the hash data and a raw pointer with no result.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aud(QHashData* p0, void* p1);
    
    /// <summary>
    /// Takes the hash data and an int and returns a raw pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void* aue(QHashData* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QHashData.Node* auf(QHashData.Node* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aug(QRegExp* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* auh(QString* p0, QString* p1, int p2, int p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QLocale* aui(QLocale* p0, QString* p1);
    
    /// <summary>
    /// auj has a form taking a pattern string with two enums passed by value, and a form taking
    /// another QRegExp pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QRegExp* auj(QRegExp* p0, QString* p1, Qt.CaseSensitivity p2, QRegExp.PatternSyntax p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void auk(QString* p0, QLocale.Language* p1, QLocale.Script* p2, QLocale.Country* p3);
    
    /// <summary>
    /// The two aul overloads take either a single aw mode or an _iobuf pointer together with aw and
    /// ex values.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aul(QFile* p0, aw p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aum(QFile* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aun(QIODevice* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aul(QFile* p0, _iobuf* p1, aw p2, ex p3);
    
    /// <summary>
    /// C runtime function taking two ints and returning an int.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int _setmode(int p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void auo(QFile* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QFile* aup(QFile* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void auq(QFileInfo* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QFileInfo* aur(QFileInfo* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QDir* aus(QFileInfo* p0, QDir* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aut(QString* p0, QString* p1, Qt.CaseSensitivity p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* auu(QString* p0, QString* p1, int p2);
    
    /// <summary>
    /// The TMMKey qHash calls this three times with seed 0 and XORs the results.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint qHash(QString* p0, uint p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0, QChar p1);
    
    /// <summary>
    /// auv has overloads taking a QString pointer or a QChar value.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* auv(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* auv(QString* p0, QChar p1);
    
    /// <summary>
    /// auw has forms taking a QRegExp pointer with an int, or a QChar value with an int and a
    /// CaseSensitivity.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int auw(QString* p0, QRegExp* p1, int p2);
    
    /// <summary>
    /// Cdecl; returns an _iobuf pointer, the type the four-argument aul overload accepts.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern _iobuf* __iob_func();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aux(QString* p0);
    
    /// <summary>
    /// Bound when a second list pointer is passed; the single-argument ari is used otherwise.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void** ari(QListData* p0, QListData* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QChar* aqa(QChar* p0, uint p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* awz(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void auy(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqd(QString* p0, QStringRef* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aqe(QString* p0, QStringDataPtr p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void auz(QString* p0, int p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ava(QStringRef* p0);
    
    /// <summary>
    /// avb through avi each take only the reader and return a one-byte bool widened by
    /// MarshalAs(U1).
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avb(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avc(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avd(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ave(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avf(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avg(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avh(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avi(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void avj(QXmlStreamAttributes* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* avk(QString* p0, int p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* avl(QDir* p0, QString* p1, QString* p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* avm(QString* p0, QChar p1, QChar p2, Qt.CaseSensitivity p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QRegExp* auj(QRegExp* p0, QRegExp* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void avn(QTextStream* p0, QTextCodec* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avo(QRegExp* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int avp(QString* p0, bool* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool arm(QString* p0, QString* p1, Qt.CaseSensitivity p2);
    
    /// <summary>
    /// The ReadElementTextBehaviour value is passed by value as its underlying integer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* avq(QXmlStreamReader* p0, QString* p1, QXmlStreamReader.ReadElementTextBehaviour p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QXmlStreamAttributes* avr(QXmlStreamReader* p0, QXmlStreamAttributes* p1);
    
    /// <summary>
    /// Returns the TokenType enum by value.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QXmlStreamReader.TokenType avs(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool avt(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint avu(QString* p0, bool* p1, int p2);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* avv(QXmlStreamReader* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void avw(QXmlStreamReader* p0, QString* p1);
    
    /// <summary>
    /// avx and avy both return 64-bit values for the reader.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long avx(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long avy(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QStringRef* avz(QXmlStreamReader* p0, QStringRef* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* awa(QString* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QStringRef* awb(QXmlStreamReader* p0, QStringRef* p1);
    
    /// <summary>
    /// aml calls this with a TSReader address viewed as the reader.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void awc(QXmlStreamReader* p0);
    
    /// <summary>
    /// Takes the reader and a device pointer and returns a reader pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QXmlStreamReader* awd(QXmlStreamReader* p0, QIODevice* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* awe(QStringRef* p0, QString* p1);
    
    /// <summary>
    /// Returns the reader's Error enum by value.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QXmlStreamReader.Error awf(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QXmlStreamReader.TokenType awg(QXmlStreamReader* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QStringRef* awh(QXmlStreamAttributes* p0, QStringRef* p1, QString* p2);
    
    /// <summary>
    /// awi has overloads for a QString pointer and a char pointer as the second argument.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QTextStream* awi(QTextStream* p0, QString* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QTextStream* awi(QTextStream* p0, sbyte* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void awj(QTextStream* p0);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QTextStream* awk(QTextStream* p0, QIODevice* p1);
    
    /// <summary>
    /// Bound when the second argument is a QStringRef pointer rather than a QString pointer.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool acv(QString* p0, QStringRef* p1);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int auw(QString* p0, QChar p1, int p2, Qt.CaseSensitivity p3);
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* arr(QString* p0, QString* p1, long p2, int p3, int p4, QChar p5);
    
    /// <summary>
    /// ano keeps moving parents down while this returns true for (parent, value).
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool awl(QString* p0, QString* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    
    /// <summary>
    /// StdCall with a uint argument, unlike the Cdecl runtime routines near it.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    
    /// <summary>
    /// aou calls this only while xi is set and clears xi immediately afterwards.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    
    /// <summary>
    /// Cdecl with no arguments and no result.
    /// </summary>
    [DllImport("C++_lconvert_library.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
}
