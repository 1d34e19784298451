namespace sdpv2.api.model;

using Newtonsoft.Json;

/// <summary>
/// Top-level connection payload; JSON keys come from the JsonProperty names, so renaming C#
/// properties leaves the wire format unchanged.
/// </summary>
public class SdpV2ConnectionParams
{
    /// <summary>
    /// The C# required modifier forces object initializers to set both members.
    /// </summary>
    [JsonProperty("connectionData")]
    public required ConnectionData ConnectionData { get; set; }

    [JsonProperty("agentData")]
    public required AgentData AgentData { get; set; }

    /// <summary>
    /// Deserializes capctl connection params provided as JSON string.
    /// </summary>
    /// <param name="json">JSON string representing capctl library params object.</param>
    /// <returns>An instance of <see cref="SdpV2ConnectionParams"/> representing params object.</returns>
    public static SdpV2ConnectionParams FromJson(string json)
    {
        // Malformed JSON throws from Newtonsoft itself; a JSON literal null yields null and is
        // handled below.
        SdpV2ConnectionParams? sdpv2Params = JsonConvert.DeserializeObject<SdpV2ConnectionParams>(json);

        if (sdpv2Params == null)
        {
            // Turns a null result into an exception, so callers never receive null from here.
            throw new JsonSerializationException("Deserialization failed: The provided JSON is invalid or does not match the expected structure.");
        }

        return sdpv2Params;
    }

    /// <summary>
    /// Serializes input SdpV2 connection params into json string.
    /// </summary>
    /// <returns>JSON string.</returns>
    public string ToJson()
    {
        // Output holds every field, privateKey and clientCertificate included, under the camelCase
        // keys above.
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Gets server address from connection params.
    /// </summary>
    /// <returns>Server address.</returns>
    public string GetAddress()
    {
        // Returns null when ConnectionData or its Address is unset.
        return ConnectionData?.Address;
    }

    /// <summary>
    /// Gets tenant id from connection params.
    /// </summary>
    /// <returns>Tenant id.</returns>
    public string GetTenantId()
    {
        // Null when ConnectionData or TenantId is unset.
        return ConnectionData?.TenantId;
    }
}

/// <summary>
/// Represents connection data.
/// </summary>
public class ConnectionData
{
    /// <summary>
    /// Gets or sets address.
    /// </summary>
    [JsonProperty("address")]
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets tenant id.
    /// </summary>
    [JsonProperty("tenantId")]
    public string TenantId { get; set; }
    /// <summary>
    /// Gets or sets device id.
    /// </summary>
    [JsonProperty("deviceId")]
    public string DeviceId { get; set; }
    /// <summary>
    /// Gets or sets private key.
    /// </summary>
    [JsonProperty("privateKey")]
    public string PrivateKey { get; set; }

    /// <summary>
    /// Gets or sets client certificate.
    /// </summary>
    [JsonProperty("clientCertificate")]
    public string ClientCertificate { get; set; }

    /// <summary>
    /// Gets or sets certificate authority.
    /// </summary>
    [JsonProperty("certificateAuthority")]
    public string CertificateAuthority { get; set; }
}

/// <summary>
/// Represents agent data.
/// </summary>
public class AgentData
{
    /// <summary>
    /// Gets or sets platform.
    /// </summary>
    [JsonProperty("platform")]
    public string Platform { get; set; }

    /// <summary>
    /// Gets or sets app name.
    /// </summary>
    [JsonProperty("appName")]
    public string AppName { get; set; }

    /// <summary>
    /// Gets or sets app version.
    /// </summary>
    [JsonProperty("appVersion")]
    public string AppVersion { get; set; }

    /// <summary>
    /// Gets or sets OS version.
    /// </summary>
    [JsonProperty("osVersion")]
    public string OsVersion { get; set; }

    /// <summary>
    /// Gets or sets agent modules.
    /// </summary>
    [JsonProperty("agentModules")]
    public AgentModules AgentModules { get; set; }
}

/// <summary>
/// Represents agent modules.
/// </summary>
public class AgentModules
{
    /// <summary>
    /// Gets or sets firefly module.
    /// </summary>
    [JsonProperty("firefly")]
    public FireflyModule Firefly { get; set; }
}

/// <summary>
/// Represents firefly module.
/// </summary>
public class FireflyModule
{
    /// <summary>
    /// Gets or sets version.
    /// </summary>
    [JsonProperty("version")]
    public string Version { get; set; }
}
