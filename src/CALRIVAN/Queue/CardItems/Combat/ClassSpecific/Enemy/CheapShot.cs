/*
 * Adds bonus damage per target equal to how many of six status effects that target has.
 * UpdateModifiers attaches a modifier with no targets, which adds nothing. Process then fills it
 * in from the last CombatPlayersModifier on the queue, so the bonus takes effect only at
 * resolution.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class CheapShot : Item<CombatState>
    {
        private CheapShotModifier _currentModifier;
        
        public override void Process(CombatState state)
        {
            var targeting = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
            _currentModifier.UpdateTargets(targeting.players);
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            _currentModifier = new CheapShotModifier() {
                id = "cheap_shot"
            };
            // Starting with an empty target list means Apply adds 0 until Process supplies the
            // chosen targets.
            _currentModifier.UpdateTargets(new List<CombatPlayerControl>());
            stats.AddModifier(_currentModifier);
            walker.Next();
        }
        
        public class CheapShotModifier : DamageModifier
        {
            private Dictionary<CombatPlayerControl, int> _damage = new Dictionary<CombatPlayerControl, int>();
            
            /// <summary>
            /// Targets missing from the table, and a null target, get no bonus.
            /// </summary>
            public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
            {
                return currentDamage + (target != null && _damage.ContainsKey(target) ? _damage[target] : 0);
            }

            /// <summary>
            /// Rebuilds the table from scratch. A target with Slow and Bleed gets +2, and one with
            /// all six effects gets +6.
            /// </summary>
            public void UpdateTargets(List<CombatPlayerControl> targets)
            {
                _damage.Clear();
                foreach (var target in targets) {
                    var damage = 0;
                    if (target.Model.CurrentEffect<SlowDefinition>() != null) { damage++; }
                    if (target.Model.CurrentEffect<ToxicDefinition>() != null) { damage++; }
                    if (target.Model.CurrentEffect<BleedDefinition>() != null) { damage++; }
                    if (target.Model.CurrentEffect<BurnDefinition>() != null) { damage++; }
                    if (target.Model.CurrentEffect<StunDefinition>() != null) { damage++; }
                    if (target.Model.CurrentEffect<InjuryDefinition>() != null) { damage++; }
                    _damage[target] = damage;
                }
            }
        }
    }
}
