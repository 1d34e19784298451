using Microsoft.Win32;
using System.Runtime.Versioning;

namespace agent_plap_helper.registry_wrapper
{
  /// <summary>
  /// Interface for wrapping Registry static operations to enable testing without actual registry access.
  /// </summary>
  [SupportedOSPlatform("windows")]
  internal interface IRegistryWrapper
  {

    /// <summary>
    /// Creates a subkey under the specified hive.
    /// </summary>
    IRegistryKeyWrapper? CreateSubKey(RegistryHive hive, string subKeyPath);

    /// <summary>
    /// Opens a subkey under the specified hive.
    /// </summary>
    IRegistryKeyWrapper? OpenSubKey(RegistryHive hive, string subKeyPath, bool writable);

    /// <summary>
    /// Deletes a subkey tree under the specified hive.
    /// </summary>
    void DeleteSubKeyTree(RegistryHive hive, string subKeyPath, bool throwOnMissingSubKey);
  }
}
