/*
 * Tracks achievementId through MainControl.TrackAchievement, then activates the default-output
 * nodes. It reports its own activation only after all of those nodes have reported theirs.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressAchievement : ProgressNode {
    public string achievementId;
    
    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.TrackAchievement(achievementId, true);

      ActivateDefaultConnectionNodes(mainControl, saveData, new Animation.Callback(() => {
        callback?.Invoke(this);
      }));
    }
  }
}
