// Stand-in for UnityEngine's legacy input manager (Unity engine): the host sets what is held and
// the axis values; Input reads them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, E = 101, Q = 113, RightShift = 303, LeftShift = 304 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        /// <summary>Set by the host for the current frame.</summary>
        public static bool anyKeyDown { get; set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static void SetKey(KeyCode key, bool held) { if (held) Held.Add(key); else Held.Remove(key); }
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;
    }
}
