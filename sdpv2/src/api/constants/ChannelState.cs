namespace sdpv2.api.constants;

/// <summary>Defines bitmasks for various connection's states.</summary>
[Flags]
public enum ChannelState
{
    /// <summary>Disconnected.</summary>
    Disconnected = 0x1,
    /// <summary>Connected.</summary>
    Connected = 0x2,
    /// <summary>Error.</summary>
    Error = 0x4,
    /// <summary>Reconnecting.</summary>
    Reconnecting = 0x8,
    /// <summary>Disconnecting.</summary>
    Disconnecting = 0x10,
    /// <summary>Connecting.</summary>
    Connecting = 0x20
}
