// Host: the project's input actions (its input asset) by name, bound to keyboard keys, and the
// PlayerInput "Invoke Unity Events" wiring of a scene.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Play
{
    public static class Inputs
    {
        private static readonly Dictionary<string, InputAction> s_actions = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, InputActionReference> s_refs = new Dictionary<string, InputActionReference>(StringComparer.OrdinalIgnoreCase);

        static Inputs()
        {
            EngineHost.Resetting += () =>
            {
                s_actions.Clear();
                s_refs.Clear();
            };
        }

        public static IEnumerable<string> Names => s_actions.Keys;

        /// <summary>Keyboard and mouse plugged in (the actions' controls resolve to them).</summary>
        public static void EnsureDevices()
        {
            if (Keyboard.current == null) InputSystem.AddDevice<Keyboard>();
            if (Mouse.current == null) InputSystem.AddDevice<Mouse>();
        }

        /// <summary>
        /// The action called name, made once with the given binding paths (default "&lt;Keyboard&gt;/name")
        /// and enabled, as the scene's PlayerInput enables its action map.
        /// </summary>
        public static InputAction Action(string name, params string[] bindings)
        {
            if (s_actions.TryGetValue(name, out var action)) return action;
            EnsureDevices();
            action = new InputAction(name);
            foreach (var path in bindings.Length > 0 ? bindings : new[] { "<Keyboard>/" + name.ToLowerInvariant() })
                action.AddBinding(path);
            action.Enable();
            return s_actions[name] = action;
        }

        /// <summary>The InputActionReference asset of the action (see Action).</summary>
        public static InputActionReference Ref(string name, params string[] bindings)
        {
            if (s_refs.TryGetValue(name, out var r) && r != null) return r;
            return s_refs[name] = InputActionReference.Create(Action(name, bindings));
        }

        public static InputAction Find(string name) => s_actions.TryGetValue(name, out var a) ? a : null;
    }

    /// <summary>
    /// A PlayerInput's "Invoke Unity Events": while enabled, each wired action calls its handlers on
    /// started, performed and canceled. Wire during the scene set-up (before it is enabled).
    /// </summary>
    public class PlayerInputEvents : MonoBehaviour
    {
        private readonly List<(InputAction action, Action<InputAction.CallbackContext> handler)> _wired =
            new List<(InputAction, Action<InputAction.CallbackContext>)>();

        public PlayerInputEvents On(string action, Action<InputAction.CallbackContext> handler)
        {
            _wired.Add((Inputs.Action(action), handler));
            return this;
        }

        private void OnEnable()
        {
            foreach (var (action, handler) in _wired)
            {
                action.started += handler;
                action.performed += handler;
                action.canceled += handler;
            }
        }

        private void OnDisable()
        {
            foreach (var (action, handler) in _wired)
            {
                action.started -= handler;
                action.performed -= handler;
                action.canceled -= handler;
            }
        }
    }
}
