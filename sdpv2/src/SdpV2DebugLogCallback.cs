using System.Runtime.InteropServices;
using NLog; // For logging

using sdpv2.api.constants;
using sdpv2.api.interfaces;

namespace sdpv2
{
    /// <summary>
    /// Provides debug log callback functionality for SDPv2, allowing log messages to be captured and processed.
    /// This class is used to implement SDPv2 debug log callbacks and provides a method for logging messages.
    /// </summary>
    public class SdpV2DebugLogCallback : ISdpV2DebugLogCallback
    {
        /// <summary>
        /// Logs a debug message from the SDPv2 library with the specified severity level.
        /// </summary>
        /// <param name="messageSeverity">
        /// The severity level of the log message as defined in the DebugLogSeverity enumeration.
        /// This indicates the importance or type of the log message (e.g., Info, Warning, Error).
        /// </param>
        /// <param name="message">
        /// The debug message text to be logged.
        /// This message can be in ANSI or UNICODE format as defined by the SDPv2 library.
        /// </param>
        /// <exception cref="COMException">
        /// Thrown when the message cannot be logged, indicating a failure in the COM operation.
        /// The exception will contain the HRESULT error code and a descriptive message.
        /// </exception>
        public void logMessage([In, MarshalAs(UnmanagedType.U4)] DebugLogSeverity messageSeverity,
                               [In, MarshalAs(UnmanagedType.LPWStr)] string message)
        {
            // A false result becomes an SDPV2_E_FAIL COMException, and the message text and
            // severity are carried in the exception text.
            if (!internalLogMessage(messageSeverity, message))
                throw new COMException($"Failed to log message {message} with {messageSeverity} severity.",
                                       HRESULT.SDPV2_E_FAIL);
        }

        /// <summary>
        /// Internal method to handle the actual logging of messages.
        /// This method should be overridden in derived classes to provide custom logging behavior.
        /// </summary>
        /// <param name="messageSeverity">
        /// The severity level of the log message as defined in the DebugLogSeverity enumeration.
        /// </param>
        /// <param name="message">
        /// The debug message text to be logged.
        /// </param>
        /// <returns>Returns true on success, false otherwise.</returns>
        protected virtual bool internalLogMessage(
                                [In, MarshalAs(UnmanagedType.U4)] DebugLogSeverity messageSeverity,
                                [In, MarshalAs(UnmanagedType.LPWStr)] string message)
        {
            // Because the base returns false, using this class without an override makes every
            // logMessage call throw.
            return false; // Default implementation does nothing
        }
    }
}
