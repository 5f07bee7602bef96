// Stand-in for Xam.Plugins.Settings (Plugin.Settings, not served here): the app's settings, a
// key-value store kept for the life of the process.
using System.Collections.Generic;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static SettingsImplementation Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out object value) ? (T)value : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_values)
            {
                _values[key] = value;
                return true;
            }
        }
    }
}
