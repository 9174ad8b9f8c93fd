/*
 * Splits a fixed damage pool over the targets chosen for this card, at least one point each and
 * the rest at random. The result is recorded in a damage modifier that adds each target's share.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.Queue.CardItems.Combat;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class Monowire : Item<CombatState>
    {
        public int totalDamage;
        
        public override void Process(CombatState state)
        {
            // Example: totalDamage 5 with two targets gives each target 1, then the 3 remaining
            // points go to random targets.
            var damageToDistribute = totalDamage;
            var players = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players;
            var playersDamageDictionary = new Dictionary<CombatPlayerControl, int>();
            // Dictionary.Add throws on a repeated key, so the targets list must hold each player
            // once. Each target gets 1 even if the pool runs negative.
            foreach (var player in players) {
                damageToDistribute--;
                playersDamageDictionary.Add(player, 1);
            }
            while (damageToDistribute > 0) {
                damageToDistribute--;
                // Random.Range with int arguments excludes the upper bound, so the index is always
                // a valid target.
                playersDamageDictionary[players[Random.Range(0, players.Count)]]++;
            }
            state.QueueHandler().CardModifiers().Add(new MonowireModifier {
                damageToPlayers = playersDamageDictionary
            });
            state.QueueItemCompleted();
        }
        
        public class MonowireModifier : DamageModifier
        {
            public Dictionary<CombatPlayerControl, int> damageToPlayers;
            
            /// <summary>
            /// Adds the precomputed share for the target; a null target leaves damage unchanged.
            /// </summary>
            public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
            {
                if (target == null) {
                    return currentDamage;
                }
                return currentDamage + damageToPlayers[target];
            }
        }
    }
}
