// Stand-in for the Windows registry, which this Linux machine lacks: it implements the project's
// IRegistryWrapper and IRegistryKeyWrapper over an in-memory tree of keys for each hive.
// Key and value names are case-insensitive as in Windows, and a null value name is the key's default value.
// Not part of the library: the agent_plap_helper example and tests compile it in.
// Only the members that PLAPInstaller and the example call do real work; the others throw NotSupportedException.
using agent_plap_helper.registry_wrapper;
using Microsoft.Win32;

namespace registry_stub
{
  internal class InMemoryRegistry : IRegistryWrapper
  {
    private readonly Dictionary<RegistryHive, InMemoryRegistryKey> _hives = new();

    public IRegistryKeyWrapper? CreateSubKey(RegistryHive hive, string subKeyPath) => GetHive(hive).CreateSubKey(subKeyPath);

    public IRegistryKeyWrapper? OpenSubKey(RegistryHive hive, string subKeyPath, bool writable) => GetHive(hive).OpenSubKey(subKeyPath, writable);

    public void DeleteSubKeyTree(RegistryHive hive, string subKeyPath, bool throwOnMissingSubKey) => GetHive(hive).DeleteSubKeyTree(subKeyPath, throwOnMissingSubKey);

    private InMemoryRegistryKey GetHive(RegistryHive hive)
    {
      if (!_hives.TryGetValue(hive, out var root))
      {
        root = new InMemoryRegistryKey();
        _hives.Add(hive, root);
      }
      return root;
    }
  }

  internal class InMemoryRegistryKey : IRegistryKeyWrapper
  {
    private readonly Dictionary<string, InMemoryRegistryKey> _subKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);

    public object? GetValue(string name) => GetValue(name, null);
    public object? GetValue(string name, object? defaultValue) => _values.TryGetValue(name ?? string.Empty, out var value) ? value : defaultValue;
    public void SetValue(string name, object value) => _values[name ?? string.Empty] = value;
    /// <summary>
    /// The value kind is dropped and the object is stored as given, so it is never converted or
    /// checked as the real SetValue does, and GetValue returns an ExpandString value without
    /// expanding environment variables.
    /// </summary>
    public void SetValue(string name, object value, RegistryValueKind valueKind) => SetValue(name, value);

    /// <summary>
    /// The writable flag is ignored, so a key opened read-only still accepts SetValue, unlike the
    /// real RegistryKey, which throws UnauthorizedAccessException on such a write.
    /// </summary>
    public IRegistryKeyWrapper? OpenSubKey(string name, bool writable) => Find(name);

    public IRegistryKeyWrapper? CreateSubKey(string name)
    {
      var key = this;
      foreach (var part in SplitPath(name))
      {
        if (!key._subKeys.TryGetValue(part, out var subKey))
        {
          subKey = new InMemoryRegistryKey();
          key._subKeys.Add(part, subKey);
        }
        key = subKey;
      }
      return key;
    }

    public void DeleteSubKey(string name, bool throwOnMissingSubKey)
    {
      if (FindParent(name, out var leaf) is not { } parent || !parent._subKeys.TryGetValue(leaf, out var key))
      {
        if (throwOnMissingSubKey)
          throw new ArgumentException($"Subkey {name} does not exist", nameof(name));
        return;
      }
      if (key._subKeys.Count > 0)
        throw new InvalidOperationException($"Subkey {name} has subkeys");
      parent._subKeys.Remove(leaf);
    }

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
      if (FindParent(subkey, out var leaf) is not { } parent || !parent._subKeys.Remove(leaf))
      {
        if (throwOnMissingSubKey)
          throw new ArgumentException($"Subkey {subkey} does not exist", nameof(subkey));
      }
    }

    public void Dispose()
    {
    }

    public string Name => throw new NotSupportedException();
    public int SubKeyCount => throw new NotSupportedException();
    public int ValueCount => throw new NotSupportedException();
    public IRegistryKeyWrapper? OpenSubKey(string name) => throw new NotSupportedException();
    public void DeleteValue(string name) => throw new NotSupportedException();
    public void DeleteValue(string name, bool throwOnMissingValue) => throw new NotSupportedException();
    public void DeleteSubKey(string name) => throw new NotSupportedException();
    public void DeleteSubKeyTree(string subkey) => throw new NotSupportedException();
    public string[] GetSubKeyNames() => throw new NotSupportedException();
    public string[] GetValueNames() => throw new NotSupportedException();
    public RegistryValueKind GetValueKind(string name) => throw new NotSupportedException();
    public void Close() => throw new NotSupportedException();
    public void Flush() => throw new NotSupportedException();

    private static string[] SplitPath(string path) => path.Split('\\', StringSplitOptions.RemoveEmptyEntries);

    private InMemoryRegistryKey? Find(string path)
    {
      var key = this;
      foreach (var part in SplitPath(path))
      {
        if (!key._subKeys.TryGetValue(part, out key))
          return null;
      }
      return key;
    }

    private InMemoryRegistryKey? FindParent(string path, out string leaf)
    {
      var parts = SplitPath(path);
      leaf = parts.LastOrDefault() ?? string.Empty;
      return Find(string.Join('\\', parts.SkipLast(1)));
    }
  }
}
