// Stand-in for UnityEngine.Object (Unity engine): identity, destroyed-aware equality, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextId;
        internal int m_id = ++s_nextId;
        internal string m_name = "";
        /// <summary>Set once the engine has destroyed the object; it then compares equal to null.</summary>
        internal bool m_destroyed;
        /// <summary>Set by Destroy until the object is destroyed at the end of the frame.</summary>
        internal bool m_destroyPending;

        public string name
        {
            get => this is Component c && !(c.m_gameObject is null) ? c.m_gameObject.m_name : m_name;
            set
            {
                if (this is Component c && !(c.m_gameObject is null)) c.m_gameObject.m_name = value;
                else m_name = value;
            }
        }

        public int GetInstanceID() => m_id;

        public override string ToString() => (m_destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        internal static bool IsAlive(Object o) => !(o is null) && !o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = !IsAlive(x), yn = !IsAlive(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !IsAlive(this);
        public override int GetHashCode() => m_id;

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            copy.m_destroyed = false;
            copy.m_destroyPending = false;
            return copy;
        }

        // --- Instantiate ---------------------------------------------------------------------

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        // --- Destroy ---------------------------------------------------------------------------

        /// <summary>Marks the object for destruction at the end of the current frame.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys the object at the end of the first frame at least t (scaled) seconds from now.</summary>
        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);

        /// <summary>Keeps the object's root GameObject (with everything under it) alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (go is null) return;
            // A child object or component here marks its root GameObject to be kept, so the whole
            // tree survives scene loads; Unity instead accepts only root GameObjects or components
            // on them, and for any other object it logs a warning and keeps nothing.
            go.transform.root.gameObject.m_dontDestroy = true;
        }

        // --- Find ------------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in Engine.FindAll(type, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindAll(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
    }
}
