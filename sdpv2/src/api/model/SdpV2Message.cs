namespace sdpv2.api.model;
using Newtonsoft.Json;

/// <summary>
/// Represents the base class for all SDPV2 messages.
/// </summary>
/// <typeparam name="T">The type of the message content.</typeparam>
public class SdpV2Message<T> where T : class
{
    /// <summary>
    /// Gets or sets the user ID.
    /// </summary>
    [JsonProperty("userId", Required = Required.Always)]
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets the tenant ID.
    /// </summary>
    [JsonProperty("tenantId", Required = Required.Always)]
    public string TenantId { get; set; }

    /// <summary>
    /// Gets or sets the device identifier.
    /// </summary>
    [JsonProperty("deviceIdentifier", Required = Required.Default)]
    public string? DeviceIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the message type.
    /// </summary>
    [JsonProperty("message", Required = Required.Always)]
    public T Message { get; set; }
}
