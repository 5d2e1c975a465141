// Stand-in for UnityEngine's legacy input manager (Unity engine): the host sets anyKeyDown for the
// frame; no key reads as held and every axis reads 0 (the host drives the Input System instead).
namespace UnityEngine
{
    public enum KeyCode { None = 0, E = 101, Q = 113, RightShift = 303, LeftShift = 304 }

    public static class Input
    {
        /// <summary>Set by the host for the current frame.</summary>
        public static bool anyKeyDown { get; set; }

        public static bool GetKey(KeyCode key) => false;
        public static float GetAxis(string axisName) => 0f;
    }
}
