namespace sdpv2.api.constants;

/// <summary>Defines bitmasks for Debug log severities.</summary>
[Flags]
public enum DebugLogSeverity : uint
{
    /// <summary>Severity level Trace.</summary>
    Trace = 0x00U,
    /// <summary>Severity level Information.</summary>
    Info = 0x01U,
    /// <summary>Severity level Warning.</summary>
    Warning = 0x02U,
    /// <summary>Severity level Error.</summary>
    Error = 0x04U
}
