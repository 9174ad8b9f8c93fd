/*
 * Routes a heist map path by a numeric progress variable read under the key VARIABLE:: plus the
 * variable name. On entry, the stored text is parsed as a float and matched against each option's
 * min and max, and the first matching option's branch is added to the team path before the node
 * finishes. OutPoints[0] leads to a join node, and the option branches follow it in list order.
 * UpdateNodeStates passes the caller's active and visible flags down the branch the value selects,
 * switches the other branches off, and then lets the join carry the update further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CALRIVAN.Serialization;
using Agents.Main;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.Heist {
  public class HeistValueSwitch : Map.HeistMapNode {
    /// <summary>
    /// This is passed as the default to GetProgressState and compared with the result, which tells
    /// an unset variable apart from a set one.
    /// </summary>
    private static readonly string InvalidValue = "invalid value";

    public string variable;
    public List<ValueOption> ValueOptions = new List<ValueOption>();

    public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl) {
      base.EnterNode(heistProgress, teamState, mainControl);

      string valueString = mainControl.GetProgressState("VARIABLE::" + variable, InvalidValue);

      if (valueString == InvalidValue) {
        throw new Exception("Not yet initialized value");
      }

      // The invariant culture makes a stored value such as 2.5 parse the same way on every locale.
      // Text that is not a number throws a FormatException.
      var value = float.Parse(valueString, CultureInfo.InvariantCulture);

      // Ranges are half-open and the first match wins. With options 0–10 and 10–20, the value 10
      // picks the second option and 9.5 picks the first.
      var option = ValueOptions.FirstOrDefault(option => {
        bool gt = float.Parse(option.min, CultureInfo.InvariantCulture) <= value;
        bool lt = float.Parse(option.max, CultureInfo.InvariantCulture) > value;

        return gt && lt;
      });

      if (option == null) {
        throw new Exception("No matching value option");
      }

      // OutPoints[0] is the join output, so option i leaves through OutPoints[i + 1].
      int index = ValueOptions.IndexOf(option) + 1;
      teamState.AddConnectionToPath(OutPoints[index]?.connections[0]);

      FinishNode(heistProgress, teamState, mainControl);
    }

    /// <summary>
    /// This node is reached only by path traversal and is never chosen by the player.
    /// </summary>
    public override bool IsSelectable(HeistProgress heistProgress) {
      return false;
    }

    public override void UpdateNodeStates(HeistProgress heistProgress, Map.HeistMapNode[] currentNodes,
      bool shouldBeActive, bool shouldBeVisible) {
      if (!heistProgress.states.ContainsKey(id)) {
        heistProgress.states[id] = new HeistNodeState();
      }

      if (shouldBeActive) {
        heistProgress.states[id].value = HeistNodeState.State.Active;
      }

      var currentState = heistProgress.states.ContainsKey(id) ? heistProgress.states[id] : new HeistNodeState();

      if (currentState.value == HeistNodeState.State.Depleted) {
        heistProgress.states[id] = currentState;
      }

      // The switch is visible only when the caller asks for it and the switch is among the current
      // nodes.
      heistProgress.states[id].visible = shouldBeVisible && currentNodes.Contains(this);

      string valueString = mainControl.GetProgressState("VARIABLE::" + variable, InvalidValue);

      // If the variable is unset, the branch nodes keep their states and only the join is updated.
      if (valueString != InvalidValue) {
        var value = float.Parse(valueString, CultureInfo.InvariantCulture);

        foreach (var option in ValueOptions) {
          bool gt = float.Parse(option.min, CultureInfo.InvariantCulture) <= value;
          bool lt = float.Parse(option.max, CultureInfo.InvariantCulture) > value;
          int index = ValueOptions.IndexOf(option);

          // Every option whose range holds the value passes the caller's flags down its branch.
          // The other branches are forced inactive and hidden.
          if (gt && lt) {
            ((Map.HeistMapNode) OutPoints[index + 1].connections[0].inNode).UpdateNodeStates(heistProgress,
              currentNodes, shouldBeActive, shouldBeVisible);
          }
          else {
            ((Map.HeistMapNode) OutPoints[index + 1].connections[0].inNode).UpdateNodeStates(heistProgress,
              currentNodes, false, false);
          }
        }
      }
      
      // The join continues the update past the branches when OutPoints[0] has exactly one
      // connection.
      if (OutPoints[0].connections.Count == 1) {
        ((Map.HeistValueSwitchJoin) OutPoints[0].connections[0].inNode).ContinueUpdateNodeStates(heistProgress,
          currentNodes, shouldBeActive, shouldBeVisible);
      }
    }
  }
}
