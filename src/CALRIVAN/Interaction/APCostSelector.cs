/*
 * Lets the player pick an action-point cost between zero and a ceiling during combat, or pick the
 * ceiling at once when set to automatic. SetSelection must run before StartSelection so the value,
 * ceiling and mode are in place when the inherited selecting flag is raised. Mouse buttons and the
 * three gamepad actions both feed Increase, Decrease and SetValue, which change apCostValue only
 * while a selection is open. SetValue closes the selection and fires the subscribed handlers.
 * FinishSelection then drops the handler and hides the UI. Input subscriptions are tied to
 * OnResume and OnPause so they are added and removed in pairs.
 */
using Agents.HeistEvents.Combat;
using Cards;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CALRIVAN.Interaction {
    public class APCostSelector : BaseSelector<CombatControl, CombatState> {
        public TextMeshProUGUI apCostTMP;
        public Button increaseBtn;
        public Button decreaseBtn;
        public Button confirmBtn;
        /// <summary>
        /// Upper bound for apCostValue; Increase stops here and the increase button is disabled at
        /// it.
        /// </summary>
        public int maxValue;
        /// <summary>
        /// When true, StartSelection takes maxValue straight away and never shows the UI.
        /// </summary>
        public bool automatic;
        /// <summary>
        /// Chosen cost, kept within 0..maxValue by Increase and Decrease; callers read it after the
        /// completion event.
        /// </summary>
        public int apCostValue;
        /// <summary>
        /// Created in ShowUI and handed to RemoveState in HideUI, so HideUI removes the same prompt
        /// set that was added.
        /// </summary>
        private GamepadBarState _gamepadBarState;

        public override void Awake() {
            base.Awake();
            // The canvas renders through the main camera, which it needs in order to be drawn and
            // clicked in world or camera space.
            GetComponent<Canvas>().worldCamera = MainControl.mainCamera;
        }

        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);
            // Each += here has a matching -= in OnPause; skipping either would double the handlers
            // or leave them running while paused.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            InputActions().FindAction("Cards/CostSelectorAdd").performed += OnIncreaseController;
            InputActions().FindAction("Cards/CostSelectorRemove").performed += OnDecreaseController;
            InputActions().FindAction("Cards/SelectorConfirm").performed += OnSelectorConfirm;
        }

        public override void OnPause() {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("Cards/CostSelectorAdd").performed -= OnIncreaseController;
            InputActions().FindAction("Cards/CostSelectorRemove").performed -= OnDecreaseController;
            InputActions().FindAction("Cards/SelectorConfirm").performed -= OnSelectorConfirm;
        }

        /// <summary>
        /// Resets the value to zero, so every selection starts from zero unless automatic mode
        /// lifts it to the ceiling.
        /// </summary>
        public void SetSelection(int currentMaxValue, bool automatic) {
            apCostValue = 0;
            maxValue = currentMaxValue;
            this.automatic = automatic;
        }

        public override void StartSelection(ISelector.SelectionEvent selectionEvent) {
            base.StartSelection(selectionEvent);
            // Automatic path: jumps to the ceiling and completes in the same call, so subscribers
            // get the event before StartSelection returns. Example: maxValue 3 gives apCostValue
            // 3.
            if (automatic) {
                apCostValue = maxValue;
                SetValue();
                return;
            }

            // Button states must be refreshed before showing, since apCostValue was reset and
            // maxValue may have changed since the last selection.
            UpdateButtons();
            ShowUI();
        }

        public override void FinishSelection(ISelector.SelectionEvent selectionEvent) {
            SelectionCompleteUnsubscribe(selectionEvent);
            HideUI();
        }

        public override void Clear() {
            // Nothing to clear
        }

        public void SetValue() {
            // Guard so a repeated confirm, by click or gamepad, fires the completion event only
            // once per selection.
            if (!_selecting) {
                return;
            }

            _selecting = false;
            // Each StartSelection adds the handler again and only FinishSelection removes it, so
            // an unfinished earlier selection would get a second call here.
            _selectionEvent?.Invoke();
        }

        public void ShowUI() {
            apCostTMP.text = apCostValue.ToString();
            foreach (Transform child in transform) {
                child.gameObject.SetActive(true);
            }

            // Puts the shared interaction state into the form shown here while the selector is
            // open; HideUI resets it.
            RootModel.GetInteractionState().SetState(false, false, false, false);
            UpdateConfirmButton();

            // A new bar state is built on each show, so the prompts match the three actions bound
            // in OnResume.
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("Cards/SelectorConfirm", "ap_cost_selector_confirm", Side.Right);
            _gamepadBarState.Add("Cards/CostSelectorRemove", "ap_cost_selector_remove", Side.Right);
            _gamepadBarState.Add("Cards/CostSelectorAdd", "ap_cost_selector_add", Side.Right);
            RootControl.GetGamepadLayout().AddState(_gamepadBarState);
        }

        private void OnIncreaseController(InputAction.CallbackContext obj) {
            Increase();
        }

        private void OnDecreaseController(InputAction.CallbackContext obj) {
            Decrease();
        }

        private void OnSelectorConfirm(InputAction.CallbackContext obj) {
            SetValue();
        }

        public void HideUI() {
            foreach (Transform child in transform) {
                child.gameObject.SetActive(false);
            }

            RootModel.ResetInteractionState();
            // Removes the prompts added in ShowUI; the reference in _gamepadBarState is what
            // identifies them.
            RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
        }

        /// <summary>
        /// Only the confirm button visibility reacts to a scheme change; the switch cases take no
        /// action.
        /// </summary>
        private void OnControlsChanged(PlayerInput playerInput) {
            if (!_selecting) {
                return;
            }

            string curScheme = playerInput.currentControlScheme;
            switch (curScheme) {
                case "Keyboard&Mouse":
                    break;
                case "Gamepad":
                    break;
            }

            UpdateConfirmButton();
        }

        public void Increase() {
            if (!_selecting) {
                return;
            }

            // Clamp at the ceiling. Example: maxValue 3 and value 3 leaves the value at 3 and only
            // rewrites the text.
            if (apCostValue < maxValue) {
                apCostValue++;
            }

            apCostTMP.text = apCostValue.ToString();
            UpdateButtons();
        }

        public void Decrease() {
            if (!_selecting) {
                return;
            }

            // Clamp at zero, so the value never goes negative.
            if (apCostValue > 0) {
                apCostValue--;
            }

            apCostTMP.text = apCostValue.ToString();
            UpdateButtons();
        }

        /// <summary>
        /// Each button is disabled exactly at the bound it would cross, which mirrors the clamps in
        /// Increase and Decrease.
        /// </summary>
        private void UpdateButtons() {
            decreaseBtn.interactable = apCostValue > 0;
            increaseBtn.interactable = apCostValue < maxValue;
        }

        /// <summary>
        /// The on-screen confirm button is hidden while a gamepad is in use, where the
        /// SelectorConfirm action confirms instead.
        /// </summary>
        private void UpdateConfirmButton() {
            confirmBtn.gameObject.SetActive(!MainControl.IsGamepadOn());
        }
    }
}
