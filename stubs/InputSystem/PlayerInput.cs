// Stand-in for the Unity Input System's PlayerInput and UI input module: the player's action asset, control scheme and current action map; switching the scheme raises onControlsChanged.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultControlScheme;
        public string defaultActionMap;
        private string _currentControlScheme;
        private InputActionMap _currentActionMap;

        public event Action<PlayerInput> onControlsChanged;

        public string currentControlScheme => _currentControlScheme ?? defaultControlScheme;

        public InputActionMap currentActionMap
        {
            get => _currentActionMap;
            set
            {
                _currentActionMap?.Disable();
                _currentActionMap = value;
                _currentActionMap?.Enable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId, true);

        public void SwitchCurrentControlScheme(string controlScheme)
        {
            if (controlScheme == currentControlScheme) return;
            _currentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
        }

        private void OnEnable()
        {
            if (actions != null && !string.IsNullOrEmpty(defaultActionMap)) SwitchCurrentActionMap(defaultActionMap);
        }

        private void OnDisable() => _currentActionMap?.Disable();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
