// Stand-in for the Unity Input System's actions: an asset of named action maps and actions, enabled by code; Perform and Reset drive an enabled action, raising started, performed and canceled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> _actionMaps = new List<InputActionMap>();


        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            _actionMaps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only map names are matched, so an ID in braces finds nothing, whereas the Input
            // System also accepts a map's ID.
            var map = _actionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var slash = actionNameOrId.IndexOf('/');
            var action = slash < 0
                ? _actionMaps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null)
                : FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public void Disable()
        {
            foreach (var map in _actionMaps) map.Disable();
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null) => this.name = name;

        public string name { get; }
        public IReadOnlyList<InputAction> actions => _actions;
        public bool enabled => _actions.Any(a => a.enabled);

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            _actions.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var action = _actions.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{nameOrId}' in map '{name}'");
            return action;
        }

        public void Enable()
        {
            foreach (var action in _actions) action.Enable();
        }

        public void Disable()
        {
            foreach (var action in _actions) action.Disable();
        }
    }

    public class InputAction
    {
        private object _value;
        private int _pressedFrame = -1;
        private int _performedFrame = -1;

        public InputAction(string name = null) => this.name = name;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionPhase phase { get; private set; }
        public bool enabled => phase != InputActionPhase.Disabled;
        public bool triggered => _performedFrame == Time.frameCount;
        public List<InputBinding> bindings { get; } = new List<InputBinding>();

        public void Enable()
        {
            if (phase == InputActionPhase.Disabled) phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            Reset();
            phase = InputActionPhase.Disabled;
        }

        /// <summary>
        /// A stored value of another type gives default here, whereas the Input System throws when
        /// T does not match the control's value type.
        /// </summary>
        public T ReadValue<T>() where T : struct => _value is T value ? value : default;

        public bool WasPressedThisFrame() => _pressedFrame == Time.frameCount;

        public string GetBindingDisplayString(int bindingIndex)
        {
            // Returns the text after the last slash, so "<Keyboard>/space" gives "space", whereas
            // the Input System builds a display name from the control, such as "Space".
            var path = bindings[bindingIndex].path ?? "";
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public void Perform(object value = null, bool hold = false)
        {
            if (!enabled) return;
            _value = value ?? 1f;
            if (phase == InputActionPhase.Waiting)
            {
                _pressedFrame = Time.frameCount;
                Raise(InputActionPhase.Started, started);
                if (phase != InputActionPhase.Started) return;
            }
            _performedFrame = Time.frameCount;
            Raise(InputActionPhase.Performed, performed);
            if (!hold) Reset();
        }

        public void Reset()
        {
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed) return;
            _value = null;
            Raise(InputActionPhase.Canceled, canceled);
            if (phase == InputActionPhase.Canceled) phase = InputActionPhase.Waiting;
        }

        private void Raise(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            phase = newPhase;
            handlers?.Invoke(new CallbackContext(this, newPhase));
        }

        public struct CallbackContext
        {
            public CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public struct InputBinding
    {
        public string name;
        public string path;
        public string groups;
        public bool isComposite;
        public bool isPartOfComposite;

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>
        /// Only groups are compared, split on semicolons and ignoring case; the Input System also
        /// compares the mask's other set fields, such as path and name.
        /// </summary>
        public bool Matches(InputBinding binding) =>
            groups == null || (binding.groups ?? "").Split(';').Intersect(groups.Split(';'), StringComparer.OrdinalIgnoreCase).Any();
    }
}
