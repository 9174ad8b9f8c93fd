/*
 * When processed, this item attaches an effect to the current combat player that hooks two queues:
 * at each turn start it draws a card before letting the turn-start queue continue, and on unequip
 * it watches for its own card. Unequipping that card removes both hooks, which ends the extra
 * draw. Every hook passes its payload to Next so later hooks still run.
 */
using System;
using System.Collections.Generic;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Cards;
using Logic.Turn;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class Fletcher : GunItem
    {
        [Serializable]
        public class FletcherDefinition : Agents.Common.PlayerStatsModel.EffectDefinition
        {
            private UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _turnInitHook;
            private UpdateQueue<Agents.Common.ICardsControl, Agents.Common.Cards.CardInstance.CardInstanceControl>.UpdateHook _unequipHook;
            private CombatState _state;
            private Agents.Common.Cards.CardInstance.CardInstanceControl _cardPlayed;

            public void Init(CombatPlayerControl owner, CombatState state)
            {
                Init(owner);
                _state = state;
                _turnInitHook = new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(CombatPlayerControl.TurnInitFletcherId, CombatPlayerControl.TurnInitFletcherPriority, TurnInitQueueHook);
                _unequipHook = new UpdateQueue<Agents.Common.ICardsControl, Agents.Common.Cards.CardInstance.CardInstanceControl>.UpdateHook(Agents.Common.ICardsControl.UnequipCardFletcherId, Agents.Common.ICardsControl.UnequipCardFletcherPriority, UnequipCardQueueHook);
                owner.turnInitQueue.AddHook(_turnInitHook);
                owner.combatCardsControl.UnequipCardQueue().AddHook(_unequipHook);
            }
            
            private void TurnInitQueueHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue,
                CombatState payload)
            {
                // The queue only advances inside the draw's animation callback, so the rest of
                // turn start waits until the drawn card's animation finishes.
                owner.combatCardsControl.EvtDrawCard(null, new Animation.Callback(new Animation.Callback.CallbackEvent(() =>
                {
                    queue.Next(payload);
                })));
            }

            private void UnequipCardQueueHook(Agents.Common.ICardsControl cardsControl, UpdateQueue<Agents.Common.ICardsControl, Agents.Common.Cards.CardInstance.CardInstanceControl> updateQueue,
                Agents.Common.Cards.CardInstance.CardInstanceControl unequippedCard)
            {
                // Other cards pass through untouched; only the card this effect was built for
                // detaches the hooks.
                if (unequippedCard != card)
                {
                    updateQueue.Next(unequippedCard);
                    return;
                }
                // Both hooks are removed before forwarding, so no further turn-start draws come
                // from this effect.
                _owner.turnInitQueue.RemoveHook(_turnInitHook);
                _owner.combatCardsControl.UnequipCardQueue().RemoveHook(_unequipHook);
                updateQueue.Next(unequippedCard);
            }
        }

        public override void Process(CombatState state)
        {
            // The card is set before Init so the unequip hook can compare against it.
            var effect = new FletcherDefinition { card = CardControl() };
            state.currentCombatPlayerControl.Model.AddEffect(effect);
            effect.Init(state.currentCombatPlayerControl, state);
            
            // Completion is signalled right away, because the hooks act on later queue runs and
            // not during this call.
            state.QueueItemCompleted();
        }
    }
}
