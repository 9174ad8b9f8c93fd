/*
 * Gives shield points to players and can play a shield animation. The configured amount goes
 * through every ShieldModifier, then goes to the card owner (self) or to the newest player
 * selection. When animate is set, the item completes only when the animation's callback fires;
 * otherwise it completes at once.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.StatusEffect
{
    public class GiveShield : Item<CombatState>
    {
        /// <summary>
        /// When true, completion waits for the ShieldAnimation callback instead of happening in
        /// Process.
        /// </summary>
        public bool animate;
        public string animationTimeline = null!;
        public int shieldPoints;
        public bool self;
        private CombatState _state = null!;

        public override void Process(CombatState state)
        {
            var finalValue = shieldPoints;
            foreach (var shieldModifier in state.QueueHandler().CardModifiers<ShieldModifier>())
            {
                // Each Apply gets both the unmodified shieldPoints and the running result, so a
                // modifier can work from the base value or from what earlier modifiers produced.
                finalValue = shieldModifier.Apply(shieldPoints, finalValue);
            }
            List<CombatPlayerControl> targets;
            if (self)
            {
                // The owner is taken from the card control's stats and cast with as.
                targets = new List<CombatPlayerControl>() { CardControl().ObtainStats().owner as CombatPlayerControl };
            }
            else
            {
                var modifier = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
                targets = modifier.players;
            }
            foreach (var target in targets)
            {
                // Shield points are granted before any animation starts, so the values are already
                // in place while it plays.
                target.GiveShield(finalValue);
            }
            if (animate)
            {
                // Stored only on the animated path, because AnimateCallback needs it after Process
                // has returned.
                _state = state;
                var shieldAnimation = new ShieldAnimation
                {
                    targets = targets,
                    timeline = animationTimeline
                };
                shieldAnimation.Callback += AnimateCallback;
                // Control returns to the queue through AnimateCallback once the combat director
                // has finished this animation.
                state.CombatDirector.ShieldAnimation(shieldAnimation);
            }
            else
            {
                state.QueueItemCompleted();
            }
        }

        private void AnimateCallback()
        {
            _state.QueueItemCompleted();
        }
    }
}
