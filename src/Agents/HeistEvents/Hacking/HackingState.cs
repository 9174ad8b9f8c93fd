/*
 * State machine for a hacking session: it tracks turns left, the node graph, objective status and
 * which card is selected or activated. Init must run first, because it starts the machine, stores
 * the HackingControl that every accessor reads, builds the queue handler and collects nodes and
 * connections from child objects. Card activation works as a toggle that feeds the table control
 * and the effect queue. Node selection wraps the selector between the OpenSelector and
 * ExitSelector triggers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Hacking.Nodes;
using Agents.Misc;
using Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using UnityEngine;

namespace Agents.HeistEvents.Hacking
{
    public class HackingState : CardsBaseState
    {
        private HackingControl _hackingControl;

        public HackingNodeInitControl initialNode;
        public HackingNodeTrashControl trashNode;

        public List<HackingNodeControl> nodes;
        public List<HackingNodeConnection> connections;

        public CALRIVAN.Interaction.HackingNodeSelector nodeSelector;

        public bool objectivesCompleted;
        public bool objectivesFailed;

        public bool preview;

        protected override ICardsScreenControl CardsScreenControl()
        {
            return this._hackingControl;
        }

        /// <summary>
        /// currentTurn counts the turns left: each loop end takes one off and adds a round before
        /// the base logic runs. After Init with turnLimit 3, it reaches 0 after three loop ends,
        /// and CheckGameOver then reports true.
        /// </summary>
        public override void OnLoopTurnEnd()
        {
            currentTurn--;
            round++;
            base.OnLoopTurnEnd();
        }

        public void Init(HackingControl control, int turnLimit)
        {
            InitMachine();

            this._hackingControl = control;
            this._queueHandler = new CALRIVAN.Queue.QueueHandler(control, this);

            _selectedCard = null;
            _activatedCard = null;
            _activableCard = true;

            currentTurn = turnLimit;


            // Parameterless GetComponentsInChildren skips components on inactive objects, so only
            // active nodes and connections are listed.
            nodes = GetComponentsInChildren<HackingNodeControl>().ToList();
            connections = GetComponentsInChildren<HackingNodeConnection>().ToList();
        }

        /// <summary>
        /// Only primary objectives count. Any that is inaccessible or destroyed sets
        /// objectivesFailed, and any that is not captured clears objectivesCompleted. With no
        /// primaries it returns true. Example: one captured and one open, accessible node gives
        /// failed false, completed false, result false.
        /// </summary>
        public bool CheckObjectives()
        {
            objectivesFailed = false;
            objectivesCompleted = true;
            
            List<HackingNodeControl> primaryObjectives = nodes.Where(node => node.objectiveType == CALRIVAN.Serialization.ObjectiveType.Primary).ToList();
            
            foreach (HackingNodeControl objective in primaryObjectives)
            {
                if (!objective.CurrentStats().accessible || objective.CurrentStats().state == global::AlvoNia.Agents.HeistEvents.Hacking.Nodes.HackingNodeState.Destroyed)
                    objectivesFailed = true;
                
                if (objective.CurrentStats().state != global::AlvoNia.Agents.HeistEvents.Hacking.Nodes.HackingNodeState.Captured)
                    objectivesCompleted = false;
            }

            return !objectivesFailed && objectivesCompleted;
        }

        public override bool CheckGameOver()
        {
            return currentTurn <= 0;
        }

        public override Agents.Common.ICardsControl CurrentPlayersCardsControl()
        {
            return this._hackingControl.cardsControl;
        }

        public override PlayerStatsModel CurrentPlayersStats()
        {
            return this._hackingControl.playerModel;
        }

        public void StartNodeSelector(CALRIVAN.Interaction.ISelector.SelectionEvent selectionEvent, CALRIVAN.Interaction.HackingNodeSelector.Kind kind, int size, bool ignoreGuardians, bool virusSelector, Transform activationPoint)
        {
            // The trigger fires before the selector is configured and started.
            Fire(CardsBaseState.Trigger.OpenSelector);
            nodeSelector.SetSelection(kind, size, ignoreGuardians, virusSelector, activationPoint);
            nodeSelector.StartSelection(selectionEvent);
        }

        public void FinishNodeSelector(CALRIVAN.Interaction.ISelector.SelectionEvent selectionEvent)
        {
            nodeSelector.FinishSelection(selectionEvent);
            // ExitSelector fires only while the machine is still in CardSelector.
            if (CurrentState() == State.CardSelector)
                Fire(CardsBaseState.Trigger.ExitSelector);
        }

        public void ClearNodeSelector()
        {
            nodeSelector.Clear();
        }

        public override void SelectedCard(CardInstanceControl card)
        {
            _selectedCard = card;
            // The activate prompt is enabled only when a card is selected, the state is
            // TurnControl and the player's side is current.
            this.MainGamepadBarState().ById("card_activate").SetEnabled(card != null && this.CurrentState() == CardsBaseState.State.TurnControl &&  this.CurrentSideIsPlayer());
        }

        public override void SetActivatedCard(CardInstanceControl card, Animation.Callback callback = null)
        {
            // A previously active card is deactivated first: its queue object is cleared and
            // CardQueue is left.
            if (_activatedCard != null)
            {
                _activatedCard.EvtSetActivated(false);
                _hackingControl.tableControl.CardDeactivated(_activatedCard, true);
                QueueObjectInit(null);
                if (CurrentState() == State.CardQueue)
                    Fire(CardsBaseState.Trigger.ExitQueue);
            }

            // The check compares against the previous card, so passing the active card again
            // leaves no card active; null also clears it.
            _activatedCard = card != null && card != _activatedCard ? card : null;

            if (_activatedCard != null)
            {
                _activatedCard.EvtSetActivated(true);
                _interactionState.Hand = false;
                _interactionState.BottomPanel = false;

                QueueObjectInit(_activatedCard);

                _hackingControl.tableControl.CardActivated(_activatedCard, new Animation.Callback(() =>
                {
                    // Drops the callback if another activation replaced this card before the table
                    // animation ended.
                    if (_activatedCard != card)
                        return;
                    
                    callback?.Invoke();
                }));
            }
            else
            {
                // With no active card, the hand is reopened and the callback runs at once.
                _interactionState.Hand = true;
                callback?.Invoke();
            }
        }

        public void QueuePreview()
        {
            _queueHandler.StartPreview();
        }
    }
}
