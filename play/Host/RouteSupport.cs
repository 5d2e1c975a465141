// Host: general helpers for the route scenes. Fill gives the serialized references a scene file
// leaves to defaults (sockets, sounds, animators, UI texts and images, child objects, empty arrays,
// serializable classes), so only the values that matter are set by hand. Also: the Resources
// folder of the repository, and screen points of world positions (for the hand cursor).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Play
{
    public static class RouteSupport
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Points EngineHost.ResourcesDir at the repository's src/Resources (found from the working directory or the program's folder).</summary>
        public static void UseRepositoryResources()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR"))) return;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "src", "Resources");
                    if (Directory.Exists(candidate))
                    {
                        EngineHost.ResourcesDir = candidate;
                        return;
                    }
                }
        }

        /// <summary>Every socket asset of the game, fetched before any manager registers in it (a socket's Awake clears Instance).</summary>
        public static void FetchSockets()
        {
            var get = typeof(Assets).GetMethod(nameof(Assets.Get));
            foreach (var type in typeof(Bus.BusUnit).Assembly.GetTypes())
                if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type.Name.EndsWith("Socket"))
                    get.MakeGenericMethod(type).Invoke(null, new object[] { null, null, null });
        }

        /// <summary>
        /// Fills the null serialized references of every script under the roots. References to the
        /// project's own scripts are resolved on the same object, then under the same root, then
        /// among the scripts of all roots; engine parts (sounds, animators, texts, images, colliders,
        /// renderers, child objects) are made as children named after the field.
        /// </summary>
        public static void Fill(params GameObject[] roots)
        {
            s_leave.RemoveWhere(x => x.Item1 == null);
            var all = roots.Where(r => r != null).SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
            foreach (var root in roots.Where(r => r != null))
                foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
                    FillOne(c, root, all);
        }

        private static GameObject s_parts;
        private static readonly HashSet<(Object, string)> s_leave = new HashSet<(Object, string)>();

        /// <summary>Marks fields that Fill leaves empty (left unset in the scene, so the script takes its "absent" branch).</summary>
        public static T Leave<T>(T component, params string[] fields) where T : Object
        {
            foreach (var f in fields) s_leave.Add((component, f));
            return component;
        }

        private static void FillOne(MonoBehaviour c, GameObject root, List<Component> all)
        {
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (s_leave.Contains((c, f.Name))) continue;
                    var type = f.FieldType;
                    var value = f.GetValue(c);
                    if (value is Object o ? o != null : value != null) continue;
                    var made = Make(type, f.Name, c, root, all);
                    if (made != null) f.SetValue(c, made);
                }
        }

        /// <summary>Fills a data asset's null serialized strings, arrays, lists and serializable classes (as an asset file would).</summary>
        public static void FillAsset(ScriptableObject asset)
        {
            for (var t = asset.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || f.GetValue(asset) != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var type = f.FieldType;
                    object made = type == typeof(string) ? ""
                        : typeof(ScriptableObject).IsAssignableFrom(type) && type.Name.EndsWith("Socket")
                          ? typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(type).Invoke(null, new object[] { null, null, null })
                        : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                        : typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface ? null
                        : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type.GetCustomAttribute<SerializableAttribute>() != null
                          && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
                    if (made != null) f.SetValue(asset, made);
                }
        }

        private static object Make(Type type, string name, MonoBehaviour owner, GameObject root, List<Component> all)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.Name.EndsWith("Socket"))
                    return typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(type).Invoke(null, new object[] { null, null, null });
                if (type == typeof(InputActionReference)) return Inputs.Ref(ActionName(name), "<Keyboard>/f12");
                if (!type.IsAbstract && (type.Name.EndsWith("Strategy") || type.Name.EndsWith("Factory")))
                {
                    var asset = (ScriptableObject)typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(type).Invoke(null, new object[] { type.Name, null, null });
                    FillAsset(asset);
                    return asset;
                }
                return null;
            }
            if (type == typeof(Sprite)) return Assets.Sprite(name);
            if (type == typeof(Material)) return Assets.Material(name);
            if (type == typeof(AudioClip)) return Assets.Clip(name, 1f);
            if (type == typeof(AnimationClip)) return Assets.Get<AnimationClip>(name, c => c.length = 1f);
            if (type == typeof(UnityEngine.Audio.AudioMixer)) return Assets.Get<UnityEngine.Audio.AudioMixer>("Mixer");
            if (type == typeof(UnityEngine.Audio.AudioMixerSnapshot))
                return Assets.Get<UnityEngine.Audio.AudioMixerSnapshot>(name, s => s.audioMixer = Assets.Get<UnityEngine.Audio.AudioMixer>("Mixer"));
            if (type == typeof(GameObject))
            {
                // Panels and windows start hidden, as a scene keeps them until a script opens them.
                var go = Child(owner, name, false);
                if (new[] { "Panel", "Window", "Modal", "Tutorial", "Overlay" }.Any(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    go.SetActive(false);
                return go;
            }
            if (type == typeof(Transform)) return Child(owner, name, false).transform;
            if (type == typeof(RectTransform)) return Child(owner, name, true).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                var same = owner.GetComponent(type);
                if (same != null && same != owner) return same;
                if (type.Assembly == typeof(Bus.BusUnit).Assembly || type.IsAbstract && !IsEngineLeaf(type) || type.Namespace == "Cinemachine")
                {
                    var found = root.GetComponentsInChildren<Component>(true).FirstOrDefault(x => type.IsInstanceOfType(x) && x != owner)
                                ?? all.FirstOrDefault(x => type.IsInstanceOfType(x) && x != owner);
                    // A missing sound set (a script that only holds sounds) is made on a child.
                    if (found == null && !type.IsAbstract && type.Name.EndsWith("Sounds"))
                    {
                        var sounds = (MonoBehaviour)Child(owner, name, false).AddComponent(type);
                        FillOne(sounds, root, all);
                        return sounds;
                    }
                    return found;
                }
                var concrete = Concrete(type);
                if (concrete == null) return null;
                bool visual = typeof(Graphic).IsAssignableFrom(concrete) || typeof(Selectable).IsAssignableFrom(concrete);
                // Parts nobody sees (sounds, animators, particles) of scene scripts go under one "Parts" root, out of the screen view.
                if ((concrete == typeof(AudioSource) || concrete == typeof(Animator) || concrete.Name == "ParticleSystem") && !EngineHost.IsPrefab(root))
                {
                    if (s_parts == null) s_parts = new GameObject("Parts");
                    var part = new GameObject(owner.name + "." + char.ToUpperInvariant(name[0]) + name.Substring(1));
                    part.transform.SetParent(s_parts.transform, false);
                    return WithClip(part.AddComponent(concrete), name);
                }
                return WithClip(Child(owner, name, visual || owner.transform is RectTransform).AddComponent(concrete), name);
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType) return null;
            if (type.GetCustomAttribute<SerializableAttribute>() == null) return null;
            return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        }

        private static bool IsEngineLeaf(Type type) => type == typeof(Collider) || type == typeof(Renderer) || type == typeof(TMP_Text) || type == typeof(Graphic);

        private static Type Concrete(Type type)
        {
            if (type == typeof(TMP_Text)) return typeof(TextMeshProUGUI);
            if (type == typeof(Collider)) return typeof(BoxCollider);
            if (type == typeof(Renderer)) return typeof(MeshRenderer);
            if (type == typeof(Graphic)) return typeof(Image);
            return type.IsAbstract || type == typeof(Transform) || type == typeof(Rigidbody) ? null : type;
        }

        private static GameObject Child(Component owner, string name, bool ui)
        {
            var go = new GameObject(char.ToUpperInvariant(name[0]) + name.Substring(1));
            if (ui || owner.transform is RectTransform) go.AddComponent<RectTransform>();
            go.layer = owner.gameObject.layer;
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        private static string ActionName(string field)
        {
            foreach (var suffix in new[] { "Action", "Control" })
                if (field.EndsWith(suffix) && field.Length > suffix.Length) field = field.Substring(0, field.Length - suffix.Length);
            return char.ToUpperInvariant(field[0]) + field.Substring(1);
        }

        /// <summary>The screen pixel (y up) a camera shows a world point at (the inverse of Camera.ScreenPointToRay).</summary>
        public static Vector2 ScreenPoint(Camera camera, Vector3 world)
        {
            var t = camera.transform;
            var d = world - t.position;
            float z = Vector3.Dot(d, t.forward);
            if (z <= 0.0001f) z = 0.0001f;
            float halfHeight = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = Vector3.Dot(d, t.right) / z / (halfHeight * camera.aspect);
            float y = Vector3.Dot(d, t.up) / z / halfHeight;
            return new Vector2((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height);
        }

        /// <summary>A child object at a local position (with an optional layer).</summary>
        public static GameObject Node(string name, GameObject parent, Vector3 localPosition, int layer = -1)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.layer = layer >= 0 ? layer : parent != null ? parent.layer : 0;
            return go;
        }

        public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }
        /// <summary>A sound gets a blank clip named after its field (a source without a clip plays nothing).</summary>
        private static Component WithClip(Component c, string name)
        {
            if (c is AudioSource source && source.clip == null) source.clip = Assets.Clip(name, 1f);
            return c;
        }
    }
}

namespace Play
{
    /// <summary>
    /// A LocalizeStringEvent's persistent listener as a scene file holds it: the localized string goes
    /// into the text (kept on copies of a template, whose fields point at the copy's own parts).
    /// </summary>
    public class LocalizedTextBinding : MonoBehaviour
    {
        [SerializeField] private UnityEngine.Localization.Components.LocalizeStringEvent localizeEvent;
        [SerializeField] private TMP_Text text;

        private void Awake()
        {
            localizeEvent.OnUpdateString.AddListener(s => text.text = s);
            localizeEvent.RefreshString();
        }

        public static UnityEngine.Localization.Components.LocalizeStringEvent Add(TMP_Text text)
        {
            var e = text.gameObject.AddComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
            Fields.Set(text.gameObject.AddComponent<LocalizedTextBinding>(), ("localizeEvent", e), ("text", text));
            return e;
        }
    }
}
