namespace sdpv2.utils;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// This class provides platform invocation to native APIs in kernel32.dll library.
/// Refer to following documentation on PInvoke https://learn.microsoft.com/en-us/dotnet/framework/interop/consuming-unmanaged-dll-functions#the-dllimport-attribute.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Loads the specified module into the address space of the calling process. The specified module may cause other modules to be loaded.
    /// Refer to LoadLibraryW in https://learn.microsoft.com/en-us/windows/win32/api/libloaderapi/ for detailed information.
    /// You can use the GetLastError function to find why LoadLibrary failed.
    /// </summary>
    /// <param name="fileName">Name of the module (e.g, example.dll). If there is no .dll extension, the .dll extension is appended.</param>
    /// <returns>Returns IntPtr to the instance handle of the module (or NULL if LoadLibrary failed).</returns>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr LoadLibrary([In, MarshalAs(UnmanagedType.LPWStr)] string fileName);

    /// <summary>
    /// Decrements the reference count of the loaded dynamic-link library (DLL). When the reference count reaches zero, the module is unloaded from the address space of the calling process and the handle is no longer valid.
    /// Refer to FreeLibrary in https://learn.microsoft.com/en-us/windows/win32/api/libloaderapi/ for detailed information.
    /// You can use the GetLastError function to find why FreeLibrary failed.
    /// </summary>
    /// <param name="libraryHandle">IntPtr of preloaded module (returned by LoadLibrary).</param>
    [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern bool FreeLibrary([In] IntPtr libraryHandle);

    /// <summary>
    /// Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
    /// Refer to GetProcAddress in https://learn.microsoft.com/en-us/windows/win32/api/libloaderapi/ for detailed information.
    /// You can use the GetLastError function to find why GetProcAddress failed.
    /// </summary>
    /// <param name="libraryHandle">IntPtr of preloaded module (returned by LoadLibrary).</param>
    /// <param name="procName">The function or variable name, or the function's ordinal value.</param>
    /// <returns>Returns an IntPtr to the address of the function (or NULL if GetProcAddress failed).</returns>
    [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GetProcAddress([In] IntPtr libraryHandle, [In, MarshalAs(UnmanagedType.LPStr)] string procName);
}
