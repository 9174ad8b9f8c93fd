/*
 * Dialog child control that wires input actions only while it is resumed. The cancel action calls
 * Dismiss, but only when the dialog is dismissible. The primary action, "UI/Submit" unless
 * overridden, sends a submit event to primaryBtn. OnResume and OnPause must be called in pairs,
 * because OnPause removes the same handlers and restores the primary action's enabled state
 * captured on resume. A change of control scheme reruns UpdateCursor, which switches the cursor
 * mode and shows the closing X only for a dismissible dialog driven by mouse.
 */
using CALRIVAN.Generics;
using static CALRIVAN.Generics.ScreenControl;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Agents.UI.Components
{
    /// <summary>
    /// A simple Dialog that can listen to submit and close events
    /// </summary>
    public class DialogControl : ChildControl<ScreenControl, Model, Model, View>
    {
        public bool dismissible;

        public HGButton primaryBtn;
        
        public bool skipSelectionOnGamepad;
        
        public string primaryActionOverride;

        /// <summary>
        /// Records whether the primary action was already enabled before OnResume enabled it, so
        /// OnPause disables it only when this dialog turned it on.
        /// </summary>
        private bool _primaryActionState;

        public HGButton closingX;

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);

            if (dismissible)
            {
                // dismissible must keep the same value until OnPause; otherwise this handler is
                // never removed, or a removal is attempted for a handler that was never added.
                MainControl.InputActions().FindAction("UI/Cancel").performed += OnDismiss;
            }

            var primaryAction = MainControl.InputActions().FindAction(PrimaryActionName());
            _primaryActionState = primaryAction.enabled;
            primaryAction.performed += OnSubmit;
            primaryAction.Enable();

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;

            UpdateCursor();
        }

        public override void OnPause()
        {
            base.OnPause();

            if (dismissible)
            {
                MainControl.InputActions().FindAction("UI/Cancel").performed -= OnDismiss;
            }

            var primaryAction = MainControl.InputActions().FindAction(PrimaryActionName());
            primaryAction.performed -= OnSubmit;
            if (!_primaryActionState)
            {
                primaryAction.Disable();
            }

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        private void OnDismiss(InputAction.CallbackContext ctx)
        {
            // performed callbacks outside the frame of the press are ignored, so one press
            // dismisses at most once.
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }

            // Resetting the action returns it to its waiting phase before the dialog is dismissed.
            ctx.action.Reset();
            Dismiss();
        }

        private void OnSubmit(InputAction.CallbackContext ctx)
        {
            ctx.action.Reset();

            // Routing through ExecuteEvents calls every ISubmitHandler on the button's object, so
            // the Button's own submit handling and HGButton's click sound both run, as if the
            // button itself had been submitted.
            ExecuteEvents.Execute<ISubmitHandler>(primaryBtn.gameObject,
                new BaseEventData(EventSystem.current),
                ExecuteEvents.submitHandler);
        }

        public virtual void Dismiss()
        {
            MainControl.DismissHelperScreen();
        }

        public virtual void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        public virtual void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
                // On gamepad the cursor is hidden and the current selection is cleared; mouse mode
                // turns all three cursor flags on.
                EventSystem.current.SetSelectedGameObject(null);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
            }

            if (closingX != null)
            {
                // The X appears only when the dialog is dismissible and no gamepad is active,
                // since gamepad users close the dialog through the cancel action.
                closingX.gameObject.SetActive(dismissible && !MainControl.IsGamepadOn());
            }
        }

        public string PrimaryActionName()
        {
            // An empty or null override gives "UI/Submit"; an override such as "UI/Accept" is used
            // as given.
            return string.IsNullOrEmpty(primaryActionOverride)
                ? "UI/Submit"
                : primaryActionOverride;
        }
    }
}
