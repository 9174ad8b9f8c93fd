/*
 * Gives every player in the newest player-selection modifier a slow effect with the configured
 * points and turn count, then completes the queue item at once.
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
    public class GiveSlow : Item<CombatState>
    {
        public int points;
        public int turns;

        public override void Process(CombatState state)
        {
            var modifier = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
            foreach (var target in modifier.players)
            {
                new SlowDefinition
                {
                    points = points,
                    turns = turns
                }.Init(target);
            }
            state.QueueItemCompleted();
        }
    }
}
