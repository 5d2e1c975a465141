// Stand-in for UnityEngine.PlayerPrefs (Unity engine): typed key/value settings kept in a file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Settings in Application.persistentDataPath/playerprefs.json, read on first use and written on every
    /// Set/Delete/Save. A value read with another type than it was stored with gives the default.
    /// </summary>
    public static partial class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private static Dictionary<string, Entry> s_entries;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, Entry> Entries
        {
            get
            {
                if (s_entries != null) return s_entries;
                s_entries = new Dictionary<string, Entry>();
                if (File.Exists(FilePath))
                {
                    try { s_entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) ?? s_entries; }
                    catch (JsonException) { Debug.LogWarning("PlayerPrefs file is damaged; starting empty."); }
                }
                return s_entries;
            }
        }

        internal static void ForgetCache() { s_entries = null; }

        private static void Set(string key, string type, string value)
        {
            Entries[key] = new Entry { Type = type, Value = value };
            // Every Set writes the whole settings file to disk at once, whereas Unity keeps
            // changes in memory until Save is called or the application quits.
            Save();
        }

        private static string Get(string key, string type) =>
            Entries.TryGetValue(key, out var e) && e.Type == type ? e.Value : null;

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Get(key, "int") is string s ? int.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) =>
            Get(key, "float") is string s ? float.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;

        public static bool HasKey(string key) => Entries.ContainsKey(key);

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Entries, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
