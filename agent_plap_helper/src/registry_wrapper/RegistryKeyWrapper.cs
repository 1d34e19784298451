/*
 * Adapts one RegistryKey to IRegistryKeyWrapper so registry code can run against another
 * implementation in tests. Each member forwards directly to the wrapped key; the subkey methods
 * wrap each non-null result in a new wrapper and return null when the key returns none, such as a
 * missing subkey on open. Disposing the wrapper disposes the wrapped key, so whoever receives a
 * returned wrapper owns it and must dispose it.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace agent_plap_helper.registry_wrapper
{
  [SupportedOSPlatform("windows")]
  internal class RegistryKeyWrapper : IRegistryKeyWrapper
  {
    private readonly RegistryKey _key;

    public RegistryKeyWrapper(RegistryKey key)
    {
      // Null is rejected here so every forwarding member can use the key without a check.
      _key = key ?? throw new ArgumentNullException(nameof(key));
    }

    public string Name => _key.Name;
    public int SubKeyCount => _key.SubKeyCount;
    public int ValueCount => _key.ValueCount;

    public object GetValue(string name) => _key.GetValue(name);
    public object GetValue(string name, object defaultValue) => _key.GetValue(name, defaultValue);
    public void SetValue(string name, object value) => _key.SetValue(name, value);
    public void SetValue(string name, object value, RegistryValueKind valueKind) => _key.SetValue(name, value, valueKind);
    public void DeleteValue(string name) => _key.DeleteValue(name);
    public void DeleteValue(string name, bool throwOnMissingValue) => _key.DeleteValue(name, throwOnMissingValue);

    public IRegistryKeyWrapper? OpenSubKey(string name)
    {
      // Opens read-only, so SetValue or DeleteSubKey on the result will fail.
      var subKey = _key.OpenSubKey(name);
      return subKey != null ? new RegistryKeyWrapper(subKey) : null;
    }

    public IRegistryKeyWrapper? OpenSubKey(string name, bool writable)
    {
      // Writable must be true for the returned key to accept writes and subkey deletes.
      var subKey = _key.OpenSubKey(name, writable);
      return subKey != null ? new RegistryKeyWrapper(subKey) : null;
    }

    public IRegistryKeyWrapper? CreateSubKey(string name)
    {
      // RegistryKey.CreateSubKey opens an existing subkey for writing or creates it, including any
      // missing intermediate keys.
      var subKey = _key.CreateSubKey(name);
      return subKey != null ? new RegistryKeyWrapper(subKey) : null;
    }

    public void DeleteSubKey(string name) => _key.DeleteSubKey(name);
    public void DeleteSubKey(string name, bool throwOnMissingSubKey) => _key.DeleteSubKey(name, throwOnMissingSubKey);
    public void DeleteSubKeyTree(string subkey) => _key.DeleteSubKeyTree(subkey);
    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey) => _key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);
    public string[] GetSubKeyNames() => _key.GetSubKeyNames();
    public string[] GetValueNames() => _key.GetValueNames();
    public RegistryValueKind GetValueKind(string name) => _key.GetValueKind(name);
    public void Close() => _key.Close();
    public void Flush() => _key.Flush();

    public void Dispose()
    {
      _key?.Dispose();
    }
  }
}
