/*
 * Asks the player to choose target players and records the choice as a CombatPlayersModifier,
 * which the status-effect items read with Last(). If the queue has started, the modifier goes on
 * the queue's card modifiers; otherwise it goes on the card's own stats. The queue lock can be
 * lifted while selecting and is put back on completion. The class also reports how its activation
 * should behave and lets outside code confirm the selection.
 */
#nullable enable
using System.Collections.Generic;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Interaction;
using static CALRIVAN.Interaction.PlayerSelector;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectTargetPlayer : Item<CombatState>, ISelectorItem
    {
        private bool _subscribed;
        private CombatState _state = null!;
        private List<CombatPlayerControl>? _selectedPlayers;
        public Kind targetKind;
        public Cardinality targetCardinality;
        public bool automatic;
        /// <summary>
        /// When set, the queue lock is released while the selector is open and set again once
        /// selection completes.
        /// </summary>
        public bool temporaryUnlockQueue;

        public override void Process(CombatState state)
        {
            _state = state;
            _subscribed = true;
            var setup = new SelectionSetup
            {
                automatic = automatic,
                kind = targetKind,
                cardinality = targetCardinality,
                activationPoint = CardControl().ObtainView().activationLinePoint,
            };
            _state.StartPlayerSelector(SelectionComplete, setup);
            if (temporaryUnlockQueue)
            {
                _state.SetQueueLock(false); 
            }
        }

        public void SelectionComplete()
        {
            _subscribed = false;
            // The selected players are copied into a new list for the modifier.
            var playerCards = new List<CombatPlayerControl>();
            playerCards.AddRange(_state.PlayerSelector.SelectedPlayers);
            var modifier = new CombatPlayersModifier
            {
                id = "player_selection",
                players = playerCards,
            };
            // Where the selection is stored depends on whether the queue is running: queue-level
            // modifiers during play, the card's stats before that.
            if (_state.QueueStarted())
            {
                _state.QueueHandler().CardModifiers().Add(modifier);
            }
            else
            {
                CardControl().ObtainStats().AddModifier(modifier);
            }

            _state.FinishPlayerSelector(SelectionComplete);
            if (temporaryUnlockQueue)
            {
                // This restores the lock released in Process; it runs before QueueItemCompleted so
                // the next item starts with the queue locked again.
                _state.SetQueueLock(true); 
            }
            _state.QueueItemCompleted();
        }

        public override void OnRemoveFromQueue()
        {
            if (_state is null) return;
            if (_subscribed)
            {
                _state.FinishPlayerSelector(SelectionComplete);
            }
            // Removal does not restore the queue lock that Process may have released.
            _state.ClearPlayerSelector();
        }

        public ISelectorItem.ActivationMode GetActivationMode()
        {
            // Choosing all players or only oneself needs no aimed pick, so those cases follow the
            // mouse; every other case is static.
            if (targetCardinality == Cardinality.ALL || targetKind == Kind.SELF) return ISelectorItem.ActivationMode.MouseFollow;
            return ISelectorItem.ActivationMode.Static;
        }
        
        public void Confirm()
        {
            // This hands confirmation to the player selector, which is expected to lead to
            // SelectionComplete.
            _state.PlayerSelector.ConfirmSelection();
        }
    }
}
