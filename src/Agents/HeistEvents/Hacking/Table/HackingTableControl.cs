/*
 * Table controller for hacking that routes buttons, gamepad inspect and card clicks into the
 * hacking state and control. A card submit passes guards, then goes to the state's
 * SetActivatedCard, which calls back into CardActivated or CardDeactivated here. Those callbacks
 * update the action result and the memory bar drawn by the table view. The controller also follows
 * the current player, showing stats and card counts for the main player, and opens the deck screen
 * on the deck or discard tab.
 */
using System;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.HeistEvents.Hacking.Table.Deck;
using Agents.HeistEvents.Hacking.Table.Garbage;
using Agents.HeistEvents.Hacking.Table.Hand;
using CALRIVAN.Interaction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Table
{
    public class HackingTableControl : TableManipulatorControl<HackingControl, HackingState, CALRIVAN.Generics.Model, HackingTableView, HackingControl, HackingPlayerModel, HackingHandControl, HackingGarbageControl, HackingDeckControl>
    {
        public Button jackOutBtn;

        /// <summary>
        /// At the start of turn control, the end-turn button is re-enabled and its animator returns
        /// to Normal; EndTurnClicked reverses both.
        /// </summary>
        public override void OnTurnControl()
        {
            base.OnTurnControl();
            endTurnBtn.interactable = true;
            endTurnAnimator.SetTrigger("Normal");
        }

        public override void EndTurnClicked()
        {
            RootControl.EndTurn();
            this.endTurnBtn.interactable = false;
            this.endTurnAnimator.SetTrigger("EnemyTurn");
        }

        public override void DeckClicked()
        {
            DeckScreenShow(DeckScreenView.Tab.Deck);
        }

        public override void GarbageClicked()
        {
            DeckScreenShow(DeckScreenView.Tab.Garbage);
        }

        /// <summary>
        /// The cards control always follows the current player, but displayed stats switch only for
        /// the main player. The old displayed player is unsubscribed first, so stats events reach
        /// PlayerStatsChanged once.
        /// </summary>
        public override void CurrentPlayerChanged(HackingControl previousCombatPlayer, HackingControl currentCombatPlayer)
        {
            currentPlayerControl = currentCombatPlayer;
            if (currentCombatPlayer != null)
            {
                SetCurrentCardsControl(currentCombatPlayer.cardsControl);
                if (currentCombatPlayer.IsMain())
                {
                    if (displayedPlayerControl != null)
                        displayedPlayerControl.StatsChangeUnsubscribe(PlayerStatsChanged);

                    displayedPlayerControl = currentCombatPlayer;
                    displayedPlayerControl.StatsChangeSubscribe(PlayerStatsChanged);
                    SetDisplayedCardsControl(currentCombatPlayer.cardsControl);

                    HackingPlayerModel playerStats = currentCombatPlayer.GetComponent<HackingPlayerModel>();
                    View.UpdateStats(playerStats);
                    UpdateCardCounters();
                }
            }
        }

        protected override void PlayerStatsChanged(PlayerStatsModel stats)
        {
            View.UpdateStats(stats as HackingPlayerModel);
        }

        /// <summary>
        /// Ignores the submit unless the state allows activation and the card is activable, or
        /// while queued card effects are still resolving. Only after these checks is the event
        /// marked used and the click sound played.
        /// </summary>
        public override void OnCardSubmit(CardInstanceControl card, BaseEventData baseEventData)
        {
            if (!RootModel.ActivableCard() || !card.GetComponent<CardInstanceStats>().activable)
            {
                return;
            }

            // si hay efectos de cartas todavía aplicándose, no se puede aplicar la siguiente
            if (RootModel.IsQueueLocked())
            {
                return;
            }

            baseEventData.Use();

            if (card.clickEmitter != null)
                card.clickEmitter.Play();

            // Submitting the already active card toggles it off in the state.
            RootModel.SetActivatedCard(card, null);
        }

        public override void OnCardInspect(CardInstanceControl card)
        {
            RootControl.ShowCardInspect(card);
        }

        /// <summary>
        /// Acts only on the frame the button is pressed and only during TurnControl, then inspects
        /// the selected card if there is one.
        /// </summary>
        public override void OnInspect(InputAction.CallbackContext callbackContext)
        {
            if (!callbackContext.action.WasPressedThisFrame())
                return;

            if (RootModel.CurrentState() != CardsBaseState.State.TurnControl)
                return;

            CardInstanceControl card = RootModel.SelectedCard();
            if (card != null)
            {
                OnCardInspect(card);
                return;
            }
        }

        public void DeckScreenShow(DeckScreenView.Tab initialTab)
        {
            DeckScreenControl deckScreenControl =
                    MainControl.SetHelperScreen<DeckScreenControl>(RootControl.deckScreenHelper, null);

            string userName = "Hacker";

            deckScreenControl.ShowScreen(initialTab, currentCardsControl.Garbage().Cards(),
                    currentCardsControl.Deck().Cards(), userName);
        }

        public override void CardActivated(CardInstanceControl card, Animation.Callback callback = null)
        {
            RootModel.GetInteractionState().SetState(true, false, false, false);
            RootControl.PrepareActionResult("card played");
            // The memory bar is shown as if the played card had already left the hand: with 5
            // cards and handSize 7 it shows 4/7. CardDeactivated goes back to the full hand count.
            UpdateMemory(RootControl.cardsControl.hand.CardsCount() - 1, RootControl.playerModel.handSize);
            base.CardActivated(card, callback);
        }

        public override void CardDeactivated(CardInstanceControl card, bool animate, Animation.Callback callback = null)
        {
            RootControl.ClearActionResult();
            UpdateMemory(RootControl.cardsControl.hand.CardsCount(), RootControl.playerModel.handSize);
            base.CardDeactivated(card, animate, callback);
        }

        /// <summary>
        /// taken counts the hand cards the user cannot activate; the view takes them out of the
        /// empty space.
        /// </summary>
        public void UpdateMemory(int current, int max)
        {
            int taken = RootControl.cardsControl.hand.Cards().Count(card => !card.ObtainStats().userActivable);
            View.UpdateMemory(current, max, taken);
        }

        public override void OnInteractionChange(CardsBaseState.Interaction stats)
        {
            // The jack-out button follows the bottom-panel flag, which SetActivatedCard turns off
            // while a card is active.
            jackOutBtn.interactable = stats.BottomPanel;
            base.OnInteractionChange(stats);
        }

        public void ShowNodeHasVirusMessage()
        {
            View.ShowNodeHasVirusMessage();
        }
    }
}
