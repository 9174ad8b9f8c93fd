/*
 * Marks its NODE:: state as done and sets the current progress scope's character state to stateId.
 * It then reports activation at once, without activating any following nodes.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressCharacterState : ProgressNode {
    public string stateId;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "done");
      mainControl.CurrentProgressScope().SetCurrentCharacterStateId(stateId);
      callback?.Invoke(this);
    }
  }
}
