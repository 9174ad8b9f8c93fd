/*
 * Marks its NODE:: state as done and sets the current progress scope's market state to targetId.
 * It then reports activation at once.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressMarketState : ProgressNode {
    public string targetId;
    
    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "done");
      mainControl.CurrentProgressScope().SetCurrentMarketStateId(targetId);

      callback?.Invoke(this);
    }
  }
}
