/*
 * Tests PLAPInstaller against an in-memory registry. A full install must write the COM class key
 * with its InprocServer32 subkey, plus one registration under each of the two provider lists. An
 * empty path, or a key that cannot be created, must leave none of those three keys behind.
 * Uninstall must remove the three keys but keep the parent provider lists. Each test builds its
 * installer over the _registry field, and FailingRegistry wraps that field to make one
 * CreateSubKey call return null and drive the rollback path.
 */
using agent_plap_helper.plap_installer;
using agent_plap_helper.registry_wrapper;
using Microsoft.Win32;
using registry_stub;
using Xunit;

namespace agent_plap_helper.tests
{
  public class PLAPInstallerTests
  {
    /// <summary>
    /// Constant interpolated strings, built from Constants so they match the paths the installer
    /// uses.
    /// </summary>
    private const string InprocPath = $@"{Constants.AGENT_PLAP_CLSID_REG_PATH}\{Constants.INPROC_SERVER32_SUBKEY}";
    private const string CredentialProviderPath = $@"{Constants.CREDENTIAL_PROVIDERS_REG_PATH}\{Constants.AGENT_PLAP_CLSID}";
    private const string PLAPProviderPath = $@"{Constants.PLAP_PROVIDERS_REG_PATH}\{Constants.AGENT_PLAP_CLSID}";

    /// <summary>
    /// xUnit makes a new class instance for each test, so every test starts from an empty registry.
    /// </summary>
    private readonly InMemoryRegistry _registry = new();

    /// <summary>
    /// Returns null both when the key is missing and when the value is missing; a null name reads
    /// the key's default value.
    /// </summary>
    private object? ValueOf(RegistryHive hive, string path, string? name) => _registry.OpenSubKey(hive, path, false)?.GetValue(name!);

    private bool Exists(RegistryHive hive, string path) => _registry.OpenSubKey(hive, path, false) != null;

    /// <summary>
    /// Checks only the three per-CLSID keys, not the parent provider lists, which uninstall keeps.
    /// </summary>
    private void AssertNoKeyLeft()
    {
      Assert.False(Exists(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH));
      Assert.False(Exists(RegistryHive.LocalMachine, CredentialProviderPath));
      Assert.False(Exists(RegistryHive.LocalMachine, PLAPProviderPath));
    }

    [Fact]
    public void InstallPLAP_WritesComObjectAndBothProviders()
    {
      Assert.True(new PLAPInstaller(_registry).InstallPLAP("/opt/plap.so", "Harmony SASE", "/var/log/plap"));

      Assert.Equal(Constants.COMPONENT_DISPLAY_NAME, ValueOf(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, null));
      Assert.Equal("/var/log/plap", ValueOf(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, "LogsPath"));
      Assert.Equal("/opt/plap.so", ValueOf(RegistryHive.ClassesRoot, InprocPath, null));
      Assert.Equal("Apartment", ValueOf(RegistryHive.ClassesRoot, InprocPath, "ThreadingModel"));
      Assert.Equal(Constants.COMPONENT_DISPLAY_NAME, ValueOf(RegistryHive.LocalMachine, CredentialProviderPath, null));
      Assert.Equal(Constants.COMPONENT_DISPLAY_NAME, ValueOf(RegistryHive.LocalMachine, PLAPProviderPath, null));
    }

    /// <summary>
    /// Each case leaves exactly one of the library and logs paths empty while the component name
    /// stays set, so the refusal comes from the empty path alone.
    /// </summary>
    [Theory]
    [InlineData("/opt/plap.so", "")]
    [InlineData("", "/var/log/plap")]
    public void InstallPLAP_WithEmptyPath_ReturnsFalseAndLeavesNoKey(string libraryPath, string logsFolderPath)
    {
      Assert.False(new PLAPInstaller(_registry).InstallPLAP(libraryPath, "Harmony SASE", logsFolderPath));

      AssertNoKeyLeft();
    }

    [Fact]
    public void InstallPLAP_WhenPLAPProvidersKeyCannotBeCreated_RollsBackAndReturnsFalse()
    {
      // Only a CreateSubKey call whose path equals the PLAP providers path returns null; the keys
      // written before that call must be deleted again.
      var failing = new FailingRegistry(_registry, Constants.PLAP_PROVIDERS_REG_PATH);

      Assert.False(new PLAPInstaller(failing).InstallPLAP("/opt/plap.so", "Harmony SASE", "/var/log/plap"));

      AssertNoKeyLeft();
    }

    [Fact]
    public void UninstallPLAP_RemovesTheThreeKeysAndKeepsTheProviderLists()
    {
      var installer = new PLAPInstaller(_registry);
      Assert.True(installer.InstallPLAP("/opt/plap.so", "Harmony SASE", "/var/log/plap"));

      installer.UninstallPLAP();

      AssertNoKeyLeft();
      // The parent lists exist after install because the registry started empty, so this shows
      // uninstall deletes only the CLSID keys beneath them.
      Assert.True(Exists(RegistryHive.LocalMachine, Constants.CREDENTIAL_PROVIDERS_REG_PATH));
      Assert.True(Exists(RegistryHive.LocalMachine, Constants.PLAP_PROVIDERS_REG_PATH));
    }

    [Fact]
    public void UninstallPLAP_WithNothingInstalled_DoesNotThrow()
    {
      // On an empty registry the keys are missing, and uninstall must tolerate that rather than
      // throw.
      new PLAPInstaller(_registry).UninstallPLAP();

      AssertNoKeyLeft();
    }

    /// <summary>
    /// Registry whose CreateSubKey fails (returns null) for one path, and otherwise hands on to the stand-in.
    /// </summary>
    private class FailingRegistry(IRegistryWrapper inner, string failingPath) : IRegistryWrapper
    {
      /// <summary>
      /// Matching is plain string equality on the path, and the hive is ignored; every other call
      /// goes on to the inner registry unchanged.
      /// </summary>
      public IRegistryKeyWrapper? CreateSubKey(RegistryHive hive, string subKeyPath) =>
        subKeyPath == failingPath ? null : inner.CreateSubKey(hive, subKeyPath);

      public IRegistryKeyWrapper? OpenSubKey(RegistryHive hive, string subKeyPath, bool writable) => inner.OpenSubKey(hive, subKeyPath, writable);

      public void DeleteSubKeyTree(RegistryHive hive, string subKeyPath, bool throwOnMissingSubKey) => inner.DeleteSubKeyTree(hive, subKeyPath, throwOnMissingSubKey);
    }
  }
}
