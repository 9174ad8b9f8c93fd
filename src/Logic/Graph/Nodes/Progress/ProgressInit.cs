/*
 * Serves as the entry node of an intermission's progress graph. If its NODE:: state is already
 * active, Activate returns without preloading or invoking the callback. Otherwise it marks itself
 * active, clears the objectives list, and preloads the intermission. After that it activates the
 * default-output nodes, saves, and reports activation. Loading preloads the intermission again,
 * and unloading removes the intermission named after this node.
 */
using CALRIVAN.Serialization;
using Agents.Main;
using Cards;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressInit : ProgressNode, ILoadNode {
    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      if (mainControl.ProgressState("NODE::" + name, "") == "active") {
        return;
      }
      
      mainControl.SetProgressState("NODE::" + name, "active");
      mainControl.SetProgressState(Constants.StateObjectives, "");
      
      mainControl.PreloadCurrentIntermission(new Animation.Callback(() => {
        ActivateDefaultConnectionNodes(mainControl, saveData, new Animation.Callback(() => {
          mainControl.SaveProgress();
          callback?.Invoke(this);
        }));
      }));
    }

    public void OnLoadNode(MainControl mainControl, SaveData saveData, ILoadNode.OnLoadNodeCallback callback) {
      mainControl.PreloadCurrentIntermission(new Animation.Callback(() => {
        callback?.Invoke(this);
      }));
    }

    public void OnUnloadNode(MainControl mainControl, SaveData saveData) {
      mainControl.UnloadIntermission(name);
    }
  }
}
