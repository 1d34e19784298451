using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using sdpv2.api.constants;
using sdpv2.api.interfaces;
using sdpv2.api.model;

namespace sdpv2.api
{
    /// <summary>
    /// SDPv2 API wrapper class providing API for SDPv2 library methods and properties
    /// </summary>
    public class SdpV2API : ISdpV2API
    {
        /// <summary>
        /// Available events list
        /// </summary>
        public List<Guid> AvailableEvents { get => _subscribedEvents; }

        /// <summary>
        /// SDPv2 event delegate as used when the event is received
        /// </summary>
        public event ISdpV2API.SdpV2EventDelegate? OnSDPv2Event;

        readonly private ILogger? _logger; // Optional NLog logger instance

        readonly private string _libraryFileName; // Library file name
        readonly private Func<string, bool>? _libraryVerificationCallback; // Optional library verification callback

        /// <summary>
        /// Guards the library handle, the function delegates, the instance fields and _initialized.
        /// Monitor is reentrant, so Initialize can hold it while Load and Unload take it again.
        /// </summary>
        readonly private object _lockObject = new(); // Lock object for thread safety of native functions
        /// <summary>
        /// Lock order is _libraryCallsLock first, then _lockObject. UnInitialize and the connect
        /// calls all follow it, and reversing it in one place could deadlock.
        /// </summary>
        readonly private ReaderWriterLockSlim _libraryCallsLock = new(); // Lets UnInitialize wait for the library calls in progress

        private functions.sdpv2_initializeLibrary? _initializeLibraryFunction; // Native function to initialize the SDPv2 library
        private functions.sdpv2_finalizeLibrary? _finalizeLibraryFunction; // Native function to finalize the SDPv2 library

        private utils.LibraryHelper? _libraryHelper = null; // Library helper instance for native library operations

        private ISdpV2Library? _sdpv2LibraryInstance = null; // Instance of SDPv2 library interface
        private ISdpV2EventsManager? _eventsManager = null; // Native events manager instance
        private SdpV2Consumer? _sdpv2Consumer = null; // SDPv2 consumer instance

        private readonly List<Guid> _subscribedEvents = new(); // List of currently subscribed events

        private bool _initialized = false; // Initialization status flag

        /// <summary>
        /// Creates the SDPv2 API wrapper for the given consumer and library file.
        /// </summary>
        /// <param name="consumerName">Consumer name. Required for initialization</param>
        /// <param name="libraryFileName">Full path to library file</param>
        /// <param name="libraryVerificationCallback">Optional library verification callback</param>
        /// <param name="logger">Optional NLog logger instance</param>
        /// <exception cref="ArgumentNullException">Thrown when the consumer name or the library file name is null or empty</exception>
        public SdpV2API( [In] string consumerName, 
                         [In] string libraryFileName,
                         [In, Optional] Func<string, bool>? libraryVerificationCallback, 
                         [In, Optional] ILogger? logger)
        {
            // An empty string is refused with ArgumentNullException as well, not only null.
            if (string.IsNullOrEmpty(consumerName))
                throw new ArgumentNullException(nameof(consumerName));

            if (string.IsNullOrEmpty(libraryFileName))
                throw new ArgumentNullException(nameof(libraryFileName));

            _libraryFileName = libraryFileName;
            _libraryVerificationCallback = libraryVerificationCallback;

            _logger = logger;

            // A single consumer lives as long as this object and is passed to every native
            // initialize. Its debug messages are routed into _logger.
            _sdpv2Consumer = new SdpV2Consumer(consumerName);
            _sdpv2Consumer.OnDebugLogMessage += internalLogDebugMessage;
        }

        /// <summary>
        /// Destructor to ensure proper cleanup of resources when the SdpV2API instance is garbage collected.
        /// </summary>
        ~SdpV2API()
        {
            // Detaches the debug handler attached in the constructor.
            _sdpv2Consumer!.OnDebugLogMessage -= internalLogDebugMessage;
        }

        /// <summary>
        /// Loads and initializes the SDPv2 library and subscribes for its events.
        /// Returns false if already intialized
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public async Task<bool> Initialize()
        {
            // Loading and native initialization run on a pool thread, under _lockObject for the
            // whole sequence, so two concurrent Initialize calls cannot both load the library.
            return await Task.Run(() =>
            {
                lock (_lockObject)
                {
                    // A second call changes no state and leaves the loaded library alone.
                    if (_initialized)
                    {
                        _logger?.Error("SDPv2 API is already initialized.");
                        return false;
                    }

                    // Attempt to load and initialize SDPv2 library using the provided parameters
                    if (!Load())
                    {
                        _logger?.Error("Failed to load SDPv2 library");
                        return false;
                    }

                    try
                    {
                        // Library native function execution
                        if (_initializeLibraryFunction == null)
                            return false;

                        // The native call fills _sdpv2LibraryInstance through the ref argument.
                        int initStatus = _initializeLibraryFunction(_sdpv2Consumer!, ref _sdpv2LibraryInstance);

                        // Verify native function execution result
                        if (initStatus != HRESULT.SDPV2_S_OK)
                        {
                            _logger?.Error($"{nameof(functions.sdpv2_initializeLibrary)} failed. Status: {initStatus}");
                            return false;
                        }

                        // Teardown order on failure is: release the COM instance, call native
                        // finalize, then Unload in the outer finally. The finalize delegate points
                        // into the library, so it must run before the library is unloaded.
                        try
                        {
                            // This is true as soon as the events manager is obtained, even if no
                            // single event registration succeeded.
                            _initialized = initializeEvents();
                            return _initialized;
                        }
                        finally
                        {
                            // Cleanup on error: release the library instance before the library is finalized and unloaded
                            if (!_initialized)
                            {
                                if (_sdpv2LibraryInstance != null)
                                    Marshal.ReleaseComObject(_sdpv2LibraryInstance);
                                _sdpv2LibraryInstance = null;
                                _finalizeLibraryFunction?.Invoke();
                            }
                        }
                    }
                    finally
                    {
                        // Cleanup on error
                        if (!_initialized)
                            Unload();
                    }
                }
            });
        }

        /// <summary>
        /// Clean the allocated instances and unloads SDPv2 library
        /// </summary>
        /// <returns>True on success, false if not initialized</returns>
        public async Task<bool> UnInitialize()
        {
            // The write lock waits until every Connect, Reconnect and Disconnect still holding the
            // read lock has returned. New ones block until it is released, so the library is never
            // released under a running call.
            return await Task.Run(() =>
            {
                // Wait for the library calls in progress before the library is released
                _libraryCallsLock.EnterWriteLock();

                try
                {
                    // The not-initialized path returns false, and the finally below still releases
                    // the write lock.
                    lock (_lockObject)
                    {
                        if (_initialized == false)
                        {
                            _logger?.Warn("SDPv2 API is not initialized. Cannot uninitialize.");
                            return false;
                        }

                        // Events are unregistered before the manager and the library instance are
                        // released. After that come native finalize and then Unload, in that
                        // order.
                        finalizeEvents();

                        if (_eventsManager != null)
                        {
                            Marshal.ReleaseComObject(_eventsManager);
                            _eventsManager = null;
                        }

                        if (_sdpv2LibraryInstance != null)
                        {
                            Marshal.ReleaseComObject(_sdpv2LibraryInstance);
                            _sdpv2LibraryInstance = null;
                        }

                        if (_finalizeLibraryFunction != null)
                        {
                            // The finalize status is only logged. UnInitialize reports true
                            // whatever it is.
                            int status = _finalizeLibraryFunction();
                            _logger?.Info($"{nameof(functions.sdpv2_finalizeLibrary)} status: {status}");
                        }

                        // Unload clears the delegates, so a later Initialize has to load the
                        // library again.
                        Unload();

                        _initialized = false;
                        return true;
                    }
                }
                finally
                {
                    _libraryCallsLock.ExitWriteLock();
                }
            });
        }

        /// <summary>
        /// Attempts to establish connectivity with the server using server connection parameter in JSON format.
        /// 
        /// </summary>
        /// <param name="paramsJson">Server connection parameters in JSON format</param>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>True on success, false otherwise</returns>
        public async Task<bool> Connect([In] string paramsJson, [In, Optional] CancellationToken? cancellationToken)
        {
            return await Task.Run(() =>
            {
                ISdpV2Library? library = null;

                // The read lock is held across the native call so UnInitialize cannot release the
                // instance mid-call. _lockObject covers only the copy of the reference, so several
                // callers may be inside the library at once.
                _libraryCallsLock.EnterReadLock();
                lock (_lockObject)
                {
                    library = _sdpv2LibraryInstance;
                }

                // The instance is null when not initialized. The read lock is released here
                // because the finally below is not reached on this path.
                if (library == null)
                {
                    _libraryCallsLock.ExitReadLock();
                    _logger?.Error("Connect: library instance is not available");
                    return false;
                }

                try
                {
                    // Only COMException is turned into false. Any other exception leaves the task
                    // after the finally releases the read lock.
                    library.connect(paramsJson);
                    return true;
                }
                catch (COMException ex)
                {
                    _logger?.Error(ex, $"Connect: failed. Status: {ex.HResult}");
                    return false;
                }
                finally
                {
                    library = null;
                    _libraryCallsLock.ExitReadLock();
                }
            });
        }

        /// <summary>
        /// Attempts to reestablish connectivity with the server using server connection parameter in JSON format.
        /// </summary>
        /// <param name="paramsJson">Server connection parameters in JSON format</param>
        /// <returns>True on success, false otherwise</returns>
        public async Task<bool> Reconnect([In] string paramsJson)
        {
            return await Task.Run(() =>
            {
                ISdpV2Library? library = null;

                _libraryCallsLock.EnterReadLock();
                lock (_lockObject)
                {
                    library = _sdpv2LibraryInstance;
                }

                if (library == null)
                {
                    _libraryCallsLock.ExitReadLock();
                    _logger?.Error("Reconnect: library instance is not available");
                    return false;
                }

                try
                {
                    library.reconnect(paramsJson);
                    return true;
                }
                catch (COMException ex)
                {
                    _logger?.Error(ex, $"Reconnect: failed. Status: {ex.HResult}");
                    return false;
                }
                finally
                {
                    _libraryCallsLock.ExitReadLock();
                }
            });
        }

        /// <summary>
        /// Disconnects from the server, clear connectivity, caches, and active tasks.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Returns true on success, false otherwise</returns>
        public async Task<bool> Disconnect([In, Optional] CancellationToken? cancellationToken)
        {
            return await Task.Run(() =>
            {
                ISdpV2Library? library = null;

                _libraryCallsLock.EnterReadLock();
                lock (_lockObject)
                {
                    library = _sdpv2LibraryInstance;
                }

                if (library == null)
                {
                    _libraryCallsLock.ExitReadLock();
                    _logger?.Error("Disconnect: library instance is not available");
                    return false;
                }

                try
                {
                    library.disconnect();
                    return true;
                }
                catch (COMException ex)
                {
                    _logger?.Error(ex, $"Disconnect: failed. Status: {ex.HResult}");
                    return false;
                }
                finally
                {
                    library = null;
                    _libraryCallsLock.ExitReadLock();
                }
            });
        }

        /// <summary>
        /// Internal SDPv2 library debug callback event handler
        /// </summary>
        /// <param name="severity">Debug message severity</param>
        /// <param name="message">Debug message text</param>
        private void internalLogDebugMessage(DebugLogSeverity severity, string message)
        {
            // Severities not listed fall to the default branch, which logs at Info with the raw
            // severity as a prefix.
            switch (severity)
            {
                case DebugLogSeverity.Error:
                    _logger?.Error(message);
                    break;
                case DebugLogSeverity.Info:
                    _logger?.Info(message);
                    break;
                case DebugLogSeverity.Warning:
                    _logger?.Warn(message);
                    break;
                case DebugLogSeverity.Trace:
                    _logger?.Trace(message);
                    break;
                default:
                    _logger?.Info($"[{severity}] {message}");
                    break;
            }
        }

        /// <summary>
        /// Loads SDPv2 library instance using the default library name and verification callback (if provided).
        /// </summary>
        /// <returns>Returns true on success, false otherwise</returns>
        private bool Load()
        {
            lock (_lockObject)
            {
                // A non-null helper means a library is already loaded. Loading twice is refused
                // rather than replacing it.
                if (_libraryHelper != null)
                {
                    _logger?.Warn($"SDPv2 library already loaded from: {_libraryFileName}");
                    return false;
                }

                // This flag is set only after both delegates are resolved. Every other exit,
                // including an exception, resets all three fields so a later Load can retry.
                bool ok = false;

                try
                {
                    // The helper is given internalVerifyLibrary, so the path check and the
                    // optional callback decide whether loading proceeds.
                    _libraryHelper = new utils.LibraryHelper(_libraryFileName, internalVerifyLibrary, logger: null);

                    _initializeLibraryFunction = _libraryHelper.LoadFunction<functions.sdpv2_initializeLibrary>();
                    _finalizeLibraryFunction = _libraryHelper.LoadFunction<functions.sdpv2_finalizeLibrary>();

                    _logger?.Info(message: $"SDPv2 library was loaded successfully from {_libraryFileName}");
                    ok = true;
                    return true;
                }
                catch (Exception ex)
                {
                    _logger?.Error(ex, $"Failed to load library from {_libraryFileName}");
                    return false;
                }
                finally
                {
                    // A half-loaded state is never kept. Either both delegates and the helper are
                    // set, or none of them is.
                    if (!ok)
                    {
                        _initializeLibraryFunction = null;
                        _finalizeLibraryFunction = null;

                        _libraryHelper?.Dispose();
                        _libraryHelper = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unloads previously loaded SDPv2 library instance.
        /// </summary>
        /// <returns>Returns true on success, false otherwise</returns>
        private bool Unload()
        {
            lock (_lockObject)
            {
                if (_libraryHelper == null)
                    return false;

                _logger?.Info($"Unloading library for {_libraryFileName}");

                // The delegates point into the library, so they are dropped before the helper is
                // disposed. Calling Unload with nothing loaded just returns false.
                _initializeLibraryFunction = null;
                _finalizeLibraryFunction = null;

                _libraryHelper.Dispose();
                _libraryHelper = null;

                return true;
            }
        }
        /// <summary>
        /// Verifies the library file name and calls the user-provided verification callback if set.
        /// </summary>
        /// <param name="libraryFileName">Full path to the library file</param>
        /// <returns>True if the library passed verification, false otherwise</returns>
        private bool internalVerifyLibrary(string libraryFileName)
        {
            // Verify the library path is fully qualified 
            if (!Path.IsPathFullyQualified(libraryFileName))
                return false;

            // If a verification callback is provided, call it with the full path to the library file
            return _libraryVerificationCallback == null ||
                    _libraryVerificationCallback(libraryFileName);
        }

        /// <summary>
        /// Initializes the SDPv2 library with the provided SDPv2 consumer instance.
        /// </summary>
        /// <param name="sdpv2consumer">Instance of the consumer</param>
        /// <param name="sdpv2Library">Instance of the sdpv2 library</param>
        /// <returns>Returns true if the library was successfully initialized, otherwise false</returns>
        private bool InitializeLibrary ([In] ISdpV2Consumer sdpv2consumer, [In, Out] ref ISdpV2Library? sdpv2Library)
        {
            lock (_lockObject)
            {
                if (_initializeLibraryFunction == null)
                    return false;

                int status = _initializeLibraryFunction(sdpv2consumer, ref sdpv2Library);

                if (status != HRESULT.SDPV2_S_OK)
                {
                    _logger?.Error($"SDPv2 library initialization failed. Status={status}");
                    return false;
                }

                return status == HRESULT.SDPV2_S_OK;
            }
        }

        private bool FinalizeLibrary()
        {
            lock (_lockObject)
            {
                if (_finalizeLibraryFunction == null)
                    return false;

                int status = _finalizeLibraryFunction();
                
                if(status != HRESULT.SDPV2_S_OK) 
                {
                    _logger?.Error($"SDPv2 library finalization failed. Status={status}");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Connect with the buil-in events manager if available
        /// </summary>
        /// <returns>True on success, False otherwise</returns>
        private bool initializeEvents()
        {
            // Called from Initialize with _lockObject already held.
            if (_sdpv2LibraryInstance == null)
                return false;

            try
            {
                // Request events manager using simplified query by providing the source object
                _eventsManager = QueryInterfaceFromObject<ISdpV2EventsManager>(_sdpv2LibraryInstance);
            }
            catch (COMException ex)
            {
                _logger?.Error(ex, "Failed to retireve events manager interface");
                return false;
            }

            // Subscribe for all known and supported events
            foreach (var eventId in model.event_ids.ToList())
            {
                // Each event gets its own wrapper. A wrapper whose registration fails never gets a
                // handler.
                var wrapper = new SDPv2EventCallbackWrapper();

                // Register for event specified by eventId
                try
                {
                    // A foreach variable cannot be passed by ref, so the id is copied into a local
                    // first.
                    Guid registeredEventId = eventId;
                    // The handler is attached only after registration succeeds. An event arriving
                    // in between finds OnEvent null and the wrapper returns false.
                    _eventsManager.registerForEvent(ref registeredEventId, wrapper);

                    // Subscribe for event callback from the SDPv2 library
                    wrapper.OnEvent += internalOnSDPv2Event;
                }
                catch (COMException ex)
                {
                    // An unsupported event is skipped, not treated as failure. Only ids that
                    // registered are added to _subscribedEvents.
                    _logger?.Info($"Event with ID:{eventId} is not supported by the sdpv2 library. Status: {ex.HResult}");
                    continue;
                }

                _subscribedEvents.Add(eventId);
            }

            _logger?.Info($"Subscribed for {_subscribedEvents.Count} SDPv2 library events");
            // Success does not depend on how many events registered. Zero subscriptions still
            // returns true.
            return true;
        }

        /// <summary>
        /// Internal callback event handler
        /// </summary>
        /// <param name="eventId">Event ID as a GUID</param>
        /// <param name="eventData">Event data in JSON format</param>
        private void internalOnSDPv2Event(Guid eventId, string eventData)
        {
            OnSDPv2Event?.Invoke(eventId, eventData);
        }

        /// <summary>
        /// Helper to request interface from a source object representing SDPv2 COM object
        /// This is used thru QueryInterface COM API only.
        /// </summary>
        /// <typeparam name="T">Output interface</typeparam>
        /// <param name="sourceObject">Source COM object</param>
        /// <returns>Returns interface instance on success</returns>
        /// <exception cref="COMException">Generates COMException on error</exception>
        private static T QueryInterfaceFromObject<T>(object sourceObject)
        {
            // The interface id comes from the Guid attribute of T, so T must be a COM interface
            // type.
            Guid interfaceGUID = typeof(T).GUID;
            // GetIUnknownForObject adds a reference, which the finally below releases.
            IntPtr unknown = Marshal.GetIUnknownForObject(sourceObject);
            IntPtr queriedInterface = IntPtr.Zero;

            // Any hr other than zero, including positive success codes, is treated as failure and
            // thrown as COMException.
            try
            {
                // Query for interface
                int hr = Marshal.QueryInterface(unknown, in interfaceGUID, out queriedInterface);

                // Handle failure
                if (hr != 0)
                    throw new COMException("Failed to retrieve interface " + typeof(T).Name, hr);

                // Return resulting reference
                return (T)Marshal.GetObjectForIUnknown(queriedInterface);
            }
            finally
            {
                // Release held COM reference, if any
                if (unknown != IntPtr.Zero)
                    Marshal.Release(unknown);
                // GetObjectForIUnknown holds its own reference, so the one added by QueryInterface
                // is released here on both success and failure.
                if (queriedInterface != IntPtr.Zero)
                    Marshal.Release(queriedInterface);
            }
        }

        /// <summary>
        /// Unregister from all previously registered events and cleanup resources.
        /// </summary>
        /// <returns>Always true</returns>
        private bool finalizeEvents()
        {
            // With no events manager there is nothing to unregister. The list is cleared either
            // way, so AvailableEvents becomes empty.
            _eventsManager?.unregisterFromAllEvents();
            _subscribedEvents.Clear();

            return true;
        }
    }

    /// <summary>
    /// Internal event callback wrapper that subscribes to SDPv2 events and forwards them to the SdpV2API instance.
    /// </summary>
    internal class SDPv2EventCallbackWrapper : SdpV2EventCallback
    {
        public delegate void OnSDPv2Event(Guid eventId, string eventData);
        public event OnSDPv2Event? OnEvent;

        protected override bool internalOnSdpV2Event(
                                        [In] Guid eventId,
                                        [In] string eventData)
        {
            // False is returned when nobody is subscribed.
            if (OnEvent == null)
                return false;

            OnEvent?.Invoke(eventId, eventData);

            return true;
        }
    }
}
