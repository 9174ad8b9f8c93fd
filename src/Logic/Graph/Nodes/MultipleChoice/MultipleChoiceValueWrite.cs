/*
 * Choice-graph node that writes a numeric progress variable, either setting it or adding to it,
 * then continues through its first out point.
 */
using System;
using System.Globalization;
using Agents.HeistEvents.Choice;
using UnityEngine;
using Logic.Graph.Points;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.MultipleChoice
{
    public class MultipleChoiceValueWrite : Choice.MultipleChoiceNode
    {
        public string variable;
        public string value;
        public WriteOperation operation;

        private static readonly string InvalidValue = "invalid value";

        public override void Process(ChoiceControl choice)
        {
            var variableKey = $"VARIABLE::{variable}";
            var variableState = choice.GetProgressState(variableKey, InvalidValue);

            // Set may create the variable, but Add needs an existing value to add to.
            if (operation != WriteOperation.Set && variableState == InvalidValue)
            {
                throw new System.Exception("Variable not found in progress state.");
            }
            
            // An operation matching neither case writes nothing but still moves on.
            switch (operation)
            {
                case WriteOperation.Set:
                    choice.SetProgressState(variableKey, value);
                    break;

                case WriteOperation.Add:
                    // Both sides are parsed with invariant culture, so a stored 2.5 plus a value
                    // of 1 is written back as 3.5.
                    var val = float.Parse(variableState, CultureInfo.InvariantCulture.NumberFormat) + float.Parse(value, CultureInfo.InvariantCulture.NumberFormat);
                    choice.SetProgressState(variableKey, val.ToString(CultureInfo.InvariantCulture));
                    break;
            }

            choice.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
