/*
 * Maps a RegistryHive value to the matching predefined root key and runs create, open or
 * delete-tree on a path beneath it. Each returned key is wrapped in a RegistryKeyWrapper, or null
 * is returned when the root key returns none.
 */
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace agent_plap_helper.registry_wrapper
{
  [SupportedOSPlatform("windows")]
  internal class RegistryWrapper : IRegistryWrapper
  {

    public IRegistryKeyWrapper? CreateSubKey(RegistryHive hive, string subKeyPath)
    {
      var subKey = GetBaseKey(hive).CreateSubKey(subKeyPath);
      return subKey != null ? new RegistryKeyWrapper(subKey) : null;
    }

    public IRegistryKeyWrapper? OpenSubKey(RegistryHive hive, string subKeyPath, bool writable)
    {
      var subKey = GetBaseKey(hive).OpenSubKey(subKeyPath, writable);
      return subKey != null ? new RegistryKeyWrapper(subKey) : null;
    }

    public void DeleteSubKeyTree(RegistryHive hive, string subKeyPath, bool throwOnMissingSubKey)
    {
      // With throwOnMissingSubKey false, a missing path is a no-op instead of an
      // ArgumentException.
      GetBaseKey(hive).DeleteSubKeyTree(subKeyPath, throwOnMissingSubKey);
    }

    /// <summary>
    /// Returns the shared static roots from Registry, which are neither wrapped nor disposed here;
    /// a hive outside the six listed cases throws ArgumentException before any registry access.
    /// </summary>
    private static RegistryKey GetBaseKey(RegistryHive hive)
    {
      return hive switch
      {
        RegistryHive.ClassesRoot => Registry.ClassesRoot,
        RegistryHive.LocalMachine => Registry.LocalMachine,
        RegistryHive.CurrentUser => Registry.CurrentUser,
        RegistryHive.Users => Registry.Users,
        RegistryHive.CurrentConfig => Registry.CurrentConfig,
        RegistryHive.PerformanceData => Registry.PerformanceData,
        _ => throw new ArgumentException($"Unsupported registry hive: {hive}", nameof(hive))
      };
    }
  }
}
