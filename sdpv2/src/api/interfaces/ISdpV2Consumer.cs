namespace sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SdpV2 library consumer interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F07")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2Consumer
{
 
    /// <summary>
    /// Gets consumer's name
    /// </summary>
    /// <param name="buffer">Buffer to be populated</param>
    /// <param name="bufferSize">Buffer size</param>
    void getName([In] IntPtr buffer, [In, Out, MarshalAs(UnmanagedType.U8)] ref ulong bufferSize);
}
