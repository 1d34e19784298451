using System;
using System.Runtime.InteropServices;

using NLog;

using sdpv2.api.constants;
using sdpv2.api.interfaces;

namespace sdpv2
{
    /// <summary>
    /// Represents a callback mechanism for SDPv2 events, implementing the ISdpV2EventCallback interface. 
    /// </summary>
    public class SdpV2EventCallback : ISdpV2EventCallback
    {
        /// <summary>
        /// NLog logger instance for logging events and errors related to SDPv2 event callbacks.
        /// </summary>
        static private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lock object for thread safety when accessing the callback mechanism.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Callback method for SDPv2 events, invoked when an event is received.
        /// </summary>
        /// <param name="eventObject">Event object instance</param>
        /// <exception cref="COMException">Generates COMException on error</exception>
        public void eventReceived(
                        [In, MarshalAs(UnmanagedType.Interface)] ISdpV2Event eventObject)
        {
            if (eventObject == null)
                throw new COMException("Invalid parameter: eventObject",
                            HRESULT.SDPV2_E_INVALID_PARAMETER);

            // Starts as Guid.Empty and is filled in by getEventId through the ref parameter.
            Guid eventId = new Guid();

            try
            {
                eventObject.getEventId(ref eventId);
            }
            catch (COMException comEx)
            {
                // COM failures are logged and rethrown, so the library's original HRESULT reaches
                // the caller unchanged.
                _logger.Warn(comEx, $"Failed to get event id from event object. hResult={comEx.ErrorCode}");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception type is mapped to SDPV2_E_FAIL so the caller still receives
                // an HRESULT.
                _logger.Warn(ex, $"Failed to get event id from event object. Unknown exception: {ex.Message}");
                throw new COMException("Failed to get event id. Unknown error", HRESULT.SDPV2_E_FAIL);
            }

            // Data is read only after the event id was obtained, so a failed id lookup never
            // touches the event data.
            var eventData = readEventData(eventObject);
            // A null result is passed on as an empty string, so overrides never receive null event
            // data.
            if (!internalOnSdpV2Event(eventId, eventData ?? ""))
                throw new COMException($"Failed to process event with ID:{eventId}",
                            HRESULT.SDPV2_E_FAIL);
        }

        /// <summary>
        /// Internal method to handle the actual processing of an SDPv2 event. 
        /// This method should be overridden in derived classes to provide custom event processing logic. 
        /// </summary>
        /// <param name="eventId">Event ID (GUID)</param>
        /// <param name="eventData">Event data in string format</param>
        /// <returns>Returns true on success, false otherwise.</returns>
        protected virtual bool internalOnSdpV2Event(
                                    [In] Guid eventId,
                                    [In] string eventData)
        {
            // With this default, eventReceived always throws SDPV2_E_FAIL unless a derived class
            // overrides it.
            return false;   // Default implementation does nothing and returns false
        }

        /// <summary>
        /// Reads event data from an SDPv2 event object and returns it as a string. 
        /// This method abstracts away the complexity of handling buffer allocation and retrieval of event data.
        /// </summary>
        /// <param name="eventObject">Event object instance</param>
        /// <returns>Event data as string or empty string if no data available</returns>
        /// <exception cref="COMException"> generates COMError on error</exception>
        private string readEventData([In] ISdpV2Event eventObject)
        {
            IntPtr buffer = IntPtr.Zero;    // Pointer to the event data buffer
            UInt64 size = 0;                // Size of the data buffer (in WCHARs)

            // Test request for the event data length
            try
            {
                // Sizing query with a null buffer. SDPV2_E_BUFFER_TOO_SMALL is the expected result
                // and leaves the required WCHAR count in size. If the call returns normally, the
                // code goes on with whatever size it left.
                eventObject.getEventData(IntPtr.Zero, ref size);
            }
            catch (COMException comEx)
            {
                // SDPV2_E_NO_DATA is not an error here; the event simply has no payload.
                if (comEx.HResult == HRESULT.SDPV2_E_NO_DATA)
                {
                    _logger.Debug("Received event with no data");
                    return string.Empty;
                }

                // Any HRESULT other than no-data or buffer-too-small is rethrown unchanged.
                if (comEx.HResult != HRESULT.SDPV2_E_BUFFER_TOO_SMALL)
                {
                    _logger.Error($"Unexpected HRESULT code when trying to get event data: {comEx.HResult}");
                    throw;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Unexpected exception when reading event data");
                throw new COMException("Failed to retrieve event data", HRESULT.SDPV2_E_FAIL);
            }

            // Account for the null-termination of the data string
            int bufferSize = (int)(size + 1) * 2;  // Size of the buffer in bytes, accounting for null-termination

            // 	Allocate buffer for requested number of WCHARs
            buffer = Marshal.AllocHGlobal(bufferSize);

            // The buffer holds size+1 WCHARs, e.g. size 5 gives (5+1)*2 = 12 bytes. The zero fill
            // leaves the extra WCHAR as a terminator for PtrToStringUni. The second getEventData
            // call receives the WCHAR count, not the byte count.
            try
            {
                // Zero out the buffer and null-terminate it
                for (int i = 0; i < bufferSize; i++)
                    Marshal.WriteByte(buffer, i, 0);

                // Invoke the library method with the allocated buffer
                eventObject.getEventData(buffer, ref size);

                // Read the event data string from the buffer
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                // Runs even when getEventData throws. PtrToStringUni has already copied the data
                // into a managed string, so freeing here is safe for the returned value.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
