/*
 * Updates objectives. Each change's state is written under the objective prefix plus its id. When
 * current is set, the changed ids are appended to the existing objectives list, duplicates are
 * dropped, and the list is stored joined with semicolons. When clear is set, the list is emptied
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.Serialization;
using Agents.Main;
using Cards;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressObjectives : ProgressNode {
    public List<ProgressObjective> changes = new List<ProgressObjective>();
    public bool clear;
    public bool current;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      if (clear) {
        mainControl.SetProgressState(Constants.StateObjectives, "");
      }

      List<string> objectives = new List<string>();

      foreach (var objective in changes) {
        if (current) {
          objectives.Add(objective.id);
        }

        mainControl.SetProgressState(Constants.StateObjectivePrefix + "::" + objective.id, objective.state);
      }

      if (current) {
        var list = mainControl.ProgressObjectives();
        list.AddRange(objectives);

        // For example, an existing list a;b plus changes b and c stores a, b and c once each.
        mainControl.SetProgressState(Constants.StateObjectives, string.Join(";", list.Distinct().ToArray()));
      }

      callback?.Invoke(this);
    }
  }
}
