/*
 * A hacking card queue item that lets the player pick one node and holds the queue until the pick
 * is made. Process starts the node selector with SelectionComplete as its callback and does not
 * complete the item itself. SelectionComplete then cancels the card, discards it or completes the
 * item. If the queue is cleared during selection, OnRemoveFromQueue detaches the callback and
 * clears the selector.
 */
using System.Linq;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Interaction;
using CALRIVAN.Queue.CardItems.Combat.Targeting;
using CALRIVAN.Queue.CardItems.Hacking.StatusEffect;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Hacking.Targeting
{
    public class SelectTargetNode : Item<HackingState>, ISelectorItem {
        private HackingState _state;
        public HackingNodeSelector.Kind targetKind;
        public bool ignoreGuardians;
        public bool temporaryUnlockQueue;
        /// <summary>
        /// True from Process until SelectionComplete runs, so OnRemoveFromQueue detaches only a
        /// callback that is still attached.
        /// </summary>
        private bool _subscribed;

        public override void Process(HackingState state)
        {
            _state = state;
            _subscribed = true;

            // True when the queued card carries any VirusCardModifier, such as the ones the
            // install items add.
            var virusActive = state.QueueHandler().CardModifiers<VirusCardModifier>().Count > 0;
            var activationPoint = CardControl().ObtainView().activationLinePoint;
            _state.StartNodeSelector(SelectionComplete, targetKind, 1, ignoreGuardians,
                virusActive, activationPoint);
            if (temporaryUnlockQueue)
            {
                // The queue is unlocked during selection only when temporaryUnlockQueue is set,
                // and only the completing branch below locks it again.
                _state.SetQueueLock(false);
            }
        }

        public void SelectionComplete()
        {
            _subscribed = false;
            _state.FinishNodeSelector(SelectionComplete);
            if (_state.nodeSelector.SelectedNodes.Count == 0)
            {
                _state.SetActivatedCard(null, null);
            }
            else if (_state.nodeSelector.SelectedNodes.Count == 1 && _state.nodeSelector.SelectedNodes.First() == _state.trashNode)
            {
                // Picking only the trash node discards the card, and Discarded clears the
                // activated card once the move animation calls back.
                _state.CurrentPlayersCardsControl().EvtMoveCardToGarbage(CardControl(), new Animation.Callback(Discarded));
            }
            else
            {
                if (temporaryUnlockQueue)
                {
                    _state.SetQueueLock(true);
                }
                _state.QueueItemCompleted();
            }
        }

        /// <summary>
        /// A null state means Process never ran, so there is no selector to clear.
        /// </summary>
        public override void OnRemoveFromQueue()
        {
            if (_state == null)
                return;
            if (_subscribed)
                _state.FinishNodeSelector(SelectionComplete);
            _state.ClearNodeSelector();
        }

        private void Discarded()
        {
            _state.SetActivatedCard(null, null);
        }

        public ISelectorItem.ActivationMode GetActivationMode() => ISelectorItem.ActivationMode.Static;
        public void Confirm()
        {
        }
    }
}
