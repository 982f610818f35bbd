using System.Collections.Generic;
using Microsoft.Win32;

namespace Everwood.Templates
{
    /// <summary>
    /// Reads the installer's data under HKEY_LOCAL_MACHINE.
    /// </summary>
    public interface IRegistryService
    {
        IDictionary<string, T> ReadRegistryKeyValues<T>(string keyPath);
    }

    public class RegistryService : IRegistryService
    {
        /// <summary>
        /// Value name to value of every value of type T under the key; empty when the key is missing.
        /// </summary>
        public IDictionary<string, T> ReadRegistryKeyValues<T>(string keyPath)
        {
            var result = new Dictionary<string, T>();
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key == null)
                    return result;
                foreach (var name in key.GetValueNames())
                {
                    var value = key.GetValue(name);
                    if (value is T)
                        result[name] = (T)value;
                }
            }
            return result;
        }
    }
}
