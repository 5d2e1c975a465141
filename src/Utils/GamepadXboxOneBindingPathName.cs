/*
 * Pairs an input binding path with a display name for one gamepad layout.
 */
using System;

namespace Utils
{
    [Serializable]
    public struct GamepadXboxOneBindingPathName
    {
        public string Path;
        public string Name;
    }
}
