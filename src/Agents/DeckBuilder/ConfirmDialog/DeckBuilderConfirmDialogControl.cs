/*
 * Shows the deck builder's confirm-or-discard dialog. SetDialog attaches the caller's actions to
 * the two buttons, and Dismiss goes through the discard path. While resumed, the dialog listens
 * for input control changes and refreshes the cursor; pausing removes that listener.
 */
using Agents.Main;
using Agents.UI.Components;
using CALRIVAN.Generics;
using static CALRIVAN.Generics.ScreenControl;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.DeckBuilder.ConfirmDialog
{
    public class DeckBuilderConfirmDialogControl : DialogControl
    {
        [SerializeField] public Button confirmBtn;
        [SerializeField] public Button discardBtn;

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pairs with the subscription in OnResume, so a paused dialog stops reacting to
            // control changes.
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        public void SetDialog(UnityAction confirmAction, UnityAction discardAction)
        {
            // AddListener appends, so each call adds actions and keeps any added earlier.
            confirmBtn.onClick.AddListener(confirmAction);
            discardBtn.onClick.AddListener(discardAction);
        }

        public override void Dismiss()
        {
            // Sends a submit event to the discard button, so dismissing runs the same discard
            // listeners a press would.
            ExecuteEvents.Execute(discardBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
