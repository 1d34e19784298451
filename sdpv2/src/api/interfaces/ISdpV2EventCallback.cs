namespace sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDP V2 event callback interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F03")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2EventCallback
{
    /// <summary>
    /// Triggered when event was received, and used by consumer in order to get event data.
    /// </summary>
    /// <param name="eventObject">Triggered event object</param>
    void eventReceived([In, MarshalAs(UnmanagedType.Interface)] ISdpV2Event eventObject);
}
