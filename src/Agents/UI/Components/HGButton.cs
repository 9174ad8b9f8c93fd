/*
 * Adds sounds, translated text and a gamepad glyph to a UI Button. Submit and select play FMOD
 * emitters, picking the normal or the disabled emitter according to whether the sibling Button is
 * interactable at that moment. Pointer click and pointer enter forward into those same paths, so
 * mouse and gamepad produce the same sounds. Text comes from textId on Awake, on enable and
 * through SetTextId. When controllerAction is set, the button looks up that action once and keeps
 * its icon in step with control-scheme changes. Show and Hide toggle visibility and input through
 * the CanvasGroup.
 */
using FMODUnity;
using CALRIVAN;
using CALRIVAN.Generics;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Control = CALRIVAN.Generics.Control;

namespace Agents.UI.Components
{
    /// <summary>
    /// ExecuteAlways makes Awake and OnEnable run in edit mode too, so translated text is also
    /// applied in the editor.
    /// </summary>
    [ExecuteAlways]
    public class HGButton : Control, ISelectHandler, IEventSystemHandler, ISubmitHandler, IPointerClickHandler, IPointerEnterHandler
    {
        private Button _button;

        private CanvasGroup _canvasGroup;

        public string textId;

        public string controllerAction;

        public Image controllerIcon;

        private InputAction _controllerInputAction;

        [CanBeNull]
        public StudioEventEmitter clickEmitter;

        [CanBeNull]
        public StudioEventEmitter clickDisabledEmitter;

        [CanBeNull]
        public StudioEventEmitter hoverEmitter;

        [CanBeNull]
        public StudioEventEmitter hoverDisabledEmitter;

        public override void Awake()
        {
            base.Awake();
            
            _button = GetComponent<Button>();
            _canvasGroup = GetComponent<CanvasGroup>();

            DoTranslate();

            // The subscription happens only when controllerAction is non-empty, and OnDestroy
            // tests the same field. controllerAction therefore has to keep its value after Awake
            // for the handler to be removed.
            if (!string.IsNullOrEmpty(controllerAction))
            {
                _controllerInputAction = MainControl.InputActions().FindAction(controllerAction);
                MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
                UpdateControllerIcon();
            }
        }

        private void OnEnable()
        {
            DoTranslate();
        }

        private void OnDestroy()
        {
            if (!string.IsNullOrEmpty(controllerAction))
            {
                MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSubmit(eventData);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Every emitter is optional; a missing one simply plays no sound.
            if (_button.interactable)
            {
                if (clickEmitter != null)
                {
                    clickEmitter.Play();
                }
            }
            else
            {
                if (clickDisabledEmitter != null)
                {
                    clickDisabledEmitter.Play();
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnSelect(eventData);
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (_button.interactable)
            {
                if (hoverEmitter != null)
                {
                    hoverEmitter.Play();
                }
            }
            else
            {
                if (hoverDisabledEmitter != null)
                {
                    hoverDisabledEmitter.Play();
                }
            }
        }

        public void Show()
        {
            _canvasGroup.alpha = 1;
            // Copies the Button's own interactable flag rather than forcing it true, so a disabled
            // button stays non-interactive after it is shown.
            _canvasGroup.interactable = _button.interactable;
            _canvasGroup.blocksRaycasts = true;
        }

        public void Hide()
        {
            // The button keeps its layout space but becomes invisible and stops receiving clicks
            // and raycasts.
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateControllerIcon();
        }

        private void UpdateControllerIcon()
        {
            // The icon shows only when a gamepad is active, an icon is assigned and the action was
            // found; the sprite is refreshed only in that case.
            var isVisible = MainControl.IsGamepadOn()
                            && controllerIcon != null
                            && _controllerInputAction != null;

            if (isVisible)
            {
                controllerIcon.sprite = MainControl.GetGamepadSprite(_controllerInputAction);
            }

            // With no icon assigned there is nothing to toggle.
            if (controllerIcon != null)
            {
                controllerIcon.gameObject.SetActive(isVisible);
            }
        }

        public void SetTextId(string id)
        {
            textId = id;
            DoTranslate();
        }

        public void DoTranslate()
        {
            if (!string.IsNullOrEmpty(textId))
            {
                // Writes to the first TMP_Text found on this object or its children; an empty
                // textId leaves the existing text as it is.
                GetComponentInChildren<TMP_Text>().text = I18n.translation.ById(textId);
            }
        }
    }
}
