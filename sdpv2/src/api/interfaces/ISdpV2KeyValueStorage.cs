namespace sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDPv2 key-value storage interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F01")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2KeyValueStorage
{
    /// <summary>
    /// Gets value from storage by value name
    /// </summary>
    /// <param name="valueName">Value name</param>
    /// <param name="buffer">Where value will be stored</param>
    /// <param name="bufferSize">Buffer size</param>
    void getValue(
        [In, MarshalAs(UnmanagedType.LPStr)] string valueName,
        [In] IntPtr buffer,
        [In, Out, MarshalAs(UnmanagedType.U8)] ref ulong bufferSize);

    /// <summary>
    /// Sets value by name and stores it
    /// </summary>
    /// <param name="valueName">Value name</param>
    /// <param name="buffer">Where value will be stored</param>
    /// <param name="bufferSize">Buffer size</param>
    void setValue(
        [In, MarshalAs(UnmanagedType.LPStr)] string valueName,
        [In] IntPtr buffer,
        [In, MarshalAs(UnmanagedType.U8)] ulong bufferSize);
}
