/*
 * Activates its game object only while the player's control scheme matches inputScheme:
 * "Keyboard&Mouse" for Mouse, "Gamepad" for Gamepad. The check runs in Awake and on every control
 * change. The handler is removed only in OnDestroy, so it keeps firing while the object is
 * inactive and can switch the object back on.
 */
using CALRIVAN.Generics;
using UnityEngine.InputSystem;

namespace Agents.UI.ScreenHelpers
{
    public class ControllerSchemeToggle : Control
    {
        public InputScheme inputScheme;


        public override void Awake()
        {
            base.Awake();
            ToggleState();
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
        }

        private void OnDestroy()
        {
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        private void OnControlsChanged(PlayerInput obj)
        {
            ToggleState();
        }

        public void ToggleState()
        {
            var currentControlScheme = MainControl.MainPlayerInput().currentControlScheme;
            var activate = false;
            switch (inputScheme)
            {
                case InputScheme.Mouse:
                    activate = "Keyboard&Mouse" == currentControlScheme;
                    break;
                case InputScheme.Gamepad:
                    activate = "Gamepad" == currentControlScheme;
                    break;
                default:
                    // Any inputScheme value other than Mouse or Gamepad throws.
                    throw new System.ArgumentOutOfRangeException();
            }

            gameObject.SetActive(activate);
        }
    }
}
