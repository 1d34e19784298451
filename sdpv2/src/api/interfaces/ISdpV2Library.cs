namespace sdpv2.api.interfaces;

using sdpv2.api.constants;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDP V2 library interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F05")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2Library
{
    /// <summary>
    /// Initializes SDP V2
    /// </summary>
    /// <param name="paramsJson">JSON payload containing SDP V2 initialization params</param>
    void initialize(
        [In, MarshalAs(UnmanagedType.LPWStr)] string paramsJson);

    /// <summary>
    /// Uninitializes SDP V2
    /// </summary>
    void uninitialize();
    
    /// <summary>
    /// Connects SDP V2.
    /// </summary>
    /// <param name="paramsJson">JSON payload containing SDP V2 connection params</param>
    void connect(
        [In, MarshalAs(UnmanagedType.LPWStr)] string paramsJson);

    /// <summary>
    /// Disconnects SDP V2 from SDP backend server
    /// </summary>
    void disconnect();

    /// <summary>
    /// Reconnects SDP V2
    /// </summary>
    /// <param name="paramsJson">Optional JSON payload containing updated connection params</param>
    void reconnect(
        [In, Optional, MarshalAs(UnmanagedType.LPWStr)] string paramsJson);
}
