internal unsafe partial class Module1
{
    /// <summary>
    /// Windows API that reverses EncodePointer; _atexit_helper runs the stored list bounds through
    /// it before using them as addresses.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern void* DecodePointer(void* Ptr);
    
    /// <summary>
    /// Produces the encoded form kept in the exit-list bound fields, which must go back through
    /// DecodePointer before use.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Security.SecurityCritical]
    public static extern void* EncodePointer(void* Ptr);
}
