/*
 * Card queue item that damages either the card owner or the latest chosen target list. It builds a
 * DamageSetup from its own fields and passes that to per-target hit calculation. With animation
 * on, the combat director plays the hits and AnimateCallback finishes the item. Otherwise hits are
 * applied at once in a loop. In both paths, dead targets are logged as TargetKilled card
 * modifiers, and QueueItemCompleted is called exactly once so the queue can advance.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using Cards;

// This script is how the QueueItem deals damage in a card based on the container stored.

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    /// <summary> The class used to store the damage card queue item object. </summary>
    public class DealDamage : Item<CombatState> {
        // Damage related serialized fields.
        public int damageHp;
        public bool ignoreShield;
        public bool ignoreStealth;
        public bool ignorePayback;
        public bool giveStun;
        public bool attackerKeepStealth;
        public bool animate;
        public string animationTimeline;
        public bool useDamageModifier;
        /// <summary>
        /// True targets only the card owner; false uses the newest CombatPlayersModifier from the
        /// queue.
        /// </summary>
        public bool self;
        private int animationTargetIndex;

        #region AnimationVariables

        /// <summary>
        /// Kept so AnimateCallback, which runs later, can reach the queue and signal completion.
        /// </summary>
        private CombatState _state;
        private CombatPlayerControl attacker;
        /// <summary>
        /// Kept for AnimateCallback, which checks these same players for deaths after the
        /// animation.
        /// </summary>
        private List<CombatPlayerControl> _playerSelection;
        
        #endregion

        public override void Process(CombatState state) {
            _state = state;

            _playerSelection = new List<CombatPlayerControl>();

            if (self) {
                _playerSelection.Add((CardControl().ObtainStats().owner as CombatPlayerControl)!);
            } else {
                // Last() throws if no CombatPlayersModifier is present, so a targeting item must
                // run earlier in the card's queue.
                _playerSelection = state.QueueHandler().CardModifiers<CardInstanceStats.CombatPlayersModifier>().Last()
                    .players;
            }

            attacker = state.currentCombatPlayerControl;

            List<CardInstanceStats.DamageModifier> damageModifiers
                = state.QueueHandler().CardModifiers<CardInstanceStats.DamageModifier>();

            // One DamageSetup is built per Process and shared by every target; only the modifiers
            // and the target change the final number.
            DamageItem damageItem = Damage();

            if (animate) {
                // if the player doesn't have any valid targets for the card
                if (_playerSelection.Count == 0) {
                    state.QueueItemCompleted();
                    return;
                }

                // Play the animation 
                AttackAnimation animationArgs = new AttackAnimation {
                    attacker = attacker,
                    card = CardControl(),
                    targets = _playerSelection.Select(player => new AttackTarget {
                        hitFinished = false,
                        deathFinished = true,
                        paybackHitFinished = true,
                        targetPlayerControl = player
                    }).ToList(),
                    sequential = false,
                    damageItem = damageItem,
                    damageModifiers = damageModifiers,
                    currentAttackAnimationFinished = false,
                    attackerDeathFinished = true,
                    currentPaybackerFinished = true,
                    completed = false,
                    paybackers = new List<AttackTarget>()
                };
                // Completion is handed to the callback; the return below skips the
                // QueueItemCompleted at the end so it is not signalled twice.
                animationArgs.Callback += AnimateCallback;
                state.CombatDirector.AttackAnimation(animationArgs);
                return;
            } else {
                foreach (CombatPlayerControl playerControl in _playerSelection) {
                    // Damage is computed per target, so modifiers depending on attacker or target
                    // can give each target a different amount.
                    int exactDamage = CardControl().CalculateHitDamage(damageItem, attacker, playerControl, damageModifiers);
                    playerControl.TakeHit(attacker, exactDamage, ignoreShield, ignoreStealth: ignoreStealth,
                        applyPayback: !ignorePayback, giveStun: giveStun, keepStun: false, attackerKeepStealth: attackerKeepStealth);

                    // Death is checked right after the hit, and the TargetKilled entry is added to
                    // the card modifiers for later queue items to read.
                    if (playerControl.Model.Alive == false) {
                        _state.QueueHandler().CardModifiers().Add(
                            new CardInstanceStats.TargetKilled {target = playerControl});
                        // Custom logger for targets that died from this card.
                    }

                    // Stops hitting further targets once the attacker is dead, which a payback hit
                    // from this target can cause.
                    if (state.currentCombatPlayerControl.Model.Alive == false) {
                        break;
                    }
                }
            }

            state.QueueItemCompleted();
        }

        /// <summary>
        /// Runs after the director finishes the attack. Deaths are only checked here, so every
        /// killed target is recorded in one pass.
        /// </summary>
        private void AnimateCallback() {
            // the attack animation might have killed some player controls, so we have to enter them into the log as such.
            foreach (CombatPlayerControl playerControl in _playerSelection) {
                if (playerControl.Model.Alive == false) {
                    _state.QueueHandler().CardModifiers().Add(
                        new CardInstanceStats.TargetKilled { target = playerControl });
                    // Custom logger for targets that died from this card.
                }
            }

            _state.QueueItemCompleted();
        }

        /// <summary> Gets the damageItem holder </summary>
        public DamageItem Damage() {
            // A new DamageSetup is made on each call, so changes made to the returned object do
            // not change this item's fields.
            return new DamageSetup {
                damageHP = damageHp,
                ignoreShield = ignoreShield,
                ignoreStealth = ignoreStealth,
                ignorePayback = ignorePayback,
                attackerKeepStealth = attackerKeepStealth,
                giveStun = giveStun,
                animate = animate,
                animationTimeline = animationTimeline,
                useDamageModifier = useDamageModifier
            };
        }
    }
}
