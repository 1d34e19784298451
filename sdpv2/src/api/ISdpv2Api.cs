namespace sdpv2.api;
using sdpv2.api.model;
using sdpv2.api.model.events;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

/// <summary>
/// Provides an interface for Sdp V2 including asynchronous events. 
/// </summary>
public interface ISdpV2API
{
    /// <summary>
    /// Delegate function for sdp V2 events
    /// </summary>
    /// <param name="eventId">The unique identifier for the event.</param>
    /// <param name="eventData">The event data in JSON.</param>
    public delegate void SdpV2EventDelegate(Guid eventId, string eventData);

    /// <summary>
    /// Event for the shared lib to raise events which will be consumed by the clients
    /// </summary>
    public event SdpV2EventDelegate OnSDPv2Event;

    /// <summary>
    /// Gets list of event ids.
    /// </summary>
    public List<Guid> AvailableEvents { get; }

    /// <summary>
    /// Initializes sdp V2.
    /// </summary>
    /// <returns>Result true=success; otherwise false.</returns>
    Task<bool> Initialize();

    /// <summary>
    /// Un-initializes sdp V2.
    /// </summary>
    /// <returns>Result true=success; otherwise false.</returns>
    Task<bool> UnInitialize();

    /// <summary>
    /// Connects to the specified source.
    /// </summary>
    /// <param name="paramsJson">Connection profile and other params in JSON format.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Result true=success; otherwise false.</returns>
    Task<bool> Connect([In] string paramsJson, [In, Optional] CancellationToken? cancellationToken);

    /// <summary>
    /// Reconnects.
    /// </summary>
    /// <param name="paramsJson">An updated connection profile</param>
    /// <returns>Result true=success; otherwise false.</returns>
    Task<bool> Reconnect([In] string paramsJson);

    /// <summary>
    /// Disconnects.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Result true=success; otherwise false.</returns>
    Task<bool> Disconnect([In, Optional] CancellationToken? cancellationToken);
}
