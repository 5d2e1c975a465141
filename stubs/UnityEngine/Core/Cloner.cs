// Stand-in for the Unity engine's serialization rules and Object.Instantiate copying (Unity engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// Which fields the engine serializes: public (or [SerializeField]) instance fields, not readonly, not
    /// [NonSerialized], of a serializable type (primitives, enums, strings, engine objects, [Serializable]
    /// plain types, 1-D arrays and List&lt;T&gt; of those). Stand-in types (this assembly) have all their fields
    /// of such types serialized, as the engine keeps their state.
    /// </summary>
    internal static class SerialRules
    {
        private static readonly Assembly s_standIn = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_serializable = new Dictionary<Type, bool>();
        private static readonly Dictionary<Type, bool> s_plainValue = new Dictionary<Type, bool>();

        private static bool IsCoreBase(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(Transform);

        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var cached)) return cached;
                var chain = new Stack<Type>();
                for (var t = type; t != null && !IsCoreBase(t) && t.Assembly != typeof(object).Assembly; t = t.BaseType) chain.Push(t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsInitOnly || (fi.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                        bool marked = fi.IsPublic || fi.IsDefined(typeof(SerializeField), false) || t.Assembly == s_standIn;
                        if (marked && IsSerializable(fi.FieldType)) list.Add(fi);
                    }
                return s_fields[type] = list.ToArray();
            }
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static bool IsSerializable(Type t)
        {
            lock (s_serializable)
            {
                if (s_serializable.TryGetValue(t, out var known)) return known;
                s_serializable[t] = false; // guards against recursion through the type itself
                bool ok;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) ok = t != typeof(IntPtr) && t != typeof(UIntPtr);
                else if (typeof(Object).IsAssignableFrom(t)) ok = true;
                else if (t.IsArray || IsList(t))
                {
                    var e = ElementType(t);
                    ok = (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && IsSerializable(e);
                }
                else if (t.IsInterface || t.IsAbstract || t.IsPointer || t.IsByRef || t.ContainsGenericParameters ||
                         typeof(Delegate).IsAssignableFrom(t)) ok = false;
                else if (t.Assembly == s_standIn) ok = true;
                else ok = (t.Attributes & TypeAttributes.Serializable) != 0 && t.Namespace?.StartsWith("System") != true && t.Assembly != typeof(object).Assembly;
                return s_serializable[t] = ok;
            }
        }

        // A struct made of primitives only: copied as is.
        private static bool IsPlainValue(Type t)
        {
            lock (s_plainValue)
            {
                if (s_plainValue.TryGetValue(t, out var known)) return known;
                bool ok = t.IsValueType;
                if (ok)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!fi.FieldType.IsPrimitive && !fi.FieldType.IsEnum) ok = false;
                return s_plainValue[t] = ok;
            }
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Deep copy of a serialized value; engine objects found in map are replaced by their copies.</summary>
        internal static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || t.IsPrimitive || t.IsEnum || t == typeof(string)) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            if (IsPlainValue(t)) return v;
            if (depth > 10) return t.IsValueType ? v : null;
            if (t.IsArray)
            {
                var src = (Array)v;
                var e = t.GetElementType();
                var dst = Array.CreateInstance(e, src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), e, map, depth + 1), i);
                return dst;
            }
            if (IsList(t))
            {
                var e = ElementType(t);
                var dst = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) dst.Add(CopyValue(item, e, map, depth + 1));
                return dst;
            }
            var copy = New(t);
            CopyFields(v, copy, map, depth);
            return copy;
        }

        /// <summary>
        /// The engine never leaves serialized fields of script types null: strings become "", arrays and lists
        /// empty, [Serializable] plain objects default instances (as on a freshly added component).
        /// </summary>
        internal static void FillDefaults(object obj, int depth)
        {
            if (depth > 10 || obj.GetType().Assembly == s_standIn) return;
            foreach (var fi in Fields(obj.GetType()))
            {
                var t = fi.FieldType;
                if (t.IsValueType)
                {
                    if (!t.IsPrimitive && !t.IsEnum && !IsPlainValue(t))
                    {
                        var boxed = fi.GetValue(obj);
                        FillDefaults(boxed, depth + 1);
                        fi.SetValue(obj, boxed);
                    }
                    continue;
                }
                if (fi.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t)) continue;
                object value;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t)) value = Activator.CreateInstance(t);
                else
                {
                    value = New(t);
                    FillDefaults(value, depth + 1);
                }
                fi.SetValue(obj, value);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var fi in Fields(src.GetType()))
                fi.SetValue(dst, CopyValue(fi.GetValue(src), fi.FieldType, map, depth + 1));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }

    /// <summary>Object.Instantiate: copies of objects, whole hierarchies and scriptable objects.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldSpace, position, rotation, new Dictionary<Object, Object>());
                case Component c:
                    var map = new Dictionary<Object, Object>();
                    CloneTree(c.m_gameObject, parent, worldSpace, position, rotation, map);
                    return map[c];
                case ScriptableObject so:
                    var copy = (ScriptableObject)SerialRules.New(so.GetType());
                    copy.m_name = so.m_name + "(Clone)";
                    SerialRules.CopyFields(so, copy, null, 0);
                    Engine.RegisterScriptable(copy);
                    return copy;
                default:
                    var other = original.ShallowCopy();
                    other.m_name = original.m_name + "(Clone)";
                    return other;
            }
        }

        private static GameObject CloneTree(GameObject src, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation,
            Dictionary<Object, Object> map)
        {
            Engine.BeginBuild();
            try
            {
                var root = CopyObjects(src, map);
                root.m_name = src.m_name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component sc) CopyComponent(sc, (Component)pair.Value, map);
                var t = root.m_transform;
                var st = src.m_transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent is null || worldSpace)
                {
                    Vector3 p = st.position;
                    Quaternion r = st.rotation;
                    t.SetParent(parent, false);
                    t.position = p;
                    t.rotation = r;
                }
                else t.SetParent(parent, false);
                Engine.Refresh(root);
                return root;
            }
            finally
            {
                Engine.EndBuild();
            }
        }

        private static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_name, src.m_transform.GetType(), false)
            {
                m_activeSelf = src.m_activeSelf, layer = src.layer, tag = src.tag
            };
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            foreach (var c in src.m_components)
                if (!(c is Transform) && !c.m_destroyed) map[c] = go.AddComponentRaw(c.GetType());
            foreach (var child in src.m_transform.m_children)
            {
                var copy = CopyObjects(child.m_gameObject, map);
                copy.m_transform.m_parent = go.m_transform;
                go.m_transform.m_children.Add(copy.m_transform);
            }
            return go;
        }

        private static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.m_localPosition = st.m_localPosition;
                dt.m_localRotation = st.m_localRotation;
                dt.m_localScale = st.m_localScale;
            }
            if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
            SerialRules.CopyFields(src, dst, map, 0);
        }
    }
}
