/*
 * Registers a COM in-process server under HKEY_CLASSES_ROOT, then lists its CLSID under the
 * Credential Providers and PLAP Providers keys in HKEY_LOCAL_MACHINE, and removes those entries
 * again. InstallPLAP runs the three register steps in that order. A failing step deletes the key
 * it was writing and rethrows, and InstallPLAP then calls UninstallPLAP to remove what earlier
 * steps wrote, so a failed install is reported as false. UninstallPLAP removes the entries in
 * reverse order and keeps going past any failure. Registry access goes through an
 * IRegistryWrapper, which the internal constructor lets callers replace.
 */
using System.Runtime.Versioning;
using agent_plap_helper.registry_wrapper;
using Microsoft.Win32;
using NLog;

namespace agent_plap_helper.plap_installer
{
  /// <summary>
  /// Interface for PLAP installation operations.
  /// </summary>
  [SupportedOSPlatform("windows")]
  public interface IPLAPInstaller
  {
    /// <summary>
    /// Installs the PLAP component (registers COM object, Credential Provider, and PLAP Provider).
    /// </summary>
    /// <param name="libraryPath">Path to the PLAP provider library</param>
    /// <param name="componentName">Component name for registry</param>
    /// <param name="logsFolderPath">Full path to the logs folder where PLAP will write its logs</param>
    /// <returns>True if installation succeeded, false otherwise</returns>
    bool InstallPLAP(string libraryPath, string componentName, string logsFolderPath);

    /// <summary>
    /// Uninstalls the PLAP component by removing all COM and registry entries.
    /// </summary>
    void UninstallPLAP();
  }

  /// <summary>
  /// Implementation of PLAP installation and registration operations.
  /// </summary>
  [SupportedOSPlatform("windows")]
  public class PLAPInstaller : IPLAPInstaller
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The registry calls in this class go through this wrapper; the public constructor supplies
    /// one backed by the real registry.
    /// </summary>
    private readonly IRegistryWrapper _registryWrapper;

    /// <summary>
    /// Initializes a new instance of the PLAPInstaller class.
    /// </summary>
    public PLAPInstaller() : this(new RegistryWrapper())
    {
    }

    /// <summary>
    /// Initializes a new instance of the PLAPInstaller class with a custom registry wrapper (for testing).
    /// </summary>
    /// <param name="registryWrapper">Registry wrapper implementation</param>
    internal PLAPInstaller(IRegistryWrapper registryWrapper)
    {
      // Null is rejected here so the methods below can use the wrapper without a null check.
      _registryWrapper = registryWrapper ?? throw new ArgumentNullException(nameof(registryWrapper));
    }

    /// <inheritdoc />
    public bool InstallPLAP(string libraryPath, string componentName, string logsFolderPath)
    {
      _logger.Info($"InstallPLAP: path={libraryPath}, componentName={componentName}");
      // Stays false unless all three register steps finish; the finally block logs whichever value
      // is returned.
      var result = false;
      try
      {
        // A throw here skips the later steps, and the step that threw has already removed its own
        // key before the catch below runs.
        RegisterComObject(libraryPath, logsFolderPath);
        RegisterCredentialProvider();
        RegisterPLAPProvider();
        _logger.Info("InstallPLAP: installation completed successfully");
        result = true;
      }
      catch (Exception e)
      {
        _logger.Error(e, "InstallPLAP: Failed to install PLAP, rolling back changes");
        // Removes all three entries, not only those written, which works because each unregister
        // step tolerates a missing key; e.g. if RegisterPLAPProvider throws, the COM class and
        // credential provider entries written earlier are deleted here and the method returns
        // false.
        UninstallPLAP();
      }
      finally
      {
        _logger.Info($"InstallPLAP: finished --> {result}");
      }
      return result;
    }

    /// <inheritdoc />
    public void UninstallPLAP()
    {
      _logger.Info("UninstallPLAP: Starting uninstallation");

      // Each removal has its own try so that a failure in one does not skip the rest.
      try
      {
        // Runs in reverse of install order, so the provider lists stop naming the CLSID before the
        // class key itself is deleted.
        UnregisterPLAPProvider();
      }
      catch (Exception e)
      {
        _logger.Error(e, "UninstallPLAP: Failed to unregister PLAP Provider");
      }

      try
      {
        UnregisterCredentialProvider();
      }
      catch (Exception e)
      {
        _logger.Error(e, "UninstallPLAP: Failed to unregister Credential Provider");
      }

      try
      {
        UnregisterComObject();
      }
      catch (Exception e)
      {
        _logger.Error(e, "UninstallPLAP: Failed to unregister COM object");
      }
    }

    /// <summary>
    /// Writes the class key with the display name as default value plus a LogsPath value, then its
    /// InprocServer32 subkey holding the library path as default value and the threading model.
    /// </summary>
    private void RegisterComObject(string libraryPath, string logsFolderPath)
    {
      _logger.Debug($"Registering COM object: CLSID={Constants.AGENT_PLAP_CLSID}, Path={libraryPath}");
      // Both paths are checked before any key is created, so an empty input throws without
      // touching the registry; the logs path is checked first.
      if (string.IsNullOrEmpty(logsFolderPath))
      {
        throw new ArgumentException("Logs folder path cannot be null or empty", nameof(logsFolderPath));
      }
      if (string.IsNullOrEmpty(libraryPath))
      {
        throw new ArgumentException("Library path cannot be null or empty", nameof(libraryPath));
      }

      IRegistryKeyWrapper? clsidKey = null;
      try
      {
        // Register CLSID\{972C149B-8B7E-41AD-A233-396837096381}
        clsidKey = _registryWrapper.CreateSubKey(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH);
        // A null result from the wrapper becomes an exception so that the catch below runs the
        // cleanup.
        if (clsidKey == null)
        {
          throw new InvalidOperationException($"Failed to create CLSID registry key for {Constants.AGENT_PLAP_CLSID}");
        }
        // A null name sets the key's default value.
        clsidKey.SetValue(null, Constants.COMPONENT_DISPLAY_NAME, RegistryValueKind.String);
        clsidKey.SetValue(Constants.AGENT_PLAP_LOGS_PATH_VALUE_NAME, logsFolderPath, RegistryValueKind.String);

        // The inner key is disposed when this block ends, including when SetValue throws.
        using (var inprocKey = clsidKey.CreateSubKey(Constants.INPROC_SERVER32_SUBKEY))
        {
          if (inprocKey == null)
          {
            throw new InvalidOperationException("Failed to create InprocServer32 registry key");
          }
          inprocKey.SetValue(null, libraryPath, RegistryValueKind.String);
          inprocKey.SetValue(Constants.THREADING_MODEL_VALUE_NAME, Constants.THREADING_MODEL, RegistryValueKind.String);
        }
        _logger.Debug("COM object registered successfully");
      }
      catch
      {
        _logger.Error("Failed to register COM object, cleaning up registry key");
        // The handle is closed before the tree is deleted and set to null so the finally block
        // does not dispose it again.
        clsidKey?.Dispose();
        clsidKey = null;
        try
        {
          // Deletes the class key together with any InprocServer32 subkey already written; false
          // means a key that was never created does not raise.
          _registryWrapper.DeleteSubKeyTree(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, false);
        }
        catch (Exception cleanupEx)
        {
          _logger.Warn(cleanupEx, "Failed to clean up CLSID registry key during rollback");
        }
        // Rethrows the original exception so InstallPLAP sees the failure and rolls back.
        throw;
      }
      finally
      {
        clsidKey?.Dispose();
      }
    }

    /// <summary>
    /// Deletes the class key and its subkeys in one call, which a plain subkey delete would refuse
    /// since InprocServer32 sits beneath it.
    /// </summary>
    private void UnregisterComObject()
    {
      _logger.Debug($"Unregistering COM object: CLSID={Constants.AGENT_PLAP_CLSID}");

      try
      {
        _registryWrapper.DeleteSubKeyTree(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, false);
        _logger.Debug("COM object unregistered successfully");
      }
      catch (Exception ex)
      {
        // Failures are logged as warnings and swallowed so UninstallPLAP continues with the
        // remaining steps.
        _logger.Warn(ex, "Failed to unregister COM object (may not exist)");
      }
    }

    /// <summary>
    /// Opens or creates the Credential Providers list key and adds a subkey named by the braced
    /// CLSID whose default value is the display name.
    /// </summary>
    private void RegisterCredentialProvider()
    {
      _logger.Debug("Registering Credential Provider");
      IRegistryKeyWrapper? credentialProviderKey = null;
      try
      {
        // Register Credential Provider
        credentialProviderKey = _registryWrapper.CreateSubKey(RegistryHive.LocalMachine, Constants.CREDENTIAL_PROVIDERS_REG_PATH);
        if (credentialProviderKey == null)
        {
          throw new InvalidOperationException("Failed to open Credential Providers registry key");
        }

        using (var providerKey = credentialProviderKey.CreateSubKey(Constants.AGENT_PLAP_CLSID))
        {
          if (providerKey == null)
          {
            throw new InvalidOperationException("Failed to create Credential Provider registry key");
          }
          providerKey.SetValue(null, Constants.COMPONENT_DISPLAY_NAME, RegistryValueKind.String);
        }
        _logger.Debug("Credential Provider registered successfully");
      }
      catch
      {
        _logger.Error("Failed to register Credential Provider, cleaning up registry key");
        credentialProviderKey?.Dispose();
        credentialProviderKey = null;
        try
        {
          // The list key handle was disposed above, so it is reopened writable; only the CLSID
          // subkey is deleted and the list key stays in place.
          using (var credentialProviderKeyToProvider = _registryWrapper.OpenSubKey(RegistryHive.LocalMachine, Constants.CREDENTIAL_PROVIDERS_REG_PATH, true))
          {
            // A null open result means the list key is missing and there is nothing to delete.
            credentialProviderKeyToProvider?.DeleteSubKey(Constants.AGENT_PLAP_CLSID, false);
          }
        }
        catch (Exception cleanupEx)
        {
          _logger.Warn(cleanupEx, "Failed to clean up Credential Provider registry key during rollback");
        }
        throw;
      }
      finally
      {
        credentialProviderKey?.Dispose();
      }
    }

    private void UnregisterCredentialProvider()
    {
      _logger.Debug("Unregistering Credential Provider");

      try
      {
        // Write access is needed for DeleteSubKey; a null result means the list key is absent and
        // the method ends without logging success.
        using var credentialProviderKeyToDelete = _registryWrapper.OpenSubKey(RegistryHive.LocalMachine, Constants.CREDENTIAL_PROVIDERS_REG_PATH, true);
        if (credentialProviderKeyToDelete != null)
        {
          // False makes a missing CLSID subkey a no-op, so uninstalling twice or after a partial
          // install does not throw.
          credentialProviderKeyToDelete.DeleteSubKey(Constants.AGENT_PLAP_CLSID, false);
          _logger.Debug("Credential Provider unregistered successfully");
        }
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Failed to unregister Credential Provider (may not exist)");
      }
    }

    /// <summary>
    /// Same steps and rollback as RegisterCredentialProvider, applied to the PLAP Providers list
    /// key.
    /// </summary>
    private void RegisterPLAPProvider()
    {
      _logger.Debug("Registering PLAP Provider");
      IRegistryKeyWrapper? plapProviderKey = null;
      try
      {
        // Register PLAP Provider
        plapProviderKey = _registryWrapper.CreateSubKey(RegistryHive.LocalMachine, Constants.PLAP_PROVIDERS_REG_PATH);
        if (plapProviderKey == null)
        {
          throw new InvalidOperationException("Failed to open PLAP Providers registry key");
        }

        using (var providerKey = plapProviderKey.CreateSubKey(Constants.AGENT_PLAP_CLSID))
        {
          if (providerKey == null)
          {
            throw new InvalidOperationException("Failed to create PLAP Provider registry key");
          }
          providerKey.SetValue(null, Constants.COMPONENT_DISPLAY_NAME, RegistryValueKind.String);
        }
        _logger.Debug("PLAP Provider registered successfully");
      }
      catch
      {
        _logger.Error("Failed to register PLAP Provider, cleaning up registry key");
        plapProviderKey?.Dispose();
        plapProviderKey = null;
        try
        {
          using (var plapProviderKeyToProvider = _registryWrapper.OpenSubKey(RegistryHive.LocalMachine, Constants.PLAP_PROVIDERS_REG_PATH, true))
          {
            plapProviderKeyToProvider?.DeleteSubKey(Constants.AGENT_PLAP_CLSID, false);
          }
        }
        catch (Exception cleanupEx)
        {
          _logger.Warn(cleanupEx, "Failed to clean up PLAP Provider registry key during rollback");
        }
        throw;
      }
      finally
      {
        plapProviderKey?.Dispose();
      }
    }

    /// <summary>
    /// Mirrors UnregisterCredentialProvider for the PLAP Providers list key.
    /// </summary>
    private void UnregisterPLAPProvider()
    {
      _logger.Debug("Unregistering PLAP Provider");

      try
      {
        using var plapProviderKeyToDelete = _registryWrapper.OpenSubKey(RegistryHive.LocalMachine, Constants.PLAP_PROVIDERS_REG_PATH, true);
        if (plapProviderKeyToDelete != null)
        {
          plapProviderKeyToDelete.DeleteSubKey(Constants.AGENT_PLAP_CLSID, false);
          _logger.Debug("PLAP Provider unregistered successfully");
        }
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Failed to unregister PLAP Provider (may not exist)");
      }
    }

    /// <summary>
    /// Builds a path under SOFTWARE from the component name, e.g. "MyComponent" gives
    /// SOFTWARE\MyComponent.
    /// </summary>
    private string GetSoftwareRegistryPathForApplication(string componentName)
    {
      return $"SOFTWARE\\{componentName}";
    }

  }
}
