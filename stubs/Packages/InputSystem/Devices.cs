// Stand-in for the Input System package's devices and controls (UnityEngine.InputSystem, .Controls,
// .XInput, .DualShock, .LowLevel). The host adds devices with InputSystem.AddDevice; the last added
// device of a kind is its `current`. Controls read their default value.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        /// <summary>"&lt;Layout&gt;/name", the form binding paths use.</summary>
        public virtual string path => "<" + device.layout + ">/" + name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue ReadValue() => default;
    }

    public class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>();

        protected InputDevice() { device = this; name = GetType().Name; }

        public string layout => GetType().Name;
        public override string path => "/" + name;

        /// <summary>The named control of this device, made on first use as type T.</summary>
        public T GetControl<T>(string controlName) where T : InputControl, new()
        {
            if (!_controls.TryGetValue(controlName, out var c))
                _controls[controlName] = c = new T { name = controlName, device = this };
            return (T)c;
        }

        /// <summary>A control named by a binding path; an unknown name becomes a key (keyboard) or a button.</summary>
        internal InputControl FindControl(string controlName) =>
            _controls.TryGetValue(controlName, out var c) ? c
            : this is Keyboard ? GetControl<KeyControl>(controlName) : GetControl<ButtonControl>(controlName);
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }
        public KeyControl upArrowKey => GetControl<KeyControl>("upArrow");
        public KeyControl downArrowKey => GetControl<KeyControl>("downArrow");
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; }
        protected Mouse() { GetControl<Vector2Control>("scroll"); }
        public Vector2Control scroll => GetControl<Vector2Control>("scroll");
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        protected Gamepad() { GetControl<StickControl>("rightStick"); }
        public StickControl rightStick => GetControl<StickControl>("rightStick");
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> Devices = new List<InputDevice>();

        /// <summary>Raised with the action (as object) when an action is enabled, disabled, started, performed or canceled.</summary>
        public static event Action<object, InputActionChange> onActionChange;

        // A new run of the program starts with no handlers: those of earlier scenes' objects are gone.
        static InputSystem() => EngineHost.Resetting += () => onActionChange = null;

        /// <summary>Host: connects a device of type T and makes it current.</summary>
        public static T AddDevice<T>() where T : InputDevice
        {
            var d = (T)Activator.CreateInstance(typeof(T), true);
            Devices.Add(d);
            if (d is Keyboard k) Keyboard.current = k;
            if (d is Mouse m) Mouse.current = m;
            if (d is Gamepad g) Gamepad.current = g;
            return d;
        }

        internal static void RaiseChange(InputAction action, InputActionChange change) => onActionChange?.Invoke(action, change);

        /// <summary>The control a binding path like "&lt;Keyboard&gt;/space" names on a connected device of that layout (or a subclass).</summary>
        internal static InputControl FindControl(string bindingPath)
        {
            if (string.IsNullOrEmpty(bindingPath) || bindingPath[0] != '<') return null;
            int close = bindingPath.IndexOf('>');
            if (close < 0 || close + 2 > bindingPath.Length) return null;
            string layout = bindingPath.Substring(1, close - 1), control = bindingPath.Substring(close + 2);
            foreach (var d in Devices)
                for (var t = d.GetType(); t != typeof(InputDevice); t = t.BaseType)
                    if (t.Name == layout) return d.FindControl(control);
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float> { }
    public class ButtonControl : AxisControl { public bool isPressed => ReadValue() >= 0.5f; }
    public class KeyControl : ButtonControl { }
    public class Vector2Control : InputControl<Vector2> { }
    public class StickControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
    public class DualSenseGamepadHID : DualShockGamepad { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>Imported by a script but nothing from it is used; the namespace only has to exist.</summary>
    public enum InputUpdateType { Dynamic = 1, Fixed = 2 }
}
