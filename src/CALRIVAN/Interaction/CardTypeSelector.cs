/*
 * Shows a row of card-type buttons during combat and returns the one the player picks, by mouse
 * click or by gamepad confirm on the focused button, in selectedType before firing the selection
 * event. SetSelection must supply the offered types before StartSelection, because ShowUI and the
 * gamepad focus both filter buttons by currentSelection. OnResume and OnPause add and remove the
 * input handlers in pairs, and those handlers do nothing unless the base-class _selecting flag is
 * set; SelectType clears that flag. FinishSelection removes the gamepad bar state that
 * StartSelection added and hides the UI.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.Main;
using AlvoNia;
using static AlvoNia.GamepadLayout;
using static CALRIVAN.Generics.ScreenControl;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CALRIVAN.Interaction
{
    public class CardTypeSelector : BaseSelector<CombatControl, CombatState>
    {
        /// <summary>
        /// Maps each card type to its button; only buttons whose key is in currentSelection are
        /// shown and can receive gamepad focus.
        /// </summary>
        public GenericDictionary<CardInstanceStats.CardType, Button> buttons;
        /// <summary>
        /// Set by SetSelection and read with Contains in StartSelection, ShowUI and
        /// OnControlsChanged, so it must be non-null before any of them runs.
        /// </summary>
        CardInstanceStats.CardType[] currentSelection;

        /// <summary>
        /// Holds the last picked type; it is set before the selection event fires, so listeners can
        /// read it.
        /// </summary>
        public CardInstanceStats.CardType selectedType;

        /// <summary>
        /// Kept so that FinishSelection removes the same state object that StartSelection added.
        /// </summary>
        GamepadBarState _gamepadBarState;

        public override void Awake()
        {
            base.Awake();
            this.GetComponent<Canvas>().worldCamera = MainControl.mainCamera;
            foreach (KeyValuePair<CardInstanceStats.CardType, Button> buttonPair in buttons)
            {
                // Each foreach iteration has its own buttonPair, so each listener reports its own
                // button's key. Clicks are ignored while the gamepad is on, so gamepad picks go
                // through OnSelectorConfirm instead.
                buttonPair.Value.onClick.AddListener(() =>
                {
                    if (!MainControl.IsGamepadOn())
                    {
                        SelectType(buttonPair.Key);
                    }
                });
            }
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);

            // These handlers are removed in OnPause; each resume must be matched by a pause, or a
            // handler runs twice for one input.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            this.InputActions().FindAction("Cards/SelectorConfirm").performed += OnSelectorConfirm;
        }

        public override void OnPause()
        {
            base.OnPause();

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            this.InputActions().FindAction("Cards/SelectorConfirm").performed -= OnSelectorConfirm;
        }

        public void SetSelection(CardInstanceStats.CardType[] types)
        {
            this.currentSelection = types;
        }

        public override void StartSelection(ISelector.SelectionEvent selectionEvent)
        {
            base.StartSelection(selectionEvent);
            this.ShowUI();

            if (MainControl.IsGamepadOn())
            {
                // Gamepad focus goes to the first offered button in dictionary order. First throws
                // if no button's type is in currentSelection.
                RootControl.SetSelected(buttons.First(button => currentSelection.Contains(button.Key)).Value.gameObject);
            }

            // Update the gamepad bar
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add(
                "UI/Navigate",
                "common_navigate",
                Side.Right,
                true
            );
            _gamepadBarState.Add(
                "UI/Submit",
                "card_selector_select_card",
                Side.Right,
                true
            );
            RootControl.GetGamepadLayout().AddState(_gamepadBarState);
        }

        public override void FinishSelection(ISelector.SelectionEvent selectionEvent)
        {
            RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
            // selectedType is left as it was, so the result stays readable after the selector
            // closes.
            SelectionCompleteUnsubscribe(selectionEvent);
            this.HideUI();
        }

        void OnControlsChanged(PlayerInput playerInput)
        {
            // Scheme changes outside an active selection must not move focus.
            if (!_selecting)
            {
                return;
            }

            switch (playerInput.currentControlScheme)
            {
                case "Keyboard&Mouse":
                    break;

                case "Gamepad":
                    // On a switch to the gamepad mid-selection, focus is moved onto an offered
                    // button so that the confirm action has a target.
                    RootControl.SetSelected(buttons.First(button => currentSelection.Contains(button.Key)).Value.gameObject);
                    break;

                default:
                    break;
            }
        }

        void OnSelectorConfirm(InputAction.CallbackContext obj)
        {
            if (!_selecting)
            {
                return;
            }

            // On a dictionary, FirstOrDefault yields a default pair whose Value is null when no
            // button is the current UI selection, which the next check detects.
            var target = buttons.FirstOrDefault(button => button.Value.gameObject == EventSystem.current.currentSelectedGameObject);
            if (target.Value == null)
            {
                Debug.Log("This should not happen");
                Debug.Break();
                SelectType(buttons.First().Key);
                return;
            }

            SelectType(target.Key);
        }

        public override void Clear()
        {
        }

        public void SelectType(CardInstanceStats.CardType type)
        {
            // The result is stored and _selecting is cleared before the event fires, so listeners
            // see the final state and the input handlers stop reacting.
            selectedType = type;
            _selecting = false;
            _selectionEvent?.Invoke();
        }

        /// <summary>
        ///     Actives the selector and its button children - Visible in UI
        /// </summary>
        public void ShowUI()
        {
            // Every child is activated first; the second loop then deactivates any button not
            // offered, overriding the first loop for buttons that are direct children.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }

            foreach (var button in buttons)
            {
                buttons[button.Key].gameObject.SetActive(currentSelection.Contains(button.Key));
            }

            // The interaction state gets false here; HideUI resets it with ResetInteractionState.
            RootModel.GetInteractionState().SetState(false);
        }

        /// <summary>
        ///     Desactives the selector and its button children - Invisible in UI
        /// </summary>
        public void HideUI()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            foreach (var button in buttons)
            {
                buttons[button.Key].gameObject.SetActive(false);
            }

            RootModel.ResetInteractionState();
        }
    }
}
