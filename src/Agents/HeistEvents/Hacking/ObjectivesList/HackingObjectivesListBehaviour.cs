/*
 * Animator state behaviour for the objectives list; its state-entry callback takes no action.
 */
using UnityEngine;

namespace Agents.HeistEvents.Hacking.ObjectivesList
{
    public class HackingObjectivesListBehaviour : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
