/*
 * Gives every player in the most recent player-selection modifier a burn of one point lasting one
 * turn, tagged with this item's card control, then completes the queue item straight away.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.StatusEffect
{
    public class GiveBurn : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var modifier = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
            foreach (var target in modifier.players)
            {
                new BurnDefinition
                {
                    // Points and turns are fixed here, so every card that uses this item burns for
                    // exactly the same amount.
                    points = 1,
                    turns = 1,
                    card = CardControl()
                }.Init(target);
            }
            state.QueueItemCompleted();
        }
    }
}
