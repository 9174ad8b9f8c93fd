/*
 * Runs the six-step combat tutorial overlay. Show opens step 1, and each ToStepN closes the
 * previous dialog and opens the next, so the steps must be advanced in order. Only the open dialog
 * is kept in _currentDialog, which receives pause, resume and controls-changed calls. Some steps
 * lift one element above the overlay by giving it its own Canvas, and the next step or Hide
 * removes it. The Cancel action, subscribed in OnEnable, ends the tutorial at any step through
 * Hide.
 */
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Generics;
using Agents.UI.Components;
using Animation;
using CALRIVAN.Interaction;
using CALRIVAN.Effects.Combat;
using TMPro;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Tutorial
{
    public class CombatTutorialControl : ChildControl<CombatControl, CombatState, Model, View>
    {
        /// <summary>
        /// Canvas sorting orders for this overlay; AddCanvas uses 2001, one above ABOVE_ALL_ORDER,
        /// so a focused element draws over the tutorial.
        /// </summary>
        public static readonly int ABOVE_ALL_ORDER = 2000;
        public static readonly int ABOVE_CARDS = 999;

        public DialogControl step1;
        public DialogControl step2;
        public DialogControl step3;
        public DialogControl step4;
        public GameObject step4_focus;
        public DialogControl step5;
        public GameObject step5_focus;
        public DialogControl step6;

        private DialogControl _currentDialog;

        void OnEnable()
        {
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
        }

        void OnCancel(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
        {
            // Acts only when the action triggered this frame.
            if (!callbackContext.action.triggered) return;
            Hide();
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_currentDialog != null)
            {
                _currentDialog.OnPause();
            }
        }

        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            if (_currentDialog != null)
            {
                _currentDialog.OnResume();
            }
        }

        public void Show()
        {
            GetComponent<Canvas>().sortingOrder = ABOVE_ALL_ORDER;
            step1.gameObject.SetActive(true);
            OpenDialog(step1);
        }

        public void ToStep2()
        {
            // Steps 2 and 6 lower the tutorial canvas to ABOVE_CARDS; the other steps use
            // ABOVE_ALL_ORDER.
            GetComponent<Canvas>().sortingOrder = ABOVE_CARDS;
            CloseDialog(step1);
            OpenDialog(step2);
        }

        public void ToStep3()
        {
            GetComponent<Canvas>().sortingOrder = ABOVE_ALL_ORDER;
            CloseDialog(step2);
            OpenDialog(step3);
            // Gives the AP indicator its own canvas so it shows above the overlay during step 3.
            AddCanvas(RootControl.combatTableControl.View.currentBottomPanel.apIndicator);
        }

        public void ToStep4()
        {
            // The previous step's canvas is removed before the next one is added, so at most one
            // element is lifted at a time.
            RemoveCanvas(RootControl.combatTableControl.View.currentBottomPanel.apIndicator);
            CloseDialog(step3);
            OpenDialog(step4);
            AddCanvas(step4_focus);
        }

        public void ToStep5()
        {
            RemoveCanvas(step4_focus);
            CloseDialog(step4);
            OpenDialog(step5);
            AddCanvas(step5_focus);
        }

        public void ToStep6()
        {
            RemoveCanvas(step5_focus);
            GetComponent<Canvas>().sortingOrder = ABOVE_CARDS;
            CloseDialog(step5);
            OpenDialog(step6);
        }

        public void Hide()
        {
            // Unsubscribes from Cancel, removes the canvas added by the current step (steps 1, 2
            // and 6 add none), closes the dialog and hands control back to the root control.
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            GetComponent<Canvas>().sortingOrder = ABOVE_ALL_ORDER;
            if (_currentDialog == step3) RemoveCanvas(RootControl.combatTableControl.View.currentBottomPanel.apIndicator);
            else if (_currentDialog == step4) RemoveCanvas(step4_focus);
            else if (_currentDialog == step5) RemoveCanvas(step5_focus);
            if (_currentDialog != null)
            {
                CloseDialog(_currentDialog);
            }

            _currentDialog = null;
            RootControl.ExitTutorial();
        }


        void AddCanvas(GameObject target)
        {
            var canvas = target.AddComponent<Canvas>();
            // overrideSorting makes this nested canvas use its own sortingOrder on the UI layer
            // instead of its parent's.
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "UI";
            canvas.sortingOrder = 2001;
        }

        void RemoveCanvas(GameObject target)
        {
            Destroy(target.GetComponent<Canvas>());
        }

        public void OnControlsChanged()
        {
            if (_currentDialog != null)
            {
                // Passes the main player input to the open dialog.
                _currentDialog.OnControlsChanged(MainControl.MainPlayerInput());
            }
        }


        private void OpenDialog(DialogControl dialogControl)
        {
            _currentDialog = dialogControl;
            _currentDialog.gameObject.SetActive(true);
            // OnOpen runs before OnResume, and the object is activated before either.
            _currentDialog.OnOpen();
            _currentDialog.OnResume();
        }
        
        
        private void CloseDialog(DialogControl dialogControl)
        {
            // Runs in reverse of opening: pause, close, then deactivate. _currentDialog is left as
            // is; the next OpenDialog overwrites it, or Hide clears it.
            dialogControl.OnPause();
            dialogControl.OnClose();
            dialogControl.gameObject.SetActive(false);
        }
    }
}
