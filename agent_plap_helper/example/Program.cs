// Installs the PLAP provider into the registry stand-in, prints what it wrote, then uninstalls it.
// Usage: dotnet run --project agent_plap_helper/example -- <libraryPath> <componentName> <logsFolderPath>
using agent_plap_helper.plap_installer;
using Microsoft.Win32;
using NLog;
using registry_stub;

// Exactly three arguments are needed, in the order they are passed to InstallPLAP below; any other
// count prints usage and exits with 2, kept apart from exit code 1 for a failed install.
if (args.Length != 3)
{
  Console.Error.WriteLine("Usage: <libraryPath> <componentName> <logsFolderPath>");
  return 2;
}

// Console logging at Debug and above is set up before the installer is built, so NLog output
// written during install and uninstall is shown.
LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteToConsole());

var registry = new InMemoryRegistry();
var installer = new PLAPInstaller(registry);
// These are the three per-CLSID keys an install creates; the same array is checked after a failed
// install and after uninstall.
var keys = new (RegistryHive Hive, string Path)[]
{
  (RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH),
  (RegistryHive.LocalMachine, $@"{Constants.CREDENTIAL_PROVIDERS_REG_PATH}\{Constants.AGENT_PLAP_CLSID}"),
  (RegistryHive.LocalMachine, $@"{Constants.PLAP_PROVIDERS_REG_PATH}\{Constants.AGENT_PLAP_CLSID}"),
};

bool installed = installer.InstallPLAP(args[0], args[1], args[2]);
Console.WriteLine($"InstallPLAP: {installed}");
if (!installed)
{
  // Counts which of the three keys still exist after a failed install, so a partial write shows as
  // a non-zero number.
  Console.WriteLine($"Keys left: {keys.Count(key => registry.OpenSubKey(key.Hive, key.Path, false) != null)}");
  return 1;
}

// Reads back what the installer wrote; a null value name selects the key's default value.
PrintValue(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, null);
PrintValue(RegistryHive.ClassesRoot, Constants.AGENT_PLAP_CLSID_REG_PATH, Constants.AGENT_PLAP_LOGS_PATH_VALUE_NAME);
PrintValue(RegistryHive.ClassesRoot, $@"{Constants.AGENT_PLAP_CLSID_REG_PATH}\{Constants.INPROC_SERVER32_SUBKEY}", null);
PrintValue(RegistryHive.ClassesRoot, $@"{Constants.AGENT_PLAP_CLSID_REG_PATH}\{Constants.INPROC_SERVER32_SUBKEY}", Constants.THREADING_MODEL_VALUE_NAME);
PrintValue(keys[1].Hive, keys[1].Path, null);
PrintValue(keys[2].Hive, keys[2].Path, null);

installer.UninstallPLAP();
foreach (var (hive, path) in keys)
{
  // "gone: True" means OpenSubKey returned null for that key after UninstallPLAP.
  Console.WriteLine($"{hive}\\{path} gone: {registry.OpenSubKey(hive, path, false) == null}");
}
return 0;

// Opens the key read-only; a missing key prints an empty value through ?., and a null name is
// shown as "(Default)" but passed on as null to read the default value.
void PrintValue(RegistryHive hive, string path, string? name)
{
  using var key = registry.OpenSubKey(hive, path, false);
  Console.WriteLine($"{hive}\\{path} [{name ?? "(Default)"}] = {key?.GetValue(name!)}");
}
