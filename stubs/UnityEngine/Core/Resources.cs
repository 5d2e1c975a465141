// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): text assets read from a folder.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        private readonly string m_text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; }

        public string text => m_text;
        public override string ToString() => m_text;
    }

    /// <summary>Loads "name" as EngineHost.ResourcesDir/name(.txt|.json|.csv|.bytes|...); null when missing.</summary>
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        internal static void Reset() => s_loaded.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, System.Type type)
        {
            if (s_loaded.TryGetValue(path, out var cached) && cached) return cached;
            // Only text assets are loaded here, and any other requested type gives null; Unity
            // loads any asset type found under a Resources folder.
            if (!typeof(TextAsset).IsAssignableFrom(type) && type != typeof(Object)) return null;
            string file = null;
            var baseName = Path.Combine(EngineHost.ResourcesDir, path);
            foreach (var ext in new[] { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".md", "" })
                if (File.Exists(baseName + ext)) { file = baseName + ext; break; }
            if (file == null) return null;
            var asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            s_loaded[path] = asset;
            return asset;
        }
    }
}
