// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject (Unity engine).
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        /// <summary>Turning a behaviour off calls OnDisable (its coroutines keep running); on calls OnEnable.</summary>
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !(m_gameObject is null) && m_gameObject.m_live)
                {
                    if (value) Engine.Activate(mb);
                    else Engine.CallDisable(mb);
                }
            }
        }

        public bool isActiveAndEnabled => m_enabled && !(m_gameObject is null) && m_gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_enableCalled;
        internal bool m_started;
        internal Engine.Messages m_messages;

        /// <summary>Runs the routine up to its first yield now, then resumes it frame by frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_gameObject is null || !m_gameObject.m_live || m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this) Engine.StopCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.CoroutinesOf(this)) Engine.StopCoroutine(c);
        }
    }

    public partial class ScriptableObject : Object
    {
        internal bool m_awoken;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Makes an asset-like instance (lives across scenes); Awake and OnEnable run on it.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type or one not derived from ScriptableObject throws here, from
            // Activator or the cast, where Unity's CreateInstance logs an error and returns null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_name = "";
            SerialRules.FillDefaults(so, 0);
            Engine.RegisterScriptable(so);
            return so;
        }
    }
}
