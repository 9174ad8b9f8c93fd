using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using UnityEngine;

namespace AlvoNia.Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification
{
    public class HudNotificationBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// This runs when the animator has already left its related state (is actually in another state, like inactive when animating for 'update').
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Requires a HudNotificationControl on the Animator's own object. Removal happens once
            // per exit from the state.
            animator.gameObject.GetComponent<HudNotificationControl>().RemoveNotification();
        }
    }
}
