/*
 * Dialogue node that branches on a stored numeric variable. It reads the progress value, finds the
 * first ValueOption range that contains it, and follows the out point with the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Agents.HeistEvents.Dialogue;
using UnityEngine;
using Logic.Graph.Points;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueValueSwitch : DialogueNode
    {
        public string variable;
        public List<ValueOption> ValueOptions = new List<ValueOption>();

        private static readonly string InvalidValue = "invalid value";

        public override void Process(DialogueControl dialogue)
        {
            var variableState = dialogue.GetProgressState($"VARIABLE::{variable}", InvalidValue);

            // A missing variable comes back as this sentinel, so reading a variable before any
            // write throws here.
            if (variableState == InvalidValue)
            {
                throw new System.Exception("Not yet initialized value");
            }
            
            var val = float.Parse(variableState, CultureInfo.InvariantCulture.NumberFormat);
            // Ranges are half-open, with min inclusive and max exclusive. With [0,5) and [5,10), a
            // value of 5 picks the second range, index 1; when ranges overlap, the first one
            // listed wins.
            var chosenOption = ValueOptions.FirstOrDefault(option => float.Parse(option.min, CultureInfo.InvariantCulture.NumberFormat) <= val
                                                                & float.Parse(option.max, CultureInfo.InvariantCulture.NumberFormat) > val);
            
            if (chosenOption == null)
            {
                throw new System.Exception("No matching value option");
            }
            
            // The option's list position is also its out-point index, so ValueOptions and
            // OutPoints must stay in the same order.
            var outPointsIndex = ValueOptions.IndexOf(chosenOption);
            
            dialogue.MoveToNode(OutPoints[outPointsIndex] as OutPoint);
        }
    }
}
