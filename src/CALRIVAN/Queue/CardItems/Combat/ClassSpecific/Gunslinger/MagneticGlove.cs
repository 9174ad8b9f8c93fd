/*
 * Returns a random Gun card from the current player's garbage to their hand. The queue item
 * completes from the move-to-hand callback, or at once when the garbage holds no gun.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Animation;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class MagneticGlove : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var combatCardsControl = state.currentCombatPlayerControl.combatCardsControl;
            var garbageGuns = combatCardsControl.Garbage().Cards()
                .Where(card => card.ObtainStats().type == CardInstanceStats.CardType.Gun).ToList();
            if (garbageGuns.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so with three guns the index is
                // 0, 1 or 2.
                var cardSelected = garbageGuns[Random.Range(0, garbageGuns.Count)];
                combatCardsControl.EvtMoveCardToHand(cardSelected, new Callback(() =>
                {
                    state.QueueItemCompleted();
                }));
            }
            else
            {
                state.QueueItemCompleted();
            }
        }
    }
}
