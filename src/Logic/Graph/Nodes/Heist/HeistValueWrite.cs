/*
 * Map node that writes a named progress variable when entered and then finishes at once. Variables
 * live in MainControl's progress state under a "VARIABLE::" prefix, so variable "alarms" is stored
 * as "VARIABLE::alarms". Set stores the text as given; Add parses the stored and given values as
 * invariant-culture floats and stores their sum.
 */
using System;
using System.Globalization;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Nodes.Map;
using UnityEngine;

namespace Logic.Graph.Nodes.Heist
{
    public class HeistValueWrite : HeistMapNode
    {
        public string variable;
        public string value;
        public WriteOperation operation;
        
        /// <summary>
        /// Default passed to GetProgressState to detect a missing key; a stored value equal to this
        /// text is also read as missing.
        /// </summary>
        private static readonly string InvalidValue = "invalid value";

        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            
            var prefixedVariable = "VARIABLE::" + variable;
            var progress = mainControl.GetProgressState(prefixedVariable, InvalidValue);
            
            // Only Set may create a variable; Add on a missing one throws here before anything is
            // written.
            if (operation != WriteOperation.Set && progress == InvalidValue)
                throw new Exception("Variable not found in progress state.");
            
            switch (operation)
            {
                case WriteOperation.Set:
                    mainControl.SetProgressState(prefixedVariable, value.ToString(CultureInfo.InvariantCulture));
                    break;
                case WriteOperation.Add:
                    // Example: stored "3" plus value "2.5" stores "5.5"; text that is not a number
                    // makes float.Parse throw.
                    var progressValue = float.Parse(progress, CultureInfo.InvariantCulture);
                    var addValue = float.Parse(value, CultureInfo.InvariantCulture);
                    var resultValue = progressValue + addValue;
                    mainControl.SetProgressState(prefixedVariable, resultValue.ToString(CultureInfo.InvariantCulture));
                    break;
            }
            
            // Reached for any operation, including ones the switch does not handle, which write
            // nothing.
            FinishNode(heistProgress, teamState, mainControl);
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return false;
        }
    }
}
