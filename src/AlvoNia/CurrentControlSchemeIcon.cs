/*
 * Swaps an Image's sprite between mouse and controller icons whenever the referenced PlayerInput
 * reports a control change, subscribing while enabled and unsubscribing while disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlvoNia
{
    public class CurrentControlSchemeIcon : MonoBehaviour
    {
        public PlayerInput _playerInput;
        public string currentScheme;
        public Sprite mouseSchemeIcon;
        public Sprite controllerSchemeIcon;
        public Image icon;

        public void OnEnable()
        {
            _playerInput.onControlsChanged += ControlsChangedEvent;
        }

        public void OnDisable()
        {
            _playerInput.onControlsChanged -= ControlsChangedEvent;
        }

        public void ControlsChangedEvent(PlayerInput input)
        {
            currentScheme = input.currentControlScheme;
            Debug.Log("controls scheme " + currentScheme);
            // Scheme names other than these two leave the icon unchanged, and nothing sets the
            // icon before the first change event.
            switch (currentScheme)
            {
                case "Keyboard&Mouse":
                    icon.sprite = mouseSchemeIcon;
                    break;
                case "Gamepad":
                    icon.sprite = controllerSchemeIcon;
                    break;
            }
        }
    }
}
