/*
 * Finishes the game from the current intermission. In order, it marks that intermission done,
 * calls FinishGame, saves progress, exits to the main menu, unloads the intermission, and then
 * reports activation.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressGameFinished : ProgressNode {
    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      var id = mainControl.currentProgress.currentIntermissionId;
      
      mainControl.SetProgressState("NODE::" + id, "done");

      mainControl.currentProgress.FinishGame();
      
      mainControl.SaveProgress();
      
      mainControl.ExitToMainMenu();
      mainControl.UnloadIntermission(id);
      
      callback?.Invoke(this);
    }
  }
}
