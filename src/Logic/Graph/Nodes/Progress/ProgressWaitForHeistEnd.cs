/*
 * Marks itself active and reports at once. When the target heist ends, it marks itself done and
 * activates the default-output nodes. Nothing waits on those nodes, because no callback is passed.
 */
using CALRIVAN.Serialization;
using Agents.Main;
using Logic.Graph.Points;
using UnityEngine;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressWaitForHeistEnd : ProgressNode, IHeistEnd {
    public string targetId;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "active");
      callback?.Invoke(this);
    }

    public void OnHeistEnd(MainControl mainControl, SaveData saveData, string heistId) {
      if (targetId != heistId) {
        return;
      }

      mainControl.SetProgressState("NODE::" + name, "done");

      ActivateDefaultConnectionNodes(mainControl, saveData, null);
    }
  }
}
