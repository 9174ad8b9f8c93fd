/*
 * Applies payback to players. The configured points first go through each constant payback
 * modifier on the queue in order, then the result goes to the card's owner (self) or to every
 * player in the newest player selection. The item completes right after that.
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
    public class GivePayback : Item<CombatState>
    {
        public bool self;
        public int points;

        public override void Process(CombatState state)
        {
            var finalValue = points;
            // Each modifier gets the running value, so several modifiers stack in queue order;
            // with none, points goes through unchanged.
            foreach (var modifier in state.QueueHandler().CardModifiers<ConstantEffectModifier<PaybackDefinition>>())
            {
                finalValue = modifier.Apply(finalValue);
            }
            List<CombatPlayerControl> targets;
            if (self is false)
            {
                var lastTargets = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
                // This reuses the modifier's own list rather than copying it.
                targets = lastTargets.players;
            }
            else
            {
                // Self targeting here uses the card's owner, not the player currently acting in
                // the combat state.
                targets = new List<CombatPlayerControl>()
                    {this.CardOwner<CombatPlayerControl>()};
            }
            foreach (var target in targets)
            {
                
                new PaybackDefinition
                {
                    points = finalValue
                }.Init(target);
            }
            state.QueueItemCompleted();
        }
    }
}
