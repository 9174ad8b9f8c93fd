using Agents.HeistEvents.Choice;
using UnityEngine.UI.Extensions;
using UnityEngine;
using Utils;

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
