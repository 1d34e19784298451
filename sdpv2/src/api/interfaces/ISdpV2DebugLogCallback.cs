namespace sdpv2.api.interfaces;

using sdpv2.api.constants;

using System.Runtime.InteropServices;

/// <summary>
/// Defines SDP V2 debug log callback interface.
/// </summary>
[ComImport]
[ComVisible(true)]
[Guid("53445076-3269-6E74-6610-50E3EF2F9F06")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISdpV2DebugLogCallback
{
    /// <summary>
    /// Log message
    /// </summary>
    /// <param name="messageSeverity">Debug message severity. See <see cref="DebugLogSeverity"/> for more info</param>
    /// <param name="message">Log message</param>
    void logMessage(
        [In, MarshalAs(UnmanagedType.U4)] DebugLogSeverity messageSeverity,
        [In, MarshalAs(UnmanagedType.LPWStr)] string message);
}
