/*
 * Marks itself active and reports at once. When the target event ends, it marks itself done and
 * activates the default-output nodes. Nothing waits on those nodes, because no callback is passed.
 */
using Agents.Main;
using Logic.Graph.Points;
using UnityEngine;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressWaitForEventEnd : ProgressNode, IEventEnd {
    public string targetId;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "active");
      callback?.Invoke(this);
    }

    public void OnEventEnd(MainControl mainControl, SaveData saveData, string eventId) {
      if (eventId != targetId) {
        return;
      }

      mainControl.SetProgressState("NODE::" + name, "done");

      ActivateDefaultConnectionNodes(mainControl, saveData, null);
    }
  }
}
