/*
 * Shows the gamepad button sprite for one input action and hides it when no gamepad is in use or
 * no action is set. It refreshes whenever the player's control scheme changes; the subscription is
 * added on enable and removed on both disable and destroy.
 */
using Agents.UI.Components;
using CALRIVAN.Generics;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlvoNia.Gamepad
{
    public class GamepadIconControl: Control
    {
        public Image icon;
        public Translate translate;
        public InputAction action;

        public void OnEnable()
        {
            MainControl.MainPlayerInput().onControlsChanged += UpdateControllerIcon;
            UpdateControllerIcon();
        }

        public void OnDisable()
        {
            MainControl.MainPlayerInput().onControlsChanged -= UpdateControllerIcon;
        }

        public void OnDestroy()
        {
            MainControl.MainPlayerInput().onControlsChanged -= UpdateControllerIcon;
        }

        public void SetAction(string actionName)
        {
            // If the name is not found, the action becomes null and the icon is hidden.
            action = InputActions().FindAction(actionName);
            UpdateControllerIcon();
        }

        public void SetText(string translationId)
        {
            // Callers pass only the last part of the key; the prefix is added here.
            translate.id = "ui.gamepad.labels." + translationId;
            translate.DoTranslate();
        }
        
        private void UpdateControllerIcon()
        {
            var isGamepadOn = MainControl.IsGamepadOn();
            var hasAction = action != null;
            var isActive = isGamepadOn && hasAction;

            // The sprite is only updated while shown; when hidden, the icon keeps its last sprite.
            if (isActive)
            {
                icon.sprite = MainControl.GetGamepadSprite(action);
            }
            
            icon.gameObject.SetActive(isActive);
        }
        
        /// <summary>
        /// Matches the onControlsChanged signature so the same method can be added and removed as a
        /// handler.
        /// </summary>
        private void UpdateControllerIcon(PlayerInput playerInput)
        {
            UpdateControllerIcon();
        }
    }
}
