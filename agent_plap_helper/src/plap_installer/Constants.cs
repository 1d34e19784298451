/*
 * Fixed registry paths, value names and values used to register and remove one in-process COM
 * class and to list its CLSID under both the credential provider and PLAP provider keys.
 */
namespace agent_plap_helper.plap_installer
{
    internal static class Constants
    {
        public const string AGENT_PLAP_CLSID = "{972C149B-8B7E-41AD-A233-396837096381}";

        public const string COMPONENT_DISPLAY_NAME = "Harmony SASE";

        /// <summary>
        /// Written as the InprocServer32 ThreadingModel value.
        /// </summary>
        public const string THREADING_MODEL = "Apartment";

        /// <summary>
        /// Relative to HKEY_CLASSES_ROOT; the class key is named by the braced CLSID string.
        /// </summary>
        public const string AGENT_PLAP_CLSID_REG_PATH = $@"CLSID\{AGENT_PLAP_CLSID}";

        public const string INPROC_SERVER32_SUBKEY = "InprocServer32";

        public const string THREADING_MODEL_VALUE_NAME = "ThreadingModel";

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; both provider lists below are subkeys of it.
        /// </summary>
        public const string AUTH_BASE_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication";

        public const string CREDENTIAL_PROVIDERS_REG_PATH = $@"{AUTH_BASE_REG_PATH}\Credential Providers";

        public const string PLAP_PROVIDERS_REG_PATH = $@"{AUTH_BASE_REG_PATH}\PLAP Providers";

        public const string AGENT_PLAP_LOGS_PATH_VALUE_NAME = "LogsPath";
    }
}
