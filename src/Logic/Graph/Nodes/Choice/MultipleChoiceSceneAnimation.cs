/*
 * Choice-graph node that starts a named scene animation through the control on Process and exits
 * that same animation on Exit.
 */
using Agents.HeistEvents.Choice;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceSceneAnimation : MultipleChoiceNode
    {
        public string animation;

        public override void Process(ChoiceControl choiceControl)
        {
            choiceControl.StartAnimation(animation);
        }

        public void Exit(ChoiceControl choiceControl)
        {
            choiceControl.ExitAnimation(animation);
        }
    }
}
