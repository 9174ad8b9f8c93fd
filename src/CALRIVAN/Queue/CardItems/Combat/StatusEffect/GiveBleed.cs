/*
 * Puts a bleed status on players and then tells the queue this item is done. When self is set, the
 * one target is the player currently acting; otherwise every player in the most recent
 * player-selection modifier gets a BleedDefinition carrying the configured points.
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
    public class GiveBleed : Item<CombatState>
    {
        public bool self;
        public int points;

        public override void Process(CombatState state)
        {
            if (self)
            {
                new BleedDefinition
                {
                    points = points
                }.Init(state.currentCombatPlayerControl);
            }
            else
            {
                // Last() picks the newest player selection if several targeting items ran before
                // this one, and it throws on an empty sequence, so a player-selection item must
                // come earlier in the queue.
                var modifier = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
                foreach (var target in modifier.players)
                {
                    new BleedDefinition
                    {
                        points = points
                    }.Init(target);
                }
            }
            state.QueueItemCompleted();
        }
    }
}
