// Module1's own native functions and fields that the decompiled files use but do not declare.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static field at one fixed address for the life of the
    /// process, so native code holding a pointer to it keeps reading and writing the same storage.
    /// Every field in this part of Module1 carries the attribute.
    /// </summary>
    [FixedAddressValueType]
    internal static bool xc;
    
    [FixedAddressValueType]
    internal static bool xd;
    
    [FixedAddressValueType]
    internal static bool xe;
    
    [FixedAddressValueType]
    internal static bool xi;
    
    /// <summary>
    /// xf is a 32-bit signed int and xm below is a 32-bit unsigned uint, so native code sharing
    /// them must use the same widths.
    /// </summary>
    [FixedAddressValueType]
    internal static int xf;
    
    [FixedAddressValueType]
    internal static uint xm;
    
    /// <summary>
    /// xn is a pointer to an unmanaged function pointer that takes no arguments and returns void,
    /// so reaching a callable target takes one dereference. It and xo can only be declared because
    /// Module1 is marked unsafe.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* xn;
    
    /// <summary>
    /// xo has exactly the pointer-to-function-pointer type of xn and the same fixed-address rule.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* xo;
    
    /// <summary>
    /// __native_dllmain_reason is a uint and __native_startup_state a value of the
    /// __enative_startup_state enum. Both are kept at fixed addresses like the fields above.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason;
    
    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;
    
    /// <summary>
    /// MethodImplOptions.Unmanaged marks the body as native code rather than IL, and PreserveSig
    /// keeps the declared signature with no HRESULT-to-exception rewriting; every extern below
    /// carries both. SuppressUnmanagedCodeSecurity drops the permission stack walk a call into
    /// unmanaged code would otherwise make. The U1 return marshals the bool as a single byte, 1 for
    /// true and 0 for false.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aoa();
    
    /// <summary>
    /// aob has the same shape as aoa: no arguments and a one-byte bool result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool aob();
    
    /// <summary>
    /// aoe, aov, _exit_callback, _app_exit_callback, initQM and initTS all take no arguments and
    /// return void, so none of them hands a status back through a result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aoe();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aov();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _exit_callback();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _app_exit_callback();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void initQM();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void initTS();
    
    /// <summary>
    /// apj returns a managed object reference and api below takes one. They are the only externs
    /// here whose types are object rather than pointers or plain values.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern object apj();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void api(object p0);
    
    /// <summary>
    /// apk, like aoe, takes nothing and returns nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void apk();
    
    /// <summary>
    /// aos takes the address of an e.LanguageSupport. As with every pointer parameter here, the
    /// pointee is passed by address rather than copied.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aos(e.LanguageSupport* p0);
    
    /// <summary>
    /// acq and adt each take one message pointer and return void, while adm below returns a uint
    /// for a ByteTranslatorMessage pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void acq(TranslatorMessage* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void adt(ByteTranslatorMessage* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint adm(ByteTranslatorMessage* p0);
    
    /// <summary>
    /// sbyte* is the C# form of a native char pointer. zu pairs it with a uint after a std.az
    /// pointer, and zv takes a bool in that second position.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zu(std.az* p0, sbyte* p1, uint p2);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zv(std.az* p0, bool p1, uint p2);
    
    /// <summary>
    /// zn and aeo take two bd pointers each and aah takes one. aep returns a QString pointer for a
    /// bd pointer and an int.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zn(bd* p0, bd* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aeo(bd* p0, bd* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aah(bd* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* aep(bd* p0, int p1);
    
    /// <summary>
    /// zo, zp, zq and aap each take a single pointer, to bn, bo, bp and bt respectively, and return
    /// void.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zo(bn* p0);
    
    /// <summary>
    /// aht takes two bn pointers, and ahu returns a QString pointer for a bn pointer and a QString
    /// pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aht(bn* p0, bn* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern QString* ahu(bn* p0, QString* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zp(bo* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void zq(bp* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aap(bt* p0);
    
    /// <summary>
    /// agj takes nothing and returns a bt pointer, the type that aap, aig, aih, aii and acl take
    /// first.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern bt* agj();
    
    /// <summary>
    /// aig returns a Translator.FileFormat pointer for a bt pointer and an int. aii takes the same
    /// pair plus a FileFormat pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern Translator.FileFormat* aig(bt* p0, int p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aih(bt* p0, Translator.FileFormat* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aii(bt* p0, int p1, Translator.FileFormat* p2);
    
    /// <summary>
    /// acl and acn share one shape: a pointer to an outer type followed by two pointers to that
    /// type's nested Node type, bt.Node for acl and bi.Node for acn.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void acl(bt* p0, bt.Node* p1, bt.Node* p2);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void acn(bi* p0, bi.Node* p1, bi.Node* p2);
    
    /// <summary>
    /// aal takes one bv pointer and ahv takes two.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aal(bv* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ahv(bv* p0, bv* p1);
    
    /// <summary>
    /// aam, aba, aan and ahz all take a bq pointer first. aan returns a TranslatorMessage pointer
    /// for an int, and ahz takes an int and a TranslatorMessage pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aam(bq* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aba(bq* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern TranslatorMessage* aan(bq* p0, int p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ahz(bq* p0, int p1, TranslatorMessage* p2);
    
    /// <summary>
    /// agx, ags, agm and agl all take a Translator pointer first, and only agx returns a value, an
    /// int.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int agx(Translator* p0, TranslatorMessage* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ags(Translator* p0, TranslatorMessage* p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void agm(Translator* p0, int p1);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void agl(Translator* p0, int p1, TranslatorMessage* p2);
    
    /// <summary>
    /// zd takes two Translator.FileFormat pointers and returns a pointer of the same type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern Translator.FileFormat* zd(Translator.FileFormat* p0, Translator.FileFormat* p1);
    
    /// <summary>
    /// aef and acf take one pointer each, to el and to cc.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void aef(el* p0);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void acf(cc* p0);
    
    /// <summary>
    /// afi, afj, afk and afu share one shape: two typed pointers, a void**, a pointer of the return
    /// type and a bool. Each returns a pointer of the same type as its fourth parameter.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern en* afi(er* p0, ByteTranslatorMessage* p1, void** p2, en* p3, bool p4);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern eo* afj(es* p0, Releaser.Offset* p1, void** p2, eo* p3, bool p4);
    
    /// <summary>
    /// afk and afu use QByteArray and int pointers in swapped order: afk takes the int pointer
    /// second, afu takes it third.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern eq* afk(eu* p0, int* p1, QByteArray* p2, eq* p3, bool p4);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern ep* afu(et* p0, QByteArray* p1, int* p2, ep* p3, bool p4);
}
