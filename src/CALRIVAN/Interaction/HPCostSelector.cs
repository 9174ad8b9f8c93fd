/*
 * Lets the player choose an HP cost from 0 up to maxValue, or takes maxValue at once when the
 * selection is automatic. SetSelection must run first: it resets the value and stores the bound
 * and the mode that StartSelection reads. In manual mode, on-screen buttons or gamepad actions
 * step the value, and a confirm action or SetValue fires the selection event once. FinishSelection
 * then unsubscribes from that event and hides the children again. OnResume and OnPause attach and
 * detach the same input handlers in pairs.
 */
using System;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CALRIVAN.Interaction
{
    public class HPCostSelector : BaseSelector<Agents.HeistEvents.Combat.CombatControl, Agents.HeistEvents.Combat.CombatState>
    {
        public TextMeshProUGUI hpCostTMP;

        public Button increaseBtn;
        public Button decreaseBtn;
        public Button confirmBtn;
        public int maxValue;
        public bool automatic;
        /// <summary>
        /// Kept within 0..maxValue by Increase and Decrease; reset to 0 by SetSelection.
        /// </summary>
        public int hpCostValue;
        /// <summary>
        /// Created in ShowUI and handed to RemoveState in HideUI, so the top bar hints live only
        /// while the picker is shown.
        /// </summary>
        private GamepadBarState _gamepadBarState;

        public override void Awake()
        {
            base.Awake();
            // Points the canvas at the main camera so it renders and takes pointer events through
            // that camera.
            GetComponent<Canvas>().worldCamera = MainControl.mainCamera;
        }

        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            // These four subscriptions must match the four removals in OnPause one for one, or
            // handlers would stay attached or fire twice.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            InputActions().FindAction("Cards/CostSelectorAdd").performed += OnIncreaseController;
            InputActions().FindAction("Cards/CostSelectorRemove").performed += OnDecreaseController;
            InputActions().FindAction("Cards/SelectorConfirm").performed += OnSelectorConfirm;
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("Cards/CostSelectorAdd").performed -= OnIncreaseController;
            InputActions().FindAction("Cards/CostSelectorRemove").performed -= OnDecreaseController;
            InputActions().FindAction("Cards/SelectorConfirm").performed -= OnSelectorConfirm;
        }

        /// <summary>
        /// Call before StartSelection. The value restarts at 0 on every selection, so a previous
        /// choice never carries over.
        /// </summary>
        public void SetSelection(int currentMaxValue, bool automatic)
        {
            hpCostValue = 0;
            maxValue = currentMaxValue;
            this.automatic = automatic;
        }

        public override void StartSelection(ISelector.SelectionEvent selectionEvent)
        {
            base.StartSelection(selectionEvent);
            // Automatic mode skips the UI. For example, with maxValue 5 the cost becomes 5 and
            // SetValue fires the selection event right away.
            if (automatic)
            {
                hpCostValue = maxValue;
                SetValue();
            }
            else
            {
                // Runs before ShowUI so the buttons match the start value of 0: decrease is
                // disabled, and increase is too when maxValue is 0.
                UpdateButtons();
                ShowUI();
            }
        }
        
        public override void FinishSelection(ISelector.SelectionEvent selectionEvent)
        {
            SelectionCompleteUnsubscribe(selectionEvent);

            HideUI();
        }
        
        public override void Clear() { }

        /// <summary>
        /// Clearing _selecting before invoking the event makes the event fire at most once per
        /// selection, and later Increase, Decrease or confirm calls do nothing.
        /// </summary>
        public void SetValue()
        {
            if (!_selecting) return;

            _selecting = false;

            _selectionEvent?.Invoke();
        }
        
        public void ShowUI()
        {
            // Update Text
            hpCostTMP.text = hpCostValue.ToString();
            
            // Every direct child is switched on here and off again in HideUI.
            foreach (Transform item in transform)
                item.gameObject.SetActive(true);

            // We change the GUI state to be selecting  cost
            RootModel.GetInteractionState().SetState(false, false, false, false);
            
            // Update its visibility depending on if gamepad is used or cursor
            UpdateConfirmButton();
            
            // Update top bar
            _gamepadBarState = new GamepadBarState();
            // The hints name the same three actions that OnResume subscribes.
            _gamepadBarState.Add("Cards/SelectorConfirm",
                "hp_cost_selector_confirm", Side.Right);
            _gamepadBarState.Add("Cards/CostSelectorRemove",
                "hp_cost_selector_remove", Side.Right);
            _gamepadBarState.Add("Cards/CostSelectorAdd",
                "hp_cost_selector_add", Side.Right);
            
            RootControl.GetGamepadLayout().AddState(_gamepadBarState);
        }

        private void OnIncreaseController(InputAction.CallbackContext obj)
        {
            Increase();
        }
        
        private void OnDecreaseController(InputAction.CallbackContext obj)
        {
            Decrease();
        }
        
        private void OnSelectorConfirm(InputAction.CallbackContext obj)
        {
            SetValue();
        }

        public void HideUI()
        {
            foreach (Transform item in transform)
                item.gameObject.SetActive(false);
            
            RootModel.ResetInteractionState();

            RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
        }

        /// <summary>
        /// A scheme switch in the middle of a selection re-evaluates whether the confirm button is
        /// shown.
        /// </summary>
        private void OnControlsChanged(PlayerInput playerInput)
        {
            if (!_selecting)
                return;

            switch (playerInput.currentControlScheme)
            {
                case "Gamepad":
                    // Currently no change needed
                    break;

                case "Keyboard&Mouse":
                    // Currently no change needed
                    break;
            }

            UpdateConfirmButton();
        }
        
        public void Increase()
        {
            if (!_selecting) return;
            // Increase hpCost
            if (hpCostValue < maxValue) hpCostValue++;

            // Update Text
            hpCostTMP.text = hpCostValue.ToString();

            // Update Type Texts
            UpdateButtons();
        }

        public void Decrease()
        {
            if (!_selecting) return;
            // Decrease hpCost
            if (hpCostValue > 0) hpCostValue--;

            // Update Text
            hpCostTMP.text = hpCostValue.ToString();

            // Update Type Texts
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Disabling a button at its limit matches the clamps in Increase and Decrease, so a
            // click never lands on a value that would be ignored.
            decreaseBtn.interactable = hpCostValue > 0;
            increaseBtn.interactable = hpCostValue < maxValue;
        }

        private void UpdateConfirmButton()
        {
            // With a gamepad the Cards/SelectorConfirm action confirms, so the mouse button is
            // hidden.
            confirmBtn.gameObject.SetActive(!MainControl.IsGamepadOn());
        }
    }
}
