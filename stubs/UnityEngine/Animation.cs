// Stand-in for UnityEngine's animation (Unity engine): the Animator keeps its parameters and plays
// the states its RuntimeAnimatorController describes. A controller is what the host registers in place
// of the clips: states with a length and the state that follows, triggers that enter a state, and
// animation events (a message sent to the Animator's GameObject's scripts a set time into a state).
// Animators advance after LateUpdate (hooked in PhysicsWorld.Install) by Time.deltaTime x speed while
// enabled and active. Floats and integers are only kept; a bool drives a state only through a
// registered bool transition.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public int shortNameHash { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
    }

    /// <summary>
    /// What a scene set-up registers in place of an animator controller asset; shared by every Animator
    /// that uses it (instances of a template share their template's controller).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public float length = 1f;
            public string next;
            public readonly List<(float at, string message, object arg)> events = new List<(float, string, object)>();
        }

        internal readonly Dictionary<string, State> m_states = new Dictionary<string, State>();
        internal readonly Dictionary<string, string> m_transitions = new Dictionary<string, string>();
        internal readonly Dictionary<(int, bool), string> m_boolTransitions = new Dictionary<(int, bool), string>();

        /// <summary>The state an animator starts in (and returns to on Rebind); null for none.</summary>
        public string defaultState { get; set; }

        internal State Get(string state)
        {
            if (!m_states.TryGetValue(state, out var s)) m_states[state] = s = new State();
            return s;
        }

        /// <summary>A state lasting length seconds; when it ends the animator goes to next (null: it stays, time running on).</summary>
        public void AddState(string state, float length, string next = null)
        {
            var s = Get(state);
            s.length = length;
            s.next = next;
        }

        /// <summary>Setting this trigger enters state. A trigger with no transition enters the state of its own name if that is registered.</summary>
        public void AddTransition(string trigger, string state) => m_transitions[trigger] = state;

        /// <summary>Setting the bool parameter to value (from the other value) enters state.</summary>
        public void AddBoolTransition(string parameter, bool value, string state) => m_boolTransitions[(Animator.StringToHash(parameter), value)] = state;

        /// <summary>When state has run atSeconds, message (with arg when not null) goes to the animator's GameObject's scripts.</summary>
        public void AddEvent(string state, float atSeconds, string message, object arg = null)
        {
            var events = Get(state).events;
            int i = events.FindIndex(e => e.at > atSeconds);
            events.Insert(i < 0 ? events.Count : i, (atSeconds, message, arg));
        }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> s_animators = new List<Animator>();
        private static readonly RuntimeAnimatorController s_none = new RuntimeAnimatorController();

        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly List<string> _triggers = new List<string>();
        private readonly Dictionary<int, (string name, float time, int fired)> _states = new Dictionary<int, (string, float, int)>();
        private readonly HashSet<int> _fresh = new HashSet<int>();
        [System.NonSerialized] private bool _started;

        public Animator() => s_animators.Add(this);

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        // --- host registration (on this animator's controller, made when missing) --------------------

        private RuntimeAnimatorController Controller => runtimeAnimatorController ??= new RuntimeAnimatorController();

        public void RegisterState(string state, float length, string next = null) => Controller.AddState(state, length, next);

        /// <summary>The trigger enters state, which lasts length seconds and then goes to next (null: stays).</summary>
        public void RegisterTransition(string trigger, string state, float length = 1f, string next = null)
        {
            Controller.AddTransition(trigger, state);
            Controller.AddState(state, length, next);
        }

        /// <summary>Setting the bool parameter to value enters state, which lasts length seconds and then goes to next (null: stays).</summary>
        public void RegisterBoolTransition(string parameter, bool value, string state, float length = 1f, string next = null)
        {
            Controller.AddBoolTransition(parameter, value, state);
            Controller.AddState(state, length, next);
        }

        /// <summary>
        /// An animation event at atSeconds into the state stateOrTrigger (a trigger name with no
        /// transition of its own names the state it enters).
        /// </summary>
        public void RegisterEvent(string stateOrTrigger, float atSeconds, string message, object arg = null) =>
            Controller.AddEvent(stateOrTrigger, atSeconds, message, arg);

        // --- parameters ---------------------------------------------------------------------------

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value)
        {
            if (GetBool(id) != value && runtimeAnimatorController != null && runtimeAnimatorController.m_boolTransitions.TryGetValue((id, value), out var state))
            {
                Enter(0, state, 0f);
                _fresh.Add(0);
            }
            _bools[id] = value;
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;

        /// <summary>Set until the next animator update consumes it by entering a state (kept while nothing takes it).</summary>
        public void SetTrigger(string name)
        {
            if (!_triggers.Contains(name)) _triggers.Add(name);
        }

        public void ResetTrigger(string name) => _triggers.Remove(name);

        // --- states ---------------------------------------------------------------------------------

        /// <summary>Enters the state at once, normalizedTime into it.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            float length = runtimeAnimatorController != null && runtimeAnimatorController.m_states.TryGetValue(stateName, out var s) ? s.length : 1f;
            Enter(layer < 0 ? 0 : layer, stateName, normalizedTime * length);
            _fresh.Add(layer < 0 ? 0 : layer);
        }

        /// <summary>The current state's name hash and time; length 1 when the state is not registered.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!_states.TryGetValue(layerIndex, out var st)) return default;
            float length = runtimeAnimatorController != null && runtimeAnimatorController.m_states.TryGetValue(st.name, out var s) ? s.length : 1f;
            int hash = StringToHash(st.name);
            return new AnimatorStateInfo { fullPathHash = hash, shortNameHash = hash, length = length, normalizedTime = length > 0f ? st.time / length : 1f };
        }

        /// <summary>Back to the default state with parameters cleared.</summary>
        public void Rebind()
        {
            _bools.Clear(); _floats.Clear(); _ints.Clear(); _triggers.Clear(); _states.Clear(); _fresh.Clear();
            _started = false;
        }

        private void Enter(int layer, string state, float time)
        {
            int fired = 0;
            if (runtimeAnimatorController != null && runtimeAnimatorController.m_states.TryGetValue(state, out var s))
                foreach (var e in s.events)
                    if (e.at < time) fired++;
            _states[layer] = (state, time, fired);
        }

        /// <summary>
        /// Takes the set triggers, then advances the states by deltaTime (a state entered since the last
        /// update starts from its entry time), firing the events due and following nexts.
        /// </summary>
        public void Update(float deltaTime)
        {
            var ctrl = runtimeAnimatorController ?? s_none;
            if (!_started)
            {
                _started = true;
                if (!_states.ContainsKey(0) && ctrl.defaultState != null) Enter(0, ctrl.defaultState, 0f);
            }
            foreach (var trigger in _triggers.ToArray())
            {
                string state = ctrl.m_transitions.TryGetValue(trigger, out var to) ? to : ctrl.m_states.ContainsKey(trigger) ? trigger : null;
                if (state == null) continue;
                _triggers.Remove(trigger);
                Enter(0, state, 0f);
                _fresh.Add(0);
            }
            foreach (int layer in new List<int>(_states.Keys))
            {
                var (name, time, fired) = _states[layer];
                if (!_fresh.Remove(layer)) time += deltaTime;
                for (int guard = 0; guard < 8; guard++)
                {
                    _states[layer] = (name, time, fired);
                    if (!ctrl.m_states.TryGetValue(name, out var s)) break;
                    while (fired < s.events.Count && s.events[fired].at <= time + 1e-4f)
                    {
                        var e = s.events[fired++];
                        _states[layer] = (name, time, fired);
                        EngineHost.SendMessage(gameObject, e.message, e.arg == null ? new object[0] : new[] { e.arg });
                        if (!_states.TryGetValue(layer, out var now) || now.name != name || now.fired != fired) goto nextLayer;
                    }
                    if (s.next == null || time < s.length - 1e-4f) break;
                    time = Mathf.Max(0f, time - s.length);
                    name = s.next;
                    Enter(layer, name, 0f);
                    fired = _states[layer].fired;
                }
                nextLayer: ;
            }
        }

        internal static void UpdateAll()
        {
            s_animators.RemoveAll(a => a.m_destroyed);
            foreach (var a in s_animators.ToArray())
                if (a.enabled && PhysicsWorld.Live(a)) a.Update(Time.deltaTime * a.speed);
        }

        internal static void ResetAll() => s_animators.Clear();
    }

    /// <summary>A clip of the given length; it holds no curves, so sampling moves nothing.</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Piecewise-linear through its keys (tangents are not kept).</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
                }
            return keys[keys.Length - 1].value;
        }
    }
}
