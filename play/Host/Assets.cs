// Host: the project's assets (sockets, data assets, mixers, placeholder art): one shared instance per
// type and name, made on first use and kept across scene loads, as asset files are; remade after EngineHost.Reset.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Play
{
    public static class Assets
    {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        static Assets() { EngineHost.Resetting += s_assets.Clear; }

        /// <summary>
        /// The asset of type T called name. On first use it is made (ScriptableObjects through
        /// CreateInstance, others through make or their empty constructor) and init fills its fields
        /// before its Awake runs. Make sockets before the managers that register in them.
        /// </summary>
        public static T Get<T>(string name = null, Action<T> init = null, Func<T> make = null) where T : Object
        {
            string key = typeof(T).FullName + "/" + name;
            if (s_assets.TryGetValue(key, out var found) && found != null) return (T)found;
            T asset = null;
            EngineHost.Build(() =>
            {
                asset = make != null ? make()
                    : typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? (T)(Object)ScriptableObject.CreateInstance(typeof(T))
                    : (T)Activator.CreateInstance(typeof(T), true);
                asset.name = name ?? typeof(T).Name;
                init?.Invoke(asset);
            });
            s_assets[key] = asset;
            return asset;
        }

        /// <summary>A blank placeholder sprite (no art in the repository).</summary>
        public static Sprite Sprite(string name) => Get<Sprite>(name, s => s.rect = new Rect(0f, 0f, 64f, 64f));

        /// <summary>A blank placeholder material.</summary>
        public static Material Material(string name) => Get(name, null, () => new Material((Shader)null));

        /// <summary>A silent clip of the given length.</summary>
        public static AudioClip Clip(string name, float length = 60f) => Get<AudioClip>(name, c => c.length = length);
    }
}
