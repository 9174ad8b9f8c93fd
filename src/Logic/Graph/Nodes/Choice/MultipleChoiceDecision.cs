/*
 * Choice-graph node that shows a titled decision with one choice per text option. When a choice is
 * picked, it grants the loot wired to that option and follows the option's out point.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Choice;
using UnityEngine;
using Logic.Graph.Points;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceDecision : MultipleChoiceNode
    {
        public string title;
        public string description;
        public List<TextOption> TextOptions = new List<TextOption>();

        public override void Process(ChoiceControl multipleChoiceControl)
        {
            var choiceIds = TextOptions.Select(option => option.text).ToList();
            multipleChoiceControl.ChoicesVisibility(true);
            multipleChoiceControl.AddChoices(title, description, choiceIds, InPoints, OutPoints);
        }

        public void SelectChoice(ChoiceControl multipleChoiceControl, string choiceId)
        {
            // The option text doubles as its id, and duplicate texts resolve to the first match;
            // with options Sneak and Fight, choosing Fight gives index 1.
            int chosenOption = TextOptions.FindIndex(option => option.text == choiceId);

            // In point 0 is skipped, so option i's loot hangs off in point i + 1; for index 1 that
            // is InPoints[2].
            foreach (var inPointConnection in InPoints[chosenOption + 1].connections)
            {
                if (inPointConnection.outNode is MultipleChoiceLoot)
                {
                    multipleChoiceControl.AddLoot((MultipleChoiceLoot)inPointConnection.outNode);
                }
            }
            
            multipleChoiceControl.MoveToNode(OutPoints[chosenOption] as OutPoint);
        }
    }
}
