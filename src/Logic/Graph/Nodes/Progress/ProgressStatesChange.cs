/*
 * Writes each change's state under its id exactly as given, in list order, so a later change to
 * the same id wins. It then activates the default-output nodes and reports once they have all
 * reported.
 */
using System.Collections.Generic;
using CALRIVAN.Serialization;
using Agents.Main;
using Logic.Graph.Nodes.Common;
using UnityEngine;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressStatesChange : ProgressNode {
    public List<ProgressStateChange> changes = new List<ProgressStateChange>();

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      foreach (var change in changes) {
        mainControl.SetProgressState(change.id, change.state);
      }
      
      ActivateDefaultConnectionNodes(mainControl, saveData, new Animation.Callback(() => {
        callback?.Invoke(this);
      }));
    }
  }
}
