namespace sdpv2.api;

using sdpv2.api.interfaces;

using System.Runtime.InteropServices;

/// <summary>
/// Delegate shapes for the native entry points; the int return is an HRESULT, and the initializer
/// fills sdpv2Library through the ref argument.
/// </summary>
public static class functions
{
    /// <summary>
    /// Function definition for sdpv2_initializeLibrary
    /// </summary>
    /// <param name="libraryConsumer">Caller side consumer</param>
    /// <param name="sdpv2Library">Initializer will populate this reference to library interface</param>
    [return: MarshalAs(UnmanagedType.Error)]
    public delegate int sdpv2_initializeLibrary(
        [In, MarshalAs(UnmanagedType.Interface)] ISdpV2Consumer libraryConsumer,
        [In, Out, MarshalAs(UnmanagedType.Interface)] ref ISdpV2Library sdpv2Library);

    /// <summary>
    /// Function definition for sdpv2_finalizeLibrary
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    public delegate int sdpv2_finalizeLibrary();
}
