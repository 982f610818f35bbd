using System;
using Microsoft.Win32;

namespace IdeBridge
{
    /// <summary>
    /// Install folders of the SDK and of the data layer, filled into the $rosdk$ and
    /// $dataabstract$ template settings. Each is the InstallDir of its product's HKLM key, the
    /// same pattern as the package's own "Everwood for .NET" key, or "" when it is not installed.
    /// </summary>
    internal static class PathConstants
    {
        public static string ROPath
        {
            get { return GetInstallDir(@"SOFTWARE\BranoMex\SDK for .NET"); }
        }

        public static string DAPath
        {
            get { return GetInstallDir(@"SOFTWARE\BranoMex\DataAbstract for .NET"); }
        }

        private static string GetInstallDir(string keyPath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                return key?.GetValue("InstallDir")?.ToString() ?? String.Empty;
        }
    }
}
