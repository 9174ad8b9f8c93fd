/*
 * Choice-graph node that sets the scene image by name on Process without advancing the graph.
 */
using Agents.HeistEvents.Choice;
using UnityEngine.UI.Extensions;
using UnityEngine;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceSceneImage : MultipleChoiceNode
    {
        public string image;

        public override void Process(ChoiceControl choiceControl)
        {
            choiceControl.SetImage(image);
        }
    }
}
