// Stand-in for the Input System's actions: an InputAction bound to button controls by path ("<Keyboard>/escape",
// "<Mouse>/leftButton") fires `performed` when, while enabled, one of them goes down; an InputActionMap groups them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction : IDisposable
    {
        // Enabled actions in the order they were enabled; InputHost.FireActions goes through them.
        internal static readonly List<InputAction> Enabled = new List<InputAction>();

        private readonly List<ButtonControl> _controls = new List<ButtonControl>();

        /// <summary>
        /// The binding is the second parameter here; the Input System's second parameter is the
        /// action type.
        /// </summary>
        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }
        }

        public event Action<CallbackContext> performed;

        public string name { get; }
        public bool enabled { get; private set; }

        /// <summary>
        /// Returns void, unlike the Input System's AddBinding; only Keyboard and Mouse paths
        /// resolve here.
        /// </summary>
        public void AddBinding(string path)
        {
            ButtonControl control = Resolve(path);
            if (control == null)
            {
                Debug.LogWarning($"[InputSystem] Binding '{path}' of action '{name}' matches no control.");
                return;
            }
            _controls.Add(control);
        }

        public void Enable()
        {
            if (!enabled)
            {
                enabled = true;
                Enabled.Add(this);
            }
        }

        public void Disable()
        {
            if (enabled)
            {
                enabled = false;
                Enabled.Remove(this);
            }
        }

        public void Dispose()
        {
            Disable();
        }

        // One of the bound controls (or, if given, that one if bound) went down this frame.
        internal bool WentDownThisFrame(ButtonControl only)
        {
            return _controls.Exists(control => control.wasPressedThisFrame && (only == null || control == only));
        }

        internal void Perform()
        {
            try
            {
                performed?.Invoke(new CallbackContext(this));
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        // "<Device>/control" on the Keyboard or the Mouse.
        private static ButtonControl Resolve(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }
            string device = path.Substring(0, slash).Trim('<', '>');
            string control = path.Substring(slash + 1);
            if (device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase))
            {
                return Keyboard.current.FindKey(control);
            }
            if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase))
            {
                return Mouse.current.FindButton(control);
            }
            return null;
        }
    }

    public class InputActionMap : IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        /// <summary>
        /// True only when the map is non-empty and all its actions are enabled; the Input System
        /// counts a map as enabled when any of its actions is.
        /// </summary>
        public bool enabled => _actions.Count > 0 && _actions.TrueForAll(action => action.enabled);
        public IReadOnlyList<InputAction> actions => _actions;

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name, binding);
            _actions.Add(action);
            return action;
        }

        /// <summary>
        /// Matches names only, ignoring case; the Input System also accepts ids.
        /// </summary>
        public InputAction FindAction(string nameOrId)
        {
            return _actions.Find(action => string.Equals(action.name, nameOrId, StringComparison.OrdinalIgnoreCase));
        }

        public void Enable()
        {
            _actions.ForEach(action => action.Enable());
        }

        public void Disable()
        {
            _actions.ForEach(action => action.Disable());
        }

        public void Dispose()
        {
            Disable();
        }
    }
}
