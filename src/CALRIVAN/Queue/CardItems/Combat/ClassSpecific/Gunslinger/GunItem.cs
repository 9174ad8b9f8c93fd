/*
 * Base for equippable guns that supplies the unequip sequence they share. OnUnequip clears the
 * owner's equipment and sends the gun card to the garbage. When that move calls back,
 * DiscardedCallback runs the owner's unequip queue for the gun, whose hooks let each gun effect
 * remove itself. UnequippedCallback then makes the gun deal 2 HP to a random living character on
 * the owner's own side with the rearm animation. Only after that animation calls back is the
 * caller's callback invoked, with state and callback held in fields between the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using Logic.Turn;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public abstract class GunItem : EquipmentItem
    {
        /// <summary>
        /// One generator shared by all guns, used to pick the unequip target.
        /// </summary>
        private static Random _rand = new Random();
        /// <summary>
        /// Timeline name passed to the damage setup for the unequip hit.
        /// </summary>
        public string rearmAnimation;

        private Animation.Callback _unequipCallback;
        private CombatState _state;

        /// <summary>
        /// The state and callback are stored first because the later steps run from callbacks that
        /// have no access to these arguments.
        /// </summary>
        public override void OnUnequip(CombatState state, Animation.Callback callback)
        {
            _state = state;
            _unequipCallback = callback;
            var gun = CardControl();
            var combatPlayer = CardControl().ObtainStats().owner as CombatPlayerControl;
            combatPlayer.Model.Equipment = null;
            combatPlayer.CardsControl().EvtMoveCardToGarbage(gun, new Animation.Callback(DiscardedCallback));
        }

        private void DiscardedCallback()
        {
            var gun = CardControl();
            var combatPlayer = CardControl().ObtainStats().owner as CombatPlayerControl;
            // The lambda given to Execute continues the sequence in UnequippedCallback, with the
            // gun card as the queue payload.
            combatPlayer.CardsControl().UnequipCardQueue().
                Execute((cardsControl, queue, card) => { UnequippedCallback(cardsControl, queue, card); }, gun);
        }

        private void UnequippedCallback(ICardsControl cardsControl,
            UpdateQueue<ICardsControl, CardInstanceControl> queue, CardInstanceControl card)
        {
            var combatPlayer = CardControl().ObtainStats().owner as CombatPlayerControl;
            var targets = new List<AttackTarget>();

            // Chooses the owner's own side: an Enemy owner draws from enemyCharacters, any other
            // side from humanCharacters. Dead characters are filtered out before _rand.Next(count)
            // picks one, for example an index from 0 to 2 for three living characters.
            List<CombatPlayerControl> characters = combatPlayer.Model.side == CardsBaseState.Side.Enemy
                ? _state.enemyCharacters
                : _state.humanCharacters;
            characters = characters.
                Where(
                    player => player.Model.Alive).
                ToList();
            targets.Add(
                new AttackTarget
                {
                    hitFinished = false,
                    deathFinished = true,
                    paybackHitFinished = true,
                    targetPlayerControl = characters[_rand.Next(characters.Count)]
                });
            // A flat 2 HP hit with useDamageModifier false, animated with rearmAnimation.
            var hitData = new DamageSetup()
            {
                damageHP = 2,
                ignoreShield = false,
                ignoreStealth = false,
                ignorePayback = false,
                attackerKeepStealth = false,
                giveStun = false,
                animate = true,
                animationTimeline = rearmAnimation,
                useDamageModifier = false
            };
            var attackAnimation = new AttackAnimation()
            {
                attacker = combatPlayer,
                card = CardControl(),
                targets = targets,
                sequential = false,
                damageItem = hitData,
                damageModifiers = new List<CardInstanceStats.DamageModifier>(),
                currentAttackAnimationFinished = false,
                attackerDeathFinished = true,
                currentPaybackerFinished = true,
                completed = false,
                paybackers = new List<AttackTarget>()
            };
            attackAnimation.Callback += AttackAnimateCallback;
            _state.CombatDirector.AttackAnimation(attackAnimation);
        }

        /// <summary>
        /// Ends the unequip by handing control back to whoever called OnUnequip; nothing happens if
        /// no callback was given.
        /// </summary>
        public void AttackAnimateCallback()
        {
            _unequipCallback?.Invoke();
        }
    }
}
