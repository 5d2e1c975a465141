// Stand-in for the Unity engine's player loop (Unity engine): object registry, lifecycle messages,
// frame phases, coroutines, deferred destruction and scene loading. Driven by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Engine
    {
        /// <summary>The lifecycle messages a script type answers (null when it has none).</summary>
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        }

        private enum Phase { Fixed, Update, EndOfFrame }

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_delayedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly List<Object> s_pendingActivation = new List<Object>();
        private static readonly List<KeyValuePair<int, AsyncOperation>> s_loadRequests = new List<KeyValuePair<int, AsyncOperation>>();
        private static readonly Dictionary<Type, Messages> s_messageCache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        private static int s_buildDepth;
        private static double s_fixedAccumulator;
        private static double s_time, s_unscaledTime, s_fixedTime;
        internal static int s_activeScene = -1;
        private static bool s_inFrame;

        // --- registry ------------------------------------------------------------------------------

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static void RegisterScriptable(ScriptableObject so)
        {
            s_scriptables.Add(so);
            ActivateScriptable(so);
        }

        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && !go.IsAsset && (includeInactive || go.activeInHierarchy)) yield return go;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
                foreach (var go in SceneObjects(includeInactive))
                {
                    if (type.IsInstanceOfType(go)) yield return go;
                    foreach (var c in go.m_components.ToArray())
                        if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface)
                foreach (var so in s_scriptables.ToArray())
                    if (!so.m_destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // --- messages ---------------------------------------------------------------------------------

        internal static Messages MessagesOf(Type type)
        {
            if (s_messageCache.TryGetValue(type, out var m)) return m;
            m = new Messages
            {
                Awake = Method(type, "Awake", 0), OnEnable = Method(type, "OnEnable", 0), Start = Method(type, "Start", 0),
                Update = Method(type, "Update", 0), FixedUpdate = Method(type, "FixedUpdate", 0),
                LateUpdate = Method(type, "LateUpdate", 0), OnDisable = Method(type, "OnDisable", 0),
                OnDestroy = Method(type, "OnDestroy", 0),
            };
            s_messageCache[type] = m;
            return m;
        }

        /// <summary>The instance method called name with argCount parameters (or none) on the type or its bases.</summary>
        internal static MethodInfo Method(Type type, string name, int argCount)
        {
            if (!s_methodCache.TryGetValue((type, name), out var found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && !mi.IsAbstract && !mi.ContainsGenericParameters && !list.Exists(x => x.GetBaseDefinition() == mi.GetBaseDefinition()))
                            list.Add(mi);
                found = list.ToArray();
                s_methodCache[(type, name)] = found;
            }
            foreach (var mi in found) if (mi.GetParameters().Length == argCount) return mi;
            foreach (var mi in found) if (mi.GetParameters().Length == 0) return mi;
            return null;
        }

        /// <summary>Calls a message; an exception is logged like the engine does and the loop goes on.</summary>
        internal static object Invoke(Object target, MethodInfo mi, object[] args = null)
        {
            if (mi == null) return null;
            try
            {
                return mi.Invoke(target, mi.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        /// <summary>Sends a message to every (awake) script on the object, disabled ones included.</summary>
        internal static void SendMessage(GameObject go, string message, object[] args)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed)
                    Invoke(mb, Method(mb.GetType(), message, args?.Length ?? 0), args);
        }

        // --- lifecycle ---------------------------------------------------------------------------------

        internal static void BeginBuild() => s_buildDepth++;

        internal static void EndBuild()
        {
            if (--s_buildDepth > 0) return;
            s_buildDepth = 0;
            var list = s_pendingActivation.ToArray();
            s_pendingActivation.Clear();
            foreach (var o in list)
            {
                if (o is MonoBehaviour mb) Activate(mb);
                else if (o is ScriptableObject so) ActivateScriptable(so);
            }
        }

        /// <summary>Brings the lifecycle of the object and its children in line with activeInHierarchy.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go is null || go.m_destroyed) return;
            bool now = !go.m_dying && go.activeInHierarchy && !go.IsAsset;
            if (now != go.m_live)
            {
                go.m_live = now;
                foreach (var c in go.m_components.ToArray())
                {
                    if (go.m_live != now) break;
                    if (now) Activate(c);
                    else if (c is MonoBehaviour mb)
                    {
                        CallDisable(mb);
                        StopCoroutinesOf(mb);
                    }
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray()) Refresh(child.m_gameObject);
        }

        /// <summary>Awake (once, when its object is active) then OnEnable (when enabled) for a script.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (s_buildDepth > 0)
            {
                s_pendingActivation.Add(mb);
                return;
            }
            var go = mb.m_gameObject;
            if (!go.m_live) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                mb.m_messages = MessagesOf(mb.GetType());
                s_behaviours.Add(mb);
                Invoke(mb, mb.m_messages.Awake);
                if (mb.m_destroyed || !go.m_live) return;
            }
            if (mb.m_enabled && !mb.m_enableCalled)
            {
                mb.m_enableCalled = true;
                Invoke(mb, mb.m_messages.OnEnable);
            }
        }

        internal static void CallDisable(MonoBehaviour mb)
        {
            if (!mb.m_enableCalled) return;
            mb.m_enableCalled = false;
            Invoke(mb, mb.m_messages.OnDisable);
        }

        private static void ActivateScriptable(ScriptableObject so)
        {
            if (s_buildDepth > 0)
            {
                s_pendingActivation.Add(so);
                return;
            }
            if (so.m_awoken || so.m_destroyed) return;
            so.m_awoken = true;
            var m = MessagesOf(so.GetType());
            Invoke(so, m.Awake);
            Invoke(so, m.OnEnable);
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in s_behaviours.ToArray())
                {
                    if (mb.m_destroyed || !mb.m_enableCalled || mb.m_started) continue;
                    mb.m_started = true;
                    any = true;
                    if (Invoke(mb, mb.m_messages.Start) is IEnumerator routine && mb.m_gameObject.m_live)
                        StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        private static void Broadcast(Func<Messages, MethodInfo> pick)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_enableCalled && mb.m_started)
                {
                    var mi = pick(mb.m_messages);
                    if (mi != null) Invoke(mb, mi);
                }
        }

        // --- destruction ----------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go && go.IsAsset || obj is Component c && c.m_gameObject.IsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (t > 0f) s_delayedDestroy.Add(new KeyValuePair<Object, double>(obj, s_time + t));
            else if (!obj.m_destroyPending)
            {
                obj.m_destroyPending = true;
                s_pendingDestroy.Add(obj);
            }
        }

        /// <summary>Destroys at once: OnDisable then OnDestroy on every script (children included).</summary>
        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        CallDisable(mb);
                        StopCoroutinesOf(mb);
                        if (mb.m_awoken) Invoke(mb, mb.m_messages.OnDestroy);
                    }
                    c.m_destroyed = true;
                    c.m_gameObject.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    if (so.m_awoken)
                    {
                        var m = MessagesOf(so.GetType());
                        Invoke(so, m.OnDisable);
                        Invoke(so, m.OnDestroy);
                    }
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_dying) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) g.m_dying = true;
            Refresh(go);
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken) Invoke(mb, mb.m_messages.OnDestroy);
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            go.m_transform.m_parent = null;
            foreach (var g in all)
            {
                g.m_destroyed = true;
                foreach (var c in g.m_components) c.m_destroyed = true;
                s_objects.Remove(g);
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.m_transform.m_children) Collect(child.m_gameObject, all);
        }

        private static void ProcessDestroys()
        {
            for (int i = 0; i < s_delayedDestroy.Count; i++)
                if (s_delayedDestroy[i].Value <= s_time + 1e-6)
                {
                    ScheduleDestroy(s_delayedDestroy[i].Key, 0f);
                    s_delayedDestroy.RemoveAt(i--);
                }
            while (s_pendingDestroy.Count > 0)
            {
                var list = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
        }

        // --- coroutines -------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c) => c.m_done = true;

        internal static List<Coroutine> CoroutinesOf(MonoBehaviour mb) => s_coroutines.FindAll(c => c.m_owner == (object)mb && !c.m_done);

        private static void StopCoroutinesOf(MonoBehaviour mb)
        {
            foreach (var c in s_coroutines)
                if (ReferenceEquals(c.m_owner, mb)) c.m_done = true;
        }

        /// <summary>Runs the routine to its next yield; yielded enumerators run nested, at once.</summary>
        private static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_owner);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_wait = y;
                c.m_waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_resumeTime = (float)(s_time + w.m_Seconds);
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            foreach (var w in s_coroutines.ToArray())
                if (!w.m_done && ReferenceEquals(w.m_wait, c) && w.m_owner.m_gameObject.m_live)
                {
                    w.m_wait = null;
                    Advance(w);
                }
        }

        private static bool Ready(Coroutine c, Phase phase)
        {
            // Every case needs Phase.Update, so a yielded WaitForFixedUpdate or WaitForEndOfFrame
            // takes the default case and resumes after Update on a later frame. Unity resumes
            // these after FixedUpdate and at the end of the frame. The Fixed and EndOfFrame passes
            // therefore only end coroutines whose owners are gone.
            switch (c.m_wait)
            {
                case Coroutine other: return phase == Phase.Update && other.m_done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone && c.m_waitFrame < Time.frameCount;
                case WaitForSeconds _: return phase == Phase.Update && c.m_waitFrame < Time.frameCount && s_time + 1e-5 >= c.m_resumeTime;
                default: return phase == Phase.Update && c.m_waitFrame < Time.frameCount;
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                var owner = c.m_owner;
                if (owner.m_destroyed || !owner.m_gameObject.m_live)
                {
                    c.m_done = true;
                    continue;
                }
                if (Ready(c, phase)) Advance(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // --- scenes ------------------------------------------------------------------------------------

        internal static void RequestSceneLoad(int index, AsyncOperation op)
        {
            if (op == null) op = new AsyncOperation { m_framesLeft = 0 };
            s_loadRequests.Add(new KeyValuePair<int, AsyncOperation>(index, op));
        }

        private static void AdvanceSceneLoads()
        {
            foreach (var r in s_loadRequests)
                if (r.Value.m_framesLeft > 0)
                {
                    r.Value.m_framesLeft--;
                    r.Value.progress = 0.9f * (3 - r.Value.m_framesLeft) / 3f;
                }
        }

        private static void FinishSceneLoads()
        {
            if (s_loadRequests.Count == 0) return;
            var r = s_loadRequests[0];
            if (r.Value.m_framesLeft > 0 || !r.Value.allowSceneActivation) return;
            s_loadRequests.RemoveAt(0);
            LoadScene(r.Key);
            r.Value.Finish();
        }

        /// <summary>Destroys every scene object not kept by DontDestroyOnLoad, then builds scene index.</summary>
        internal static void LoadScene(int index)
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent is null && !go.m_asset && !go.m_dontDestroy)
                    DestroyGameObject(go);
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            s_activeScene = index;
            BeginBuild();
            try
            {
                EngineHost.SceneSetup?.Invoke(index);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndBuild();
            }
        }

        // --- frame ----------------------------------------------------------------------------------

        /// <summary>One player-loop frame of dt real seconds.</summary>
        internal static void Frame(double dt)
        {
            if (s_inFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame.");
            s_inFrame = true;
            try
            {
                Time.frameCount++;
                // deltaTime is dt times timeScale with no upper bound, unlike Unity, which clamps
                // it to Time.maximumDeltaTime.
                double scaled = dt * Time.timeScale;
                s_unscaledTime += dt;
                s_time += scaled;
                Time.s_unscaledDeltaTime = (float)dt;
                Time.s_unscaledTime = (float)s_unscaledTime;
                Time.s_deltaTime = (float)scaled;
                Time.s_time = (float)s_time;
                Hook(EngineHost.BeforeFrame);

                s_fixedAccumulator += scaled;
                // Nothing caps the fixed steps per frame here, so a long dt runs as many
                // FixedUpdate passes as the accumulator holds. Unity limits the time one frame can
                // add by Time.maximumDeltaTime.
                while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    s_fixedAccumulator -= Time.fixedDeltaTime;
                    s_fixedTime += Time.fixedDeltaTime;
                    Time.s_fixedTime = (float)s_fixedTime;
                    Time.s_inFixedStep = true;
                    try
                    {
                        RunStarts();
                        Broadcast(m => m.FixedUpdate);
                        Hook(EngineHost.FixedStep);
                        ResumeCoroutines(Phase.Fixed);
                    }
                    finally
                    {
                        Time.s_inFixedStep = false;
                    }
                }

                RunStarts();
                Broadcast(m => m.Update);
                ResumeCoroutines(Phase.Update);
                AdvanceSceneLoads();
                Broadcast(m => m.LateUpdate);
                Hook(EngineHost.AfterLateUpdate);
                ResumeCoroutines(Phase.EndOfFrame);
                ProcessDestroys();
                FinishSceneLoads();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        private static void Hook(Action hook)
        {
            if (hook == null) return;
            try
            {
                hook();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>OnApplicationQuit to every live script, then every scene object is destroyed.</summary>
        internal static void Shutdown()
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_gameObject.m_live) Invoke(mb, Method(mb.GetType(), "OnApplicationQuit", 0));
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent is null && !go.m_asset) DestroyGameObject(go);
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
        }

        internal static void Reset()
        {
            foreach (var go in s_objects)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components) c.m_destroyed = true;
            }
            foreach (var so in s_scriptables) so.m_destroyed = true;
            s_objects.Clear();
            s_scriptables.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_delayedDestroy.Clear();
            s_pendingActivation.Clear();
            s_loadRequests.Clear();
            s_buildDepth = 0;
            s_fixedAccumulator = s_time = s_unscaledTime = s_fixedTime = 0;
            s_activeScene = -1;
            s_inFrame = false;
            Time.Reset();
        }
    }
}
