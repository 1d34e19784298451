namespace sdpv2.api.model;
using Newtonsoft.Json;

/// <summary>
/// swg_status must be present and non-null, with a mandatory enabled key; swg_profile must be
/// present but may be null.
/// </summary>
public class SwgOnUpdateMessageContent
{
    /// <summary>
    /// Gets or sets the SWG status.
    /// </summary>
    [JsonProperty("swg_status", Required = Required.Always)]
    public SwgStatus? Status { get; set; }

    /// <summary>
    /// Gets or sets the SWG policy.
    /// </summary>
    [JsonProperty("swg_profile", Required = Required.AllowNull)]
    public System.Object? SwgPolicy { get; set; }
}

public class SwgStatus
{
    /// <summary>
    /// Gets or sets a value indicating whether SWG is enabled.
    /// </summary>
    [JsonProperty("enabled", Required = Required.Always)]
    public bool Enabled { get; set; }
}
