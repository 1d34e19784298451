namespace sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDP V2 event interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F02")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2Event
{
    /// <summary>
    /// Populates given reference with event ID of this event
    /// </summary>
    /// <param name="eventId">Event ID reference to be populated</param>
    void getEventId(
        [In, Out] ref Guid eventId);
    
    /// <summary>
    /// Populates given buffer with event data
    /// </summary>
    /// <param name="buffer">Buffer to be populated</param>
    /// <param name="bufferSize">Buffer size</param>
    void getEventData(
        [In] IntPtr buffer, 
        [In, Out, MarshalAs(UnmanagedType.U8)] ref ulong bufferSize);
}
