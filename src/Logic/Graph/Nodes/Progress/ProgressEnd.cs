/*
 * Closes the current intermission: its NODE:: state is marked done and intermission targetId is
 * started. Once that start calls back, this node reports activation and then unloads the
 * intermission whose id was read at the start.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressEnd : ProgressNode {
    public string targetId;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      string id = mainControl.currentProgress.currentIntermissionId;
      
      mainControl.SetProgressState("NODE::" + id, "done");

      mainControl.currentProgress.InitIntermission(mainControl, targetId, true, true,
        new Animation.Callback(() => {
          callback?.Invoke(this);
          mainControl.UnloadIntermission(id);
        }));
    }
  }
}
