/*
 * Choice-graph node that reports its achievement id to the main control with a true flag, then
 * moves on through its first out point.
 */
using Agents.HeistEvents.Choice;
using UnityEngine;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceAchievement : MultipleChoiceNode
    {
        public string achievementId;
        
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            mainControl.TrackAchievement(achievementId, true);
            multipleChoiceControl.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
