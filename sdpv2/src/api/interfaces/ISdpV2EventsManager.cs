namespace sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDP V2 events manager interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F04")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2EventsManager
{
    /// <summary>
    /// Registers for event
    /// </summary>
    /// <param name="eventId">Event ID of event to register</param>
    /// <param name="callbackObject">Event callback object</param>
    void registerForEvent(
        [In] ref Guid eventId,
        [In, MarshalAs(UnmanagedType.Interface)] ISdpV2EventCallback callbackObject);
    
    /// <summary>
    /// Unregisters from event by event ID
    /// </summary>
    /// <param name="eventId">Event ID of event</param>
    void unregisterFromEvent(
        [In] ref Guid eventId);
    
    /// <summary>
    /// Unregister from events
    /// </summary>
    void unregisterFromAllEvents();
}
