// Stand-in for UnityEngine.GameObject (Unity engine): components, activity, tags and layers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        /// <summary>Root of a template (prefab) outside the scene: no lifecycle, not found, survives loads.</summary>
        internal bool m_asset;
        internal bool m_dontDestroy;
        /// <summary>Whether the lifecycle currently sees this object as active (last notified state).</summary>
        internal bool m_live;
        /// <summary>Set while the object is being destroyed (its scripts get OnDisable/OnDestroy).</summary>
        internal bool m_dying;
        private string m_tag = "Untagged";

        /// <summary>
        /// Any integer is stored here as it is. Unity's layer property instead rejects values
        /// outside 0 to 31 with an error.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform), true) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool live)
        {
            m_name = name;
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
            if (live) Engine.Refresh(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;

        /// <summary>
        /// Any tag string is accepted, and CompareTag is a plain string comparison. Unity instead
        /// reports an error for a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_tag == tag;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; !(t is null); t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed && !(m_dying && !m_live); // torn down: inactive once its OnDisable pass has run
            }
        }

        /// <summary>True if this object belongs to a template (prefab) rather than to the scene.</summary>
        internal bool IsAsset => m_transform.root.m_gameObject.m_asset;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.Refresh(this);
        }

        // --- components ------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_transform)) return m_transform;
                return ReplaceTransform(componentType);
            }
            // No DisallowMultipleComponent check is made, so a second instance of such a type is
            // added. Unity refuses it.
            var c = AddComponentRaw(componentType);
            if (m_live) Engine.Activate(c);
            return c;
        }

        internal Component AddComponentRaw(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            SerialRules.FillDefaults(c, 0);
            m_components.Add(c);
            return c;
        }

        // A UI component needs a RectTransform in place of the plain Transform: keep place, parent and children.
        private Transform ReplaceTransform(Type type)
        {
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.m_localPosition = old.m_localPosition;
            t.m_localRotation = old.m_localRotation;
            t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (!(old.m_parent is null)) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var child in t.m_children) child.m_parent = t;
            old.m_children.Clear();
            old.m_destroyed = true;
            m_components[0] = t;
            m_transform = t;
            return t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components)
                if (!c.m_destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list, false);
            return list.ToArray();
        }

        private static bool CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.m_components)
                if (!c.m_destroyed && c is T t)
                {
                    list.Add(t);
                    if (firstOnly) return true;
                }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (CollectInChildren(child.m_gameObject, includeInactive, list, firstOnly)) return true;
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; !(t is null); t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                foreach (var c in t.m_gameObject.m_components)
                    if (!c.m_destroyed && c is T found) return found;
            }
            return default;
        }

        // --- finding -----------------------------------------------------------------------------

        /// <summary>First active scene object with this name ("a/b" paths go through children).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var go in Engine.SceneObjects(false))
            {
                if (go.m_name != parts[0]) continue;
                var t = go.m_transform;
                for (int i = 1; i < parts.Length && !(t is null); i++) t = t.Find(parts[i]);
                if (!(t is null) && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
            }
            return null;
        }
    }

    public partial class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
