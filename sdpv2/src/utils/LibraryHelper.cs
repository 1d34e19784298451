using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using NLog;

namespace sdpv2.utils
{
    /// <summary>
    /// Owns one native library handle, loaded in the constructor and released by Dispose or the
    /// finalizer. Function pointers are cached by export name and are only valid while the handle
    /// is loaded.
    /// </summary>
    public class LibraryHelper : IDisposable
    {

        readonly private ILogger? _logger; // Logger for library operations
        readonly private string _libraryFileName = string.Empty; // Path to the library file

        /// <summary>
        /// Holds only lookups that succeeded. It is cleared together with the handle in Dispose.
        /// </summary>
        readonly Dictionary<string, IntPtr> _libraryFunctions = new(); // Library function registry
        private IntPtr _libraryHandle = IntPtr.Zero; // Handle to the loaded library

        /// <summary>
        /// Loads library and exposes all the functions to the caller.
        /// </summary>
        /// <param name="libraryFileName">Full path to the library file</param>
        /// <param name="logger">Optional NLog logger instance</param>
        /// <exception cref="ArgumentNullException">Thrown when the library file name is null or empty</exception>
        public LibraryHelper([In] string libraryFileName, [In, Optional] ILogger? logger)
        {
            // Assigned before the argument check so that the failure can be logged.
            _logger = logger;

            if (string.IsNullOrEmpty(libraryFileName))
            {
                _logger?.Error("Cannot load library because the file name was not provded");
                throw new ArgumentNullException(nameof(libraryFileName));
            }

            _libraryFileName = libraryFileName;
            // This overload performs no verification before loading.
            internalLoadLibrary(libraryVerificationCallback : null);
        }

        /// <summary>
        /// Loads library and exposes all the functions to the caller.
        /// </summary>
        /// <param name="libraryFileName">Full path to the library file</param>
        /// <param name="libraryVerificationCallback">Optional library verification callback</param>
        /// <param name="logger">Optional NLog logger instance</param>
        /// <exception cref="ArgumentNullException">Thrown when the library file name is null or empty</exception>
        public LibraryHelper([In] string libraryFileName,
                             [In, Optional] Func<string, bool>? libraryVerificationCallback,
                             [In, Optional] ILogger? logger)
        {
            _logger = logger;

            if (string.IsNullOrEmpty(libraryFileName))
            {
                _logger?.Error("Cannot load library because the file name was not provded");
                throw new ArgumentNullException(nameof(libraryFileName));
            }

            _libraryFileName = libraryFileName;
            internalLoadLibrary(libraryVerificationCallback);
        }

        /// <summary>
        /// Destructor to properly release the library handle.
        /// </summary>
        ~LibraryHelper()
        {
            // Cleans up the native handle if Dispose was never called explicitly.
            Dispose();
        }

        /// <summary>
        /// Disposes of the library resources and frees the library handle.
        /// </summary>
        public virtual void Dispose()
        {
            // The handle is zeroed after freeing, so repeated Dispose calls, including one from
            // the finalizer, do nothing.
            if (_libraryHandle != IntPtr.Zero)
            {
                _libraryFunctions.Clear();

                // The result of FreeLibrary is discarded; Dispose never throws on a failed free.
                _ = NativeMethods.FreeLibrary(_libraryHandle);
                _libraryHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Loads a function from the library
        /// </summary>
        /// <typeparam name="T">Delegate type to be returned</typeparam>
        /// <param name="functionName">Function name to be exported</param>
        /// <returns>Instance of caller-specific delegate type</returns>
        /// <exception cref="LibraryFunctionNotFoundException">Throws exception on error</exception>
        public virtual T LoadFunction<T>([In] string functionName) where T : Delegate
        {
            // A cache hit skips GetProcAddress, but a new delegate is still created on every call.
            if(_libraryFunctions.TryGetValue(functionName, out var functionHandle))
                return Marshal.GetDelegateForFunctionPointer<T>(functionHandle);

            functionHandle = NativeMethods.GetProcAddress(_libraryHandle, functionName);

            if (functionHandle == IntPtr.Zero)
            {
                // The error code is read immediately after the failed lookup. The missing name is
                // not cached, so later calls look it up again.
                throw new LibraryFunctionNotFoundException(Marshal.GetLastWin32Error(),
                            "Function " + functionName + " was not found in " + _libraryFileName);
            }

            _libraryFunctions.Add(functionName, functionHandle);

            return Marshal.GetDelegateForFunctionPointer<T>(functionHandle);
        }

        /// <summary>
        /// Loads a function from the library using the default name for the given delegate type
        /// </summary>
        /// <typeparam name="T">Delegate type to be returned</typeparam>
        /// <returns>Instance of caller-specific delegate type</returns>
        public virtual T LoadFunction<T>() where T : Delegate
        {
            // The delegate type name must match the exported symbol exactly, e.g. a delegate type
            // named Foo resolves the export "Foo".
            return LoadFunction<T>(typeof(T).Name);
        }

        /// <summary>
        /// Loads library and verifies it using the optional callback method before loading.
        /// </summary>
        /// <param name="libraryVerificationCallback">Library verification callback method</param>
        private void internalLoadLibrary([In, Optional] Func<string, bool>? libraryVerificationCallback)
        {
            _logger?.Info("Trying to load a library from: " + _libraryFileName);

            // Verification runs before LoadLibrary and receives the same path, so a rejected file
            // is never loaded.
            if (libraryVerificationCallback != null && !libraryVerificationCallback(_libraryFileName))
            {
                _logger?.Error("Library verification failed for " + _libraryFileName);
                throw new LibraryVerificationFailedException(_libraryFileName, "Failed to verify library: " + _libraryFileName);
            }

            // On failure the handle stays zero and the constructor throws, so no usable instance
            // exists without a loaded library.
            _libraryHandle = NativeMethods.LoadLibrary(_libraryFileName);
            if(_libraryHandle == IntPtr.Zero)
            {
                // Captured before logging so that calls made by the logger cannot overwrite the
                // last error.
                int errorCode = Marshal.GetLastWin32Error();
                _logger?.Error($"Faile to load library from {_libraryFileName}. ErrorCode={errorCode}.");
                throw new LibraryLoadFailedException(errorCode, "Failed to load library: " + _libraryFileName);
            }

            _logger?.Info("Library loaded successfully from " + _libraryFileName);
        }
    }

    /// <summary>
    /// Represents an exception that is thrown when a library function is not found.
    /// This custom exception extends the default Win32Exception and provides additional context.
    /// </summary>
    public class LibraryFunctionNotFoundException : Win32Exception
    {
        /// <summary>
        /// Represents an exception that is thrown when a library function is not found.
        /// </summary>
        /// <param name="errorCode">Error code from GetLastWin32Error().</param>
        /// <param name="message">Exception message</param>
        public LibraryFunctionNotFoundException([In] int errorCode,
                                                [In, Optional] string? message) : base(errorCode, message)
        { }


    }

    /// <summary>
    /// Represents an exception that is thrown when library loading fails.
    /// This custom exception extends the default Win32Exception and provides additional context.
    /// </summary>
    public class LibraryLoadFailedException : Win32Exception
    {
        /// <summary>
        /// Represents an exception that is thrown when library loading fails.
        /// </summary>
        /// <param name="errorCode">Error code from GetLastWin32Error()</param>
        /// <param name="message">Exception message</param>
        public LibraryLoadFailedException([In] int errorCode, 
                                          [In, Optional] string? message) : base(errorCode, message)
        { }
    }

    /// <summary>
    /// Represents an exception that is thrown when verification of a library fails.
    /// This custom exception provides additional context by including the specific library file name
    /// that failed verification, allowing callers to handle verification errors appropriately.
    /// </summary>
    public class LibraryVerificationFailedException : Exception
    {
        readonly private string _libraryFileName;

        /// <summary>
        /// Represents an exception that is thrown when verification of a library fails.
        /// </summary>
        /// <param name="libraryFileName">Library file for which verification has failed</param>
        /// <param name="message">Exception message</param>
        public LibraryVerificationFailedException([In] string libraryFileName,
                                                  [In, Optional] string? message) : base(message)
        {
            _libraryFileName = libraryFileName;
        }

        /// <summary>Gets the library file name</summary>
        public string LibraryFileName { get => _libraryFileName; }
    }

}
