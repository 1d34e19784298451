using System;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace agent_plap_helper.registry_wrapper
{
  /// <summary>
  /// Interface for wrapping RegistryKey operations to enable testing without actual registry access.
  /// </summary>
  [SupportedOSPlatform("windows")]
  internal interface IRegistryKeyWrapper : IDisposable
  {
    /// <summary>
    /// Gets the registry key name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the number of subkeys.
    /// </summary>
    int SubKeyCount { get; }

    /// <summary>
    /// Gets the number of values.
    /// </summary>
    int ValueCount { get; }

    /// <summary>
    /// Gets the value of a registry value.
    /// </summary>
    object? GetValue(string name);

    /// <summary>
    /// Gets the value of a registry value with a default value.
    /// </summary>
    object? GetValue(string name, object? defaultValue);

    /// <summary>
    /// Sets a registry value.
    /// </summary>
    void SetValue(string name, object value);

    /// <summary>
    /// Sets a registry value with a specific kind.
    /// </summary>
    void SetValue(string name, object value, RegistryValueKind valueKind);

    /// <summary>
    /// Deletes a registry value.
    /// </summary>
    void DeleteValue(string name);

    /// <summary>
    /// Deletes a registry value, optionally throwing an exception if it doesn't exist.
    /// </summary>
    void DeleteValue(string name, bool throwOnMissingValue);

    /// <summary>
    /// Opens a subkey for reading.
    /// </summary>
    IRegistryKeyWrapper? OpenSubKey(string name);

    /// <summary>
    /// Opens a subkey with specified write access.
    /// </summary>
    IRegistryKeyWrapper? OpenSubKey(string name, bool writable);

    /// <summary>
    /// Creates a subkey.
    /// </summary>
    IRegistryKeyWrapper? CreateSubKey(string name);

    /// <summary>
    /// Deletes a subkey.
    /// </summary>
    void DeleteSubKey(string name);

    /// <summary>
    /// Deletes a subkey, optionally throwing an exception if it doesn't exist.
    /// </summary>
    void DeleteSubKey(string name, bool throwOnMissingSubKey);

    /// <summary>
    /// Deletes a subkey tree.
    /// </summary>
    void DeleteSubKeyTree(string subkey);

    /// <summary>
    /// Deletes a subkey tree, optionally throwing an exception if it doesn't exist.
    /// </summary>
    void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey);

    /// <summary>
    /// Gets all subkey names.
    /// </summary>
    string[] GetSubKeyNames();

    /// <summary>
    /// Gets all value names.
    /// </summary>
    string[] GetValueNames();

    /// <summary>
    /// Gets the value kind of a registry value.
    /// </summary>
    RegistryValueKind GetValueKind(string name);

    /// <summary>
    /// Closes the key.
    /// </summary>
    void Close();

    /// <summary>
    /// Flushes any pending writes to disk.
    /// </summary>
    void Flush();
  }
}
