// Stands in for Xamarin.Essentials.Preferences on Android: string values kept in one JSON file in
// the temp folder, so they survive a restart like the app's shared preferences.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static partial class Preferences
    {
        private static readonly string filePath = Path.Combine(Path.GetTempPath(), "android-standin-preferences.json");
        private static readonly object sync = new object();

        public static bool ContainsKey(string key)
        {
            lock (sync)
            {
                return Load().ContainsKey(key);
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        /// <summary>A null value removes the key, as Essentials does on Android.</summary>
        public static void Set(string key, string value)
        {
            lock (sync)
            {
                Dictionary<string, string> values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(filePath, JsonSerializer.Serialize(values));
            }
        }

        public static void Remove(string key)
        {
            Set(key, null);
        }

        // Read on every call, so the file is the one truth for every process that shares it.
        private static Dictionary<string, string> Load()
        {
            return File.Exists(filePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                : new Dictionary<string, string>();
        }
    }
}
