using System.Collections.Generic;

namespace BranoMex.Everwood
{
    /// <summary>
    /// Reads and writes template settings and replacements.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Returns null when the key is missing.
        /// </summary>
        public static string GetValue(IDictionary<string, string> settings, string key)
        {
            string value;
            return settings != null && settings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Sets the value, adding the key when it is missing.
        /// </summary>
        public static void SetValue(IDictionary<string, string> settings, string key, string value)
        {
            settings[key] = value;
        }

        public static void SmartSet(this IDictionary<string, string> settings, string key, string value)
        {
            SetValue(settings, key, value);
        }
    }
}
