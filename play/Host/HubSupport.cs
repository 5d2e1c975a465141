// Host: helpers for scenes with many plain references (the hub first): blank placeholders for the
// serialized engine references a set-up leaves unset, and pointing the player's view or hand cursor.
using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Play
{
    public static class Placeholders
    {
        private static readonly Assembly StandIn = typeof(GameObject).Assembly;

        /// <summary>
        /// Fills every serialized field of c that is still unset and refers to an engine object with a
        /// blank one named after the field: GameObjects (inactive) and engine components as children
        /// (UI ones under ui when given), sprites, materials, clips, mixer snapshots, and project
        /// sockets (the shared socket assets). Project components, input actions, numbers and arrays
        /// are left to the set-up. Returns c.
        /// </summary>
        public static T Fill<T>(T c, GameObject ui = null) where T : Component
        {
            for (var type = c.GetType(); type != null && type.Assembly != StandIn; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(c) is Object o && o != null) continue;
                    var value = Make(f.FieldType, f.Name, c.gameObject, ui);
                    if (value != null) f.SetValue(c, value);
                }
            return c;
        }

        private static Object Make(Type t, string name, GameObject owner, GameObject ui)
        {
            if (t == typeof(Sprite)) return Assets.Sprite(name);
            if (t == typeof(Material)) return Assets.Material(name);
            if (t == typeof(AudioClip)) return Assets.Clip(name);
            if (t == typeof(AudioMixer)) return Assets.Get<AudioMixer>("Mixer");
            if (t == typeof(AudioMixerSnapshot)) return Assets.Get<AudioMixerSnapshot>(name);
            if (typeof(ScriptableObject).IsAssignableFrom(t) && t.Name.EndsWith("Socket"))
                return (Object)typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(t).Invoke(null, new object[] { null, null, null });
            bool isUi = typeof(Graphic).IsAssignableFrom(t) || typeof(Selectable).IsAssignableFrom(t) || t == typeof(RectTransform)
                        || t == typeof(ScrollRect) || t == typeof(LocalizeStringEvent) || t == typeof(TMP_Text);
            var parent = isUi && ui != null ? ui : owner;
            if (t == typeof(GameObject)) return ui != null ? Ui.Node(name, ui, false) : Child(name, owner, owner.transform is RectTransform, false);
            if (!typeof(Component).IsAssignableFrom(t) || t.Assembly != StandIn && t != typeof(Outline)) return null;
            var go = Child(name, parent, isUi || parent.transform is RectTransform, true);
            if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            if (t == typeof(TMP_Text)) t = typeof(TextMeshProUGUI);
            else if (t == typeof(Collider)) t = typeof(BoxCollider);
            else if (t == typeof(Renderer)) t = typeof(MeshRenderer);
            var component = go.AddComponent(t);
            if (component is CinemachineVirtualCamera vcam) vcam.Priority = 0;
            if (component is AudioSource source) source.clip = Assets.Clip(name, 1f);
            if (component is LocalizeStringEvent e)
            {
                var text = go.AddComponent<TextMeshProUGUI>();
                e.OnUpdateString.AddListener(s => text.text = s);
            }
            return component;
        }

        private static GameObject Child(string name, GameObject parent, bool ui, bool active)
        {
            if (ui) return Ui.Node(name, parent, active);
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>A world object with a box collider on layer, at position, under parent.</summary>
        public static GameObject Box(string name, GameObject parent, Vector3 position, Vector3 size, int layer, bool trigger = false)
        {
            var go = new GameObject(name) { layer = layer };
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }
    }

    /// <summary>Where the player's camera looks and where the hand cursor points.</summary>
    public static class View
    {
        /// <summary>The screen point (pixels, y up) of world, seen from camera; null when behind it.</summary>
        public static Vector2? ScreenPoint(Camera camera, Vector3 world)
        {
            var local = camera.transform.InverseTransformDirection(world - camera.transform.position);
            if (local.z <= 0.01f) return null;
            float halfHeight = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = local.x / local.z / (halfHeight * camera.aspect), y = local.y / local.z / halfHeight;
            return new Vector2((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height);
        }

        /// <summary>Yaw (for the body) and pitch (for the head camera) that look from eye to target.</summary>
        public static (float yaw, float pitch) LookAngles(Vector3 eye, Vector3 target)
        {
            var d = target - eye;
            float yaw = (float)System.Math.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float pitch = -(float)System.Math.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
            return (yaw, pitch);
        }
    }
}
