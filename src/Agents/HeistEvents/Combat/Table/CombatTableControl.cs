/*
 * Connects combat table input and turn flow to the root combat model. Awake subscribes to
 * current-player changes, which rebind the current cards control and, for the main player, the
 * displayed cards, bottom panel and stat updates. Right-click and inspect input open a selected
 * card or a selected enemy player. Card submit passes several gates before activating a card.
 * Ending a turn can first kill the current player through an injury check, then opens a discard
 * selector when EndTurnBalance is positive, and only afterwards triggers the player's end turn.
 */
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Cards;
using Agents.HeistEvents.Combat.Table.Hand;
using FMODUnity;
using CALRIVAN.Effects;
using CALRIVAN.Effects.Combat;
using static CALRIVAN.Generics.ScreenControl;
using CALRIVAN.Interaction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Agents.HeistEvents.Combat.Table
{
    /// <summary>
    /// Binds the generic table manipulator to the combat control, state, view, player, stats, hand,
    /// garbage and deck types.
    /// </summary>
    public class CombatTableControl: TableManipulatorControl<CombatControl, CombatState, CALRIVAN.Generics.Model, CombatTableView, CombatPlayerControl, CombatPlayerStats, Hand.CombatHandControl, Garbage.CombatGarbageControl, Deck.CombatDeckControl>
    {
        //- Unity
        public void Awake()
        {
            Init();
            // Subscribes after Init; OnDestroy removes this same handler so the root model holds
            // no reference to a destroyed table.
            RootModel.PlayerChangedSubscribe(CurrentPlayerChanged);
        }
        
        public void OnDestroy()
        {
            RootModel.PlayerChangedUnsubscribe(CurrentPlayerChanged);
        }

        //- Screen
        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            // The AbilityInspect handler is attached on resume and detached on pause, so it only
            // receives input while this screen is active.
            InputActions().FindAction("Cards/AbilityInspect").performed += OnAbilityInspectAction;
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("Cards/AbilityInspect").performed -= OnAbilityInspectAction;
        }

        //- Interactions
        public override void OnRightClick(InputAction.CallbackContext callbackContext)
        {
            // Acts only on the frame the button goes down; other phases of the callback are
            // ignored.
            if (!callbackContext.action.WasPressedThisFrame())
                return;
            if (!RootModel.CurrentSideIsPlayer()) return;
            
            // While a card is activated, right-click never inspects; it calls SetActivatedCard
            // with no card only if the queue still waits for an initial target, and otherwise does
            // nothing.
            var activatedCard = RootModel.ActivatedCard();
            if (activatedCard != null)
            {
                if (RootModel.QueueWaitingForInitialTarget())
                {
                    RootModel.SetActivatedCard();
                }
                return;
            }

            // Inspection priority is the selected card first, then a selected enemy player;
            // players on the player side are not inspected here.
            var card = RootModel.SelectedCard();
            if (card != null)
            {
                OnCardInspect(card);
                return;
            }

            var player = RootModel.SelectedPlayer();
            if (player != null && player.Model.side == CardsBaseState.Side.Enemy)
            {
                OnPlayerInspect(player);
                return;
            }
        }

        //- Buttons
        public override void EndTurnClicked()
        {
            // In hax mode, holding Shift and Space while clicking calls GameOver(true) and skips
            // all normal end-turn handling.
            if (HaxEndTurnSuccess()) return;
            
            var combatCardsControl = RootModel.currentCombatPlayerControl.combatCardsControl;
            // balanceDiff is the selector size: zero or less ends the turn at once, while 2, for
            // example, asks for exactly 2 of the player's own hand cards, picked automatically on
            // the enemy side.
            var balanceDiff = combatCardsControl.EndTurnBalance();
            // Wrapped in a closure so the balance step can run either directly or after the death
            // animation.
            var endTurnBalance = new System.Action(() =>
            {
                if (balanceDiff <= 0)
                {
                    RootControl.EvtTriggerPlayerEndTurn();
                    return;
                }
                RootModel.StartHandCardSelector(EndTurnCardBalanceFinished,
                    new HandCardSelector.SelectionSetup()
                    {
                        kind = HandCardSelector.Kind.SELF,
                        cardinality = HandCardSelector.Cardinality.COUNT,
                        automatic = RootModel.currentCombatPlayerControl.Model.side == CardsBaseState.Side.Enemy,
                        size = balanceDiff,
                        titleTextId = "hand-card-selector__title--end-turn"
                    });
            });
            // Injury points at or above hand size kill the player: with 5 points and hand size 5
            // the player is marked dead, the death animation plays, and then combat exits on game
            // over or the balance step runs.
            var injury = RootModel.currentCombatPlayerControl.Model.CurrentEffect<InjuryDefinition>();
            if (injury != null && injury.points >= RootModel.currentCombatPlayerControl.Model.handSize)
            {
                RootModel.currentCombatPlayerControl.Model.SetAsDead();
                RootModel.CombatDirector.DeathAnimation(RootModel.currentCombatPlayerControl,
                    () =>
                    {
                        if (RootModel.CheckGameOver()) RootModel.Fire(CardsBaseState.Trigger.Exit);
                        else endTurnBalance();
                    });
            }
            else
                endTurnBalance();
        }

        private void EndTurnCardBalanceFinished()
        {
            // Unregisters this callback, then moves each selected card to the garbage before
            // clearing the selector, so the selection is read before it is lost; end turn fires
            // last.
            RootModel.FinishHandCardSelector(EndTurnCardBalanceFinished, false);
            foreach (var card in RootModel.HandCardSelector.SelectedCards)
            {
                RootModel.currentCombatPlayerControl.combatCardsControl.EvtMoveCardToGarbage(card);
            }

            RootModel.ClearHandCardSelector();
            RootControl.EvtTriggerPlayerEndTurn();
        }

        public override void DeckClicked()
        {
            DeckScreenShow(DeckScreenView.Tab.Deck);
        }

        public override void GarbageClicked()
        {
            DeckScreenShow(DeckScreenView.Tab.Garbage);
        }

        //-

        public override void CurrentPlayerChanged(CombatPlayerControl previousCombatPlayer, CombatPlayerControl currentCombatPlayer)
        {
            // Stored even when null, in which case the table keeps no current player and nothing
            // else is rebound.
            currentPlayerControl = currentCombatPlayer;
            if (currentCombatPlayer is null) return;
            SetCurrentCardsControl(currentCombatPlayer.combatCardsControl);
            // Only a main player becomes the displayed player; for other players the bottom panel,
            // stats and counters stay on the last main player.
            if (!currentCombatPlayer.IsMain()) return;
            
            mainPlayerControl = currentCombatPlayer;
            // Moves the stats subscription from the previous displayed player to the new one, so
            // PlayerStatsChanged follows one player at a time.
            if (!(displayedPlayerControl is null)) displayedPlayerControl.StatsChangeUnsubscribe(PlayerStatsChanged);
            displayedPlayerControl = currentCombatPlayer;
            displayedPlayerControl.StatsChangeSubscribe(PlayerStatsChanged);
            SetDisplayedCardsControl(currentCombatPlayer.combatCardsControl);
            var stats = currentCombatPlayer.GetComponent<CombatPlayerStats>();
            // SetMainPlayer must come before UpdateStats, because the view only updates the panel
            // for stats of its current main player, and it needs the panel made by
            // InitMainBottomPanel.
            View.SetMainPlayer(currentCombatPlayer);
            View.UpdateStats(stats);
            UpdateCardCounters();
        }

        protected override void PlayerStatsChanged(PlayerStatsModel stats)
        {
            View.UpdateStats(stats as CombatPlayerStats);
        }

        public void DeckScreenShow(DeckScreenView.Tab initialTab)
        {
            var screenModel = MainControl.SetHelperScreen<DeckScreenControl>(RootControl.deckScreenHelper);
            // Casts the current stats to CombatPlayerStats and opens the deck screen on the chosen
            // tab with the current cards control's garbage and deck lists.
            var className = ((CombatPlayerStats)RootModel.CurrentPlayersStats()).characterClassName;
            screenModel.ShowScreen(initialTab, currentCardsControl.Garbage().Cards(), currentCardsControl.Deck().Cards(), className);
        }

        public void SideSwitch()
        {
            // Only sets a flag on the view, so the next AnimateTurnInit plays a turn banner.
            View.SideSwitch();
        }

        bool HaxEndTurnSuccess()
        {
            if(!MainControl.haxMode) return false;
            var keyboard = Keyboard.current;
            if (keyboard == null) return false;
            var shift = keyboard.shiftKey.isPressed;
            var space = keyboard.spaceKey.isPressed;
            if (shift && space)
            {
                RootControl.GameOver(true);
                return true;
            }

            return false;
        }

        public override void OnCardSubmit(CardInstanceControl card, BaseEventData baseEventData)
        {
            // Submits are ignored unless activation is allowed, the card belongs to the current
            // player, the queue is unlocked, all interaction is enabled and the state is
            // TurnControl.
            if (!RootModel.ActivableCard())
                return;
            if (RootModel.currentCombatPlayerControl != card.ObtainStats().owner)
                return;
            if (RootModel.IsQueueLocked())
                return;
            if (!RootModel.GetInteractionState().All)
                return;
            if (RootModel.CurrentState() != CardsBaseState.State.TurnControl)
                return;
            
            var cardStats = card.ObtainStats();
            // A card that cannot be activated shows the not-enough-AP message only if it is
            // user-activable and costs more than the player's AP, e.g. cost 3 with 2 AP; other
            // causes give no message.
            if (!cardStats.activable) {
                var ap = RootModel.currentCombatPlayerControl.Model.AP;
                var activable = cardStats.userActivable;
                if (cardStats.APCost() > ap && activable)
                    View.messageNotEnoughAP.Play();
                return;
            }

            // The event is marked as used before the click sound plays and the card becomes the
            // activated card.
            baseEventData.Use();
            if (card.clickEmitter != null)
                card.clickEmitter.Play();
            RootModel.SetActivatedCard(card);
        }

        public override void OnCardInspect(CardInstanceControl card)
        {
            RootControl.ShowCardInspect(card);
        }

        public void OnPlayerInspect(CombatPlayerControl player)
        {
            RootControl.ShowPlayerInspect(player);
        }

        public override void InitTableControlForPlayer(ICardsPlayerControl playerControl)
        {
            // Parents the player's cards under cardsTransform without keeping world position, then
            // wires card manipulation, selection and submit events.
            playerControl.CardsControl().RootTransform().SetParent(cardsTransform, false);
            playerControl.CardManipulationSubscribe(CardsManipulated);
            var combatPlayerControl = playerControl as CombatPlayerControl;
            combatPlayerControl.OnSelectionChangedEvent += OnPlayerSelect;
            combatPlayerControl.OnSubmitEvent += OnPlayerSubmit;
            // Only the main player gets a bottom panel, which SetMainPlayer later looks up.
            if (combatPlayerControl.IsMain())
            {
                View.InitMainBottomPanel(combatPlayerControl);
            }
            
        }

        private void OnPlayerSelect(bool selected, CombatPlayerControl player, BaseEventData pointereventdata)
        {
            if (selected) RootModel.SelectedPlayer(player);
            else
            {
                // A deselect clears the selection only if this player is still the selected one,
                // so a late deselect cannot clear another player's newer selection.
                if(RootModel.SelectedPlayer() == player) RootModel.SelectedPlayer(null);
            }
        }

        private void OnPlayerSubmit(CombatPlayerControl combatPlayerControl, BaseEventData pointereventdata)
        {
            // A player submit counts only while the player side is acting and the player selector
            // is active.
            if (RootModel.CurrentSideIsPlayer() && RootModel.PlayerSelector.IsSelecting())
            {
                RootModel.PlayerSelector.SelectPlayer(combatPlayerControl);
            }
        }
        
        //-

        public override void OnInspect(InputAction.CallbackContext callbackContext)
        {
            if (!callbackContext.action.WasPressedThisFrame())
                return;
            // Unlike right-click, this works only in TurnControl and calls Reset on the action
            // before opening an inspector.
            if (RootModel.CurrentState() != CardsBaseState.State.TurnControl)
                return;

            var card = RootModel.SelectedCard();
            if (!(card is null)) {
                callbackContext.action.Reset();
                OnCardInspect(card);
                return;
            }

            var player = RootModel.SelectedPlayer();
            if (!(player is null) && player.Model.side == CardsBaseState.Side.Enemy) {
                callbackContext.action.Reset();
                OnPlayerInspect(player);
                return;
            }
        }

        public override void OnInteractionChange(CardsBaseState.Interaction stats)
        {
            // The players part of the interaction state goes to the avatars before the base
            // handling.
            RootControl.avatarsControl.UpdateInteraction(stats.Players);
            base.OnInteractionChange(stats);
        }

        //-

        public void OnAbilityInspectAction(InputAction.CallbackContext callbackContext)
        {
        }
    }
}
