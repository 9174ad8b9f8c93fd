/*
 * Shows which of two ravens is active on a hacking node by firing an animator trigger and
 * highlighting one tooltip text.
 */
using Agents.HeistEvents.Hacking.Nodes;
using Cards;
using TMPro;
using UnityEngine;

namespace AlvoNia.Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeRavensView : HackingNodeView
    {
        public Animator ravensAnimator;
        public TMP_Text muninnTooltipText;
        public TMP_Text huginnTooltipText;
        
        public void SetRaven(HackingNodeRavensControl.RavenState ravenState)
        {
            // Both triggers are reset first, so a trigger set earlier but not yet consumed cannot
            // fire after the new one. The enum value's name is used as the trigger, so the enum
            // names must match the animator's trigger names.
            ravensAnimator.ResetTrigger("Muninn");
            ravensAnimator.ResetTrigger("Huginn");
            
            ravensAnimator.SetTrigger(ravenState.ToString());

            muninnTooltipText.color =
                ravenState == HackingNodeRavensControl.RavenState.Muninn
                    ? Constants.HackingNodeRavensActiveColor
                    : Constants.HackingNodeRavensInactiveColor;

            huginnTooltipText.color =
                ravenState == HackingNodeRavensControl.RavenState.Huginn
                    ? Constants.HackingNodeRavensActiveColor
                    : Constants.HackingNodeRavensInactiveColor;
        }
    }
}
