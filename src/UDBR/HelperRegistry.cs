/*
 * Registry helpers that open a key from a full path starting with a hive name, then read value
 * names, kinds, values or subkey names from it. OpenKey splits off the hive, maps its name
 * case-insensitively to a RegistryHive and opens the rest under the default view; an unknown hive
 * gives null. The list readers go through ReadKey, which turns a missing key or an exception into
 * a null result and an error text. The instance properties describe a key or value to collect and
 * the names to skip below it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UDBR
{
    /// <summary>
    /// A registry key or value to collect, with what to leave out below it, and the registry helpers
    /// of the collection. Paths are full, such as HKEY_CURRENT_USER\Software\Name.
    /// </summary>
    public class HelperRegistry
    {
        public string RegKey { get; set; }

        public string RegName { get; set; }

        public object RegValue { get; set; }

        public string[] StopKeys { get; set; }

        public string[] StopKeyNames { get; set; }

        public string[] StopNames { get; set; }

        public RegistryValueKind[] StopKinds { get; set; }

        public bool IsStopThisOnly { get; set; }

        public static RegistryValueKind GetNameValueKindByPath(string path, string name)
        {
            using (var key = OpenKey(path))
            {
                // Checking GetValueNames first makes a missing value give Unknown instead of the
                // exception GetValueKind raises for it; a missing key gives Unknown as well.
                return key == null || !key.GetValueNames().Contains(name) ? RegistryValueKind.Unknown : key.GetValueKind(name);
            }
        }

        public static object GetNameValueByPath(string path, string name)
        {
            using (var key = OpenKey(path))
            {
                // A missing key and a missing value both give null.
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Every value of the key; null and the error when the key can't be opened
        /// </summary>
        public static List<HelperRegistry> GetAllValuesByPath(string path, out string error)
        {
            // ToList runs inside ReadKey while the key is still open; a deferred query would read
            // from the key after its using block has disposed it.
            return ReadKey(path, key => key.GetValueNames().Select(n => new HelperRegistry
            {
                RegKey = path,
                RegName = n,
                RegValue = key.GetValue(n),
            }).ToList(), out error);
        }

        /// <summary>
        /// Names of the subkeys; null and the error when the key can't be opened
        /// </summary>
        public static string[] GetAllSubPathsByPath(string path, out string error)
        {
            return ReadKey(path, key => key.GetSubKeyNames(), out error);
        }

        /// <summary>
        /// Returns read's result, or null with error set: a not-found text when OpenKey gives null
        /// (unknown hive or absent subkey), otherwise the exception's message, such as for denied
        /// access.
        /// </summary>
        private static T ReadKey<T>(string path, Func<RegistryKey, T> read, out string error) where T : class
        {
            error = null;
            try
            {
                using (var key = OpenKey(path))
                {
                    if (key != null)
                    {
                        return read(key);
                    }
                }
                // Reached only when the key was null, since a found key returns from inside the
                // using block.
                error = string.Format("Registry key '{0}' not found", path);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return null;
        }

        private static RegistryKey OpenKey(string path)
        {
            // Splits into at most two parts: HKEY_CURRENT_USER\Software\X gives HKEY_CURRENT_USER
            // and Software\X, while a bare hive name gives one part and opens the hive's root.
            var parts = path.Split(new[] { '\\' }, 2);
            RegistryHive hive;
            switch (parts[0].ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER": hive = RegistryHive.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": hive = RegistryHive.LocalMachine; break;
                case "HKEY_CLASSES_ROOT": hive = RegistryHive.ClassesRoot; break;
                case "HKEY_USERS": hive = RegistryHive.Users; break;
                case "HKEY_CURRENT_CONFIG": hive = RegistryHive.CurrentConfig; break;
                default: return null;
            }
            var root = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            // OpenSubKey opens read-only and returns null when the subkey does not exist.
            return parts.Length == 1 ? root : root.OpenSubKey(parts[1]);
        }
    }
}
