/*
 * Card queue item that plays a named timeline on the current combat player and holds the queue
 * until that animation reports back.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    public class PlayAnimation : Item<CombatState> {
        public string animationName;
    

        public override void Process(CombatState state) {
            PlayerAnimationData animationData = new PlayerAnimationData() {
                player = state.currentCombatPlayerControl,
                timeline = animationName
            };
            
            // Completion happens only in this callback, so if the director never raises it the
            // queue stays on this item. The player is also put back to its idle animation first.
            animationData.AnimationCallbackEvent += delegate {
                var player = state.currentCombatPlayerControl;
                player.View.viewScene.SetIdleAnimation();
                state.QueueItemCompleted();
            };
            state.CombatDirector.TriggerAnimation(animationData);
        }
    }
}
