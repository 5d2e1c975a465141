// Stand-in for the Input System package (UnityEngine.InputSystem): actions, bindings, callback
// contexts and references. Nothing reads hardware: the host drives an action with SimulatePress /
// SimulateRelease / SetValue, which raise started/performed/canceled (and InputSystem.onActionChange)
// the way a button or a value control would.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputActionChange { ActionEnabled, ActionDisabled, ActionStarted, ActionPerformed, ActionCanceled }

    public struct InputBinding : IEquatable<InputBinding>
    {
        public string name { get; set; }
        public string path { get; set; }
        /// <summary>Control schemes the binding belongs to, separated by ';'.</summary>
        public string groups { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public bool Equals(InputBinding other) =>
            name == other.name && path == other.path && groups == other.groups && isComposite == other.isComposite && isPartOfComposite == other.isPartOfComposite;
        public override bool Equals(object obj) => obj is InputBinding b && Equals(b);
        public override int GetHashCode() => (path ?? "").GetHashCode();

        /// <summary>The label shown for the binding: the last segment of its path ("&lt;Keyboard&gt;/space" gives "space").</summary>
        internal string DisplayString => path == null ? "" : path.Substring(path.LastIndexOf('/') + 1);
    }

    public class InputAction
    {
        private readonly List<InputBinding> _bindings = new List<InputBinding>();
        private object _value;
        private int _performedFrame = -1;

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public IReadOnlyList<InputBinding> bindings => _bindings;

        /// <summary>Controls of the connected devices (InputSystem.devices) that the bindings name.</summary>
        public IReadOnlyList<InputControl> controls
        {
            get
            {
                var list = new List<InputControl>();
                foreach (var b in _bindings)
                {
                    if (b.isComposite) continue;
                    var c = InputSystem.FindControl(b.path);
                    if (c != null && !list.Contains(c)) list.Add(c);
                }
                return list;
            }
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public bool triggered => _performedFrame == Time.frameCount;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;

        public void Enable() { if (enabled) return; enabled = true; phase = InputActionPhase.Waiting; InputSystem.RaiseChange(this, InputActionChange.ActionEnabled); }

        public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
        public bool IsPressed() => enabled && inProgress;
        public bool WasPerformedThisFrame() => _performedFrame == Time.frameCount;

        public void AddBinding(string path, string groups = null, bool isComposite = false, bool isPartOfComposite = false, string name = null) =>
            _bindings.Add(new InputBinding { path = path, groups = groups ?? "", isComposite = isComposite, isPartOfComposite = isPartOfComposite, name = name });

        public int GetBindingIndexForControl(InputControl control) => _bindings.FindIndex(b => !b.isComposite && b.path == control.path);

        public string GetBindingDisplayString(int bindingIndex)
        {
            var b = _bindings[bindingIndex];
            if (!b.isComposite) return b.DisplayString;
            var parts = new List<string>();
            for (int i = bindingIndex + 1; i < _bindings.Count && _bindings[i].isPartOfComposite; i++) parts.Add(_bindings[i].DisplayString);
            return string.Join("/", parts);
        }

        /// <summary>All bindings' labels (a composite counts as one), joined with " | ".</summary>
        public string GetBindingDisplayString()
        {
            var parts = new List<string>();
            for (int i = 0; i < _bindings.Count; i++)
                if (!_bindings[i].isPartOfComposite) parts.Add(GetBindingDisplayString(i));
            return string.Join(" | ", parts);
        }

        // --- host driving -------------------------------------------------------------------

        /// <summary>
        /// Host: a button press (value 1): started then performed, if enabled. The control defaults
        /// to the first one the bindings resolve to on the connected devices (see controls).
        /// </summary>
        public void SimulatePress(InputControl control = null)
        {
            if (!enabled) return;
            _value = 1f;
            activeControl = control ?? DefaultControl();
            Raise(InputActionPhase.Started, started, InputActionChange.ActionStarted);
            Raise(InputActionPhase.Performed, performed, InputActionChange.ActionPerformed);
        }

        /// <summary>Host: the button goes up (value 0): canceled, if it was pressed.</summary>
        public void SimulateRelease()
        {
            _value = 0f;
            if (!enabled || !inProgress) return;
            Raise(InputActionPhase.Canceled, canceled, InputActionChange.ActionCanceled);
            phase = InputActionPhase.Waiting;
        }

        /// <summary>
        /// Host: a value control moves to `value` (e.g. a Vector2 or a float). Leaving the default
        /// value starts and performs the action, moving while actuated performs again, and going
        /// back to the default value cancels it.
        /// </summary>
        public void SetValue(object value, InputControl control = null)
        {
            _value = value;
            if (!enabled) return;
            activeControl = control ?? DefaultControl();
            bool actuated = value != null && !value.Equals(Activator.CreateInstance(value.GetType()));
            if (actuated)
            {
                if (!inProgress) Raise(InputActionPhase.Started, started, InputActionChange.ActionStarted);
                Raise(InputActionPhase.Performed, performed, InputActionChange.ActionPerformed);
            }
            else if (inProgress)
            {
                Raise(InputActionPhase.Canceled, canceled, InputActionChange.ActionCanceled);
                phase = InputActionPhase.Waiting;
            }
        }

        private InputControl DefaultControl()
        {
            var resolved = controls;
            return resolved.Count > 0 ? resolved[0] : activeControl;
        }

        private void Raise(InputActionPhase newPhase, Action<CallbackContext> handlers, InputActionChange change)
        {
            phase = newPhase;
            if (newPhase == InputActionPhase.Performed) _performedFrame = Time.frameCount;
            handlers?.Invoke(new CallbackContext(this, newPhase));
            InputSystem.RaiseChange(this, change);
        }

        public struct CallbackContext
        {
            private readonly InputActionPhase _phase;
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; _phase = phase; }

            public InputAction action { get; }
            public bool started => _phase == InputActionPhase.Started;
            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;
            public InputControl control => action?.activeControl;
            public TValue ReadValue<TValue>() where TValue : struct => action != null ? action.ReadValue<TValue>() : default;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            r.name = action?.name ?? "";
            return r;
        }
    }

    /// <summary>The player's input component: its control scheme and paired devices (set by the host).</summary>
    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; set; }
        public InputDevice[] devices { get; set; } = new InputDevice[0];
    }
}
