using System;
using System.Runtime.InteropServices;
using NLog; // For logging

using sdpv2.api.constants;
using sdpv2.api.interfaces;

namespace sdpv2
{
    /// <summary>
    /// Represents a consumer of SDPv2 resource, providing the implementation of the ISdpV2Consumer interface.
    /// </summary>
    public class SdpV2Consumer : SdpV2DebugLogCallback, ISdpV2Consumer
    {
        /// <summary>
        /// Holds the name of the current SDPv2 consumer.
        /// </summary>
        private readonly string _consumerName = string.Empty;

        /// <summary>
        /// Represents a consumer of SDPv2 resource, providing the implementation of the ISdpV2Consumer interface.
        /// </summary>
        /// <param name="consumerName">Consumer's name</param>
        public SdpV2Consumer(string consumerName)
        {
            // An empty name is rejected with the same exception as null, so _consumerName is never
            // empty after construction.
            if (string.IsNullOrEmpty(consumerName))
                throw new ArgumentNullException(nameof(consumerName));

            _consumerName = consumerName;
        }

        /// <summary>
        /// Gets the name of the consumer associated with this instance.
        /// </summary>
        /// <param name="buffer">
        /// Output buffer for consumer's name.
        /// </param>
        /// <param name="bufferSize">
        /// Size of the output buffer.
        /// If buffer size is too small, sdpv2 can query actual size required by setting the buffer to NULL/IntPtr.Zero
        /// </param>
        /// <exception cref="COMException">throws COMException on error</exception>
        public void getName(
                        [In] IntPtr buffer,
                        [In, Out, MarshalAs(UnmanagedType.U8)] ref UInt64 bufferSize)
        {
            // The size check runs before the null check, so a caller can pass IntPtr.Zero with a
            // small size and get the required size back along with SDPV2_E_BUFFER_TOO_SMALL.
            if (bufferSize < (UInt64)_consumerName.Length)
            {
                // The required size is written back through the ref parameter before the throw, so
                // the caller gets it along with the error.
                bufferSize = (UInt64)_consumerName.Length;
                throw new COMException($"Buffer too small. Required: {_consumerName.Length}",
                            HRESULT.SDPV2_E_BUFFER_TOO_SMALL);
            }

            // Reached only when the supplied size already passes the length check.
            if (buffer == IntPtr.Zero)
                throw new COMException("buffer is NULL",
                            HRESULT.SDPV2_E_INVALID_PARAMETER);

            // Encoding.Unicode produces UTF-16 little-endian, two bytes per code unit, e.g. a
            // 4-character name gives 8 bytes.
            byte[] nameBytes = System.Text.Encoding.Unicode.GetBytes(_consumerName);
            IntPtr outPtr = buffer;

            // Only the encoded bytes are copied; nothing is appended after them.
            foreach (byte b in nameBytes)
            {
                Marshal.WriteByte(outPtr, b);
                outPtr += 1;
            }

            bufferSize = (UInt64)_consumerName.Length; // Return the actual size written to the buffer
        }

        /// <summary>
        /// Debug log message event, triggered when a debug log message is received from the SDPv2 library.
        /// The event is raised with the message severity and the message itself.
        /// </summary>
        public event OnSDPv2DebugLogMessage? OnDebugLogMessage;

        /// <summary>
        /// Forwards a debug message to the subscribers of the OnDebugLogMessage event.
        /// </summary>
        /// <param name="messageSeverity">
        /// [In] Debug message severity as defined in the DebugLogSeverity enum.
        /// </param>
        /// <param name="message">
        /// [In] Debug message text. It can be in ANSI or UNICODE format as defined by the SDPv2 library.
        /// </param>
        /// <returns>returns true if the message was forwarded, false when there are no subscribers</returns>
        protected override bool internalLogMessage(
                                    [In] DebugLogSeverity messageSeverity,
                                    [In] string message)
        {
            // Returning false here makes the base logMessage throw SDPV2_E_FAIL, so logging fails
            // back to the library whenever nobody is subscribed.
            if (OnDebugLogMessage != null)
            {
                OnDebugLogMessage?.Invoke(messageSeverity, message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegate for the OnSDPv2DebugLogMessage event, which is triggered when a debug log message is received from the SDPv2 library.
        /// </summary>
        /// <param name="severity">Debug message severity</param>
        /// <param name="message">Debug message text</param>
        public delegate void OnSDPv2DebugLogMessage(DebugLogSeverity severity, string message);
    }
}
