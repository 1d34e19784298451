namespace sdpv2.api.model.events;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Represents a state changed event.
/// </summary>
public class StateChangedEvent 
{
    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    [JsonProperty("state", Required = Required.Always)]
    public State state { get; set; }
}

/// <summary>
/// Represents a state.
/// </summary>
public class State
{
    /// <summary>
    /// Gets or sets the current state.
    /// </summary>
    [JsonProperty("current_state", Required = Required.Always)]
    public int current_state { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    [JsonProperty("data", Required = Required.Default)]
    public JObject? data { get; set; }
}

/// <summary>
/// Represents the data that is exposed on SDP V2 error state.
/// </summary>
public class ErrorStateData
{
    /// <summary>
    /// Gets or sets the error description.
    /// </summary>
    [JsonProperty("error_description", Required = Required.Always)]
    public string error_description { get; set; }

    /// <summary>
    /// Gets or sets the error type.
    /// </summary>
    [JsonProperty("error_type", Required = Required.Always)]
    public string error_type { get; set; }
}
