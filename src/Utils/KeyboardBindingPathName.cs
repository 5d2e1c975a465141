/*
 * Pairs a keyboard input binding path with its display name.
 */
using System;

namespace Utils
{
    [Serializable]
    public struct KeyboardBindingPathName
    {
        public string Path;
        public string Name;
    }
}
