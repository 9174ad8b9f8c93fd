/*
 * Drives an AI player's combat turn through a private action queue. UpdateIntents plans the turn
 * ahead and shows that plan. On TurnControl, and again on each QueueEnded, the controller either
 * plays the next planned card or, once the plan is empty, ends the turn. Requests for a target,
 * deck card or hand card are answered by enqueuing automatic selections, so every step runs in
 * order through the same queue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players.Cards;
using AlvoNia.Agents.Common.Cards;
using CALRIVAN;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Interaction;
using CALRIVAN.Interaction.DeckCardSelector;
using UnityEngine;

namespace Logic.Player
{
    public class AIPlayerController : PlayerController
    {
        private Queue<IEnumerator> _coroutineQueue = new Queue<IEnumerator>();
        private List<AICardIntent> _intents = new List<AICardIntent>();

        /// <summary>
        /// _turnControl is set by the first TurnControl call and cleared by TurnEnd, so repeated
        /// TurnControl calls within one turn start the cycle only once.
        /// </summary>
        private bool _turnControl;
        /// <summary>
        /// _turnEnd stays true from the start of ActionDoEndTurn until EndTurn has run, and while
        /// it is true IsActionable refuses to play any further card.
        /// </summary>
        private bool _turnEnd;
        
        private ActionQueue ActionQueue;

        private void Awake()
        {
            ActionQueue = new ActionQueue("ai player queue " + gameObject.name, this);
        }

        public override void TurnInit()
        {
            Debug.Log("AI player " + name + " controller turn init");
            // Only the indicator objects are destroyed; the planned intents stay in place, so they
            // are still played during this turn.
            HideIntents();
        }

        public override void TurnControl()
        {
            if (_turnControl == false)
            {
                _turnControl = true;
                Debug.Log("AI player " + name + " controller turn control");
                CheckIntentsOrEndTurn();
            }
        }

        public override void QueueEnded()
        {
            Debug.Log("AI player " + name + " controller queue ended");
            CheckIntentsOrEndTurn();
        }

        private void CheckIntentsOrEndTurn()
        {
            if (IsActionable())
            {
                ActionQueue.Enqueue(ActionNext());
            }
            else
            {
                ActionQueue.Enqueue(ActionDoEndTurn());
            }
        }

        public override void CardActivated(CardInstanceControl cardInstanceControl)
        {
            // Inside the queued action, a non-null card queues an automatic target selection
            // behind anything already queued, and then the base handler runs at once.
            ActionQueue.Enqueue(ActionQueue.CreateAction(() =>
            {
                if (cardInstanceControl != null)
                {
                    ActionQueue.Enqueue(ActionDoPlayerSelection());
                }
                base.CardActivated(cardInstanceControl);
            }));
        }

        public override void PlayerSelection()
        {
            if (combatState.QueueWaitingForInitialTarget())
            {
                return;
            }
            
            Debug.Log("player controller player selection");
            ActionQueue.Enqueue(ActionDoPlayerSelection());
        }

        public override void DeckCardSelection()
        {
            Debug.Log("player controller player selection");
            ActionQueue.Enqueue(ActionDoDeckCardSelection());
        }

        public override void HandCardSelection()
        {
            Debug.Log("player controller player selection");
            ActionQueue.Enqueue(ActionDoHandCardSelection());
        }

        public override void TurnEnd()
        {
            _turnControl = false;
        }

        private bool IsActionable()
        {
            if (_turnEnd)
            {
                return false;
            }

            return _intents.Any();
        }

        private IEnumerator ActionNext()
        {
            // Each call consumes one intent whether or not it can be played, so an unplayable card
            // is dropped from the plan.
            var intent = _intents.First();
            _intents.Remove(intent);

            var stats = intent.card.ObtainStats();

            // The plan was made against a forecast budget, so the card is checked again against
            // current AP and its activable flag. For example, a planned card costing 2 is skipped
            // when the player has only 1 AP left.
            if (stats.APCost() <= playerControl.Model.AP && stats.activable)
            {  
                combatState.SetActivatedCard(intent.card, ActionQueue.ResumeCallback());
            }
            else
            {
                // Instead of playing this card, the next step is enqueued at once: the following
                // intent, or the end of the turn when the plan is empty.
                CheckIntentsOrEndTurn();   
            }

            yield return null;
        }
        
        private IEnumerator ActionDoPlayerSelection()
        {
            PlayerSelector playerSelector = combatState.PlayerSelector;
            // Automatic selection is requested only when the selector is not already complete, so
            // a repeated request does nothing.
            if (!playerSelector.IsSelectionComplete())
            {
                playerSelector.AutomaticSelection();
            }
            yield return null;
        }
        
        private IEnumerator ActionDoDeckCardSelection()
        {
            DeckCardSelector deckCardSelector = combatControl.Model.DeckCardSelector;
            
            deckCardSelector.AutomaticSelection();
            // Holds the queue for combatControl.AIWaitTime seconds after the automatic choice is
            // made.
            yield return new WaitForSeconds(AIWaitTime());
        }

        private IEnumerator ActionDoHandCardSelection()
        {
            HandCardSelector handCardSelector = combatControl.Model.HandCardSelector;

            if (!handCardSelector.IsSelectionComplete())
            {
                handCardSelector.AutomaticSelection();
            }
            
            yield return new WaitForSeconds(AIWaitTime());
        }
        
        private IEnumerator ActionDoEndTurn()
        {
            // The flag is raised before the one-frame yield, so a QueueEnded that arrives in the
            // meantime finds IsActionable false and plays no card.
            _turnEnd = true;
            Debug.Log("player controller do end turn");
            _coroutineQueue.Clear();
            yield return null;
            EndTurn();
        }

        private CombatCardsControl CurrentCards()
        {
            return combatState.currentCombatPlayerControl.combatCardsControl;
        }
        
        private void EndTurn()
        {
            combatControl.combatTableControl.EndTurnClicked();
            _turnEnd = false;
        }

        private float AIWaitTime()
        {
            return combatControl.AIWaitTime;
        }

        private IEnumerator WaitFor(float seconds)
        {
            Debug.Log($"wait for {seconds} starts");
            yield return new WaitForSeconds(seconds);
            Debug.Log($"wait for {seconds} ended");
        }

        /// <summary>
        /// Rebuilds the plan from scratch. Old indicators are destroyed, the AP budget is MaxAP
        /// plus haste points minus slow points, and the resulting intents are shown on the HUD. For
        /// example, MaxAP 3 with haste 1 and slow 2 gives a budget of 2.
        /// </summary>
        public void UpdateIntents()
        {
            ClearIntents();
            
            int remainingAP = playerControl.Model.MaxAP;

            var haste = playerControl.Model.CurrentEffect<HasteDefinition>();
            var slow = playerControl.Model.CurrentEffect<SlowDefinition>();

            if (haste != null)
            {
                remainingAP += haste.points;
            }
            if (slow != null)
            {
                remainingAP -= slow.points;
            }

            var currentHand = playerControl.combatCardsControl.Hand().Cards();

            var indicatorsGroup = playerControl.ObtainView().viewHUD.indicatorsGroup;
            var indicatorsGroupTransform = indicatorsGroup.transform;
            var indicatorsTooltipsParent = playerControl.ObtainView().viewHUD.indicatorsTooltipsParent;

            AIIntentsContext context = new AIIntentsContext
            {
                playerControl = playerControl,
                remainingAP = remainingAP,
                currentHand = currentHand,
            };

            _intents = context.GenerateIntents(indicatorsGroupTransform, indicatorsTooltipsParent);
            
            playerControl.ObtainView().viewHUD.SetIntents(_intents);
        }

        private void HideIntents()
        {
            foreach (var intent in _intents)
            {
                Destroy(intent.indicator.tooltip.gameObject);
                Destroy(intent.indicator.gameObject);
                // The intents stay in the list with null indicators, which is why ClearIntents
                // skips null ones.
                intent.indicator = null;
            }
        }
        
        private void ClearIntents()
        {
            foreach (var intent in _intents)
            {
                if (intent.indicator != null)
                {
                    Destroy(intent.indicator.tooltip.gameObject);
                    Destroy(intent.indicator.gameObject);
                }
            }
            
            _intents.Clear();
        }
    }
}
