/*
 * Starts a heist or enables it for later. With start set, Activate marks the heist active,
 * preloads it, and only then sets the redirection flag, makes the heist current and transitions to
 * it. Without start, it only marks the heist enabled. When the target heist ends, the node and
 * heist are marked done and heist progress is merged into the save data. Assets are then cleared,
 * the heist is flagged inactive, and the following nodes are activated. On load, a heist saved as
 * active is resumed.
 */
using System.Linq;
using Agents.Main;
using Logic.Graph.Points;
using UnityEngine;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressHeist : ProgressNode, IHeistEnd, ILoadNode {
    public string targetId;
    public bool start;
    public bool exitRedirect;
    public bool saveProgress;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "active");

      if (start) {
        mainControl.SetProgressState("HEIST::" + targetId, "active");

        mainControl.PreloadHeist(targetId, new Animation.Callback(() => {
          saveData.redirection = true;
          mainControl.SetCurrentHeist(mainControl.heistRegistry.ById(targetId), true);
          mainControl.Transition(MainControl.Trigger.GoToHeist);
          // With start set, activation is reported only after the heist has finished preloading.
          callback?.Invoke(this);
        }));
      }
      else {
        mainControl.SetProgressState("HEIST::" + targetId, "enabled");
        callback?.Invoke(this);
      }
    }

    public void OnHeistEnd(MainControl mainControl, SaveData saveData, string heistId) {
      if (targetId != heistId) {
        return;
      }

      mainControl.SetProgressState("NODE::" + name, "done");
      mainControl.SetProgressState("HEIST::" + targetId, "done");
      
      saveData.Merge(saveData.heistProgress);
      saveData.ClearAssets();
      saveData.activeHeist = false;

      var nodes =
        OutPoints[0].connections.Select(connection => connection.inNode).Cast<IProgressNode>().ToList();

      ActivateNodes(nodes, mainControl, saveData, new Animation.Callback(() => {
        Debug.Log("Heist End Callback");

        if (exitRedirect) {
          saveData.DoRedirection(mainControl);
        }

        if (saveProgress) {
          mainControl.SaveProgress();
        }
        
        // The heist is unloaded only after the following nodes have activated and any redirect or
        // save has run.
        mainControl.UnloadHeist(targetId);
      }));
    }

    public void OnLoadNode(MainControl mainControl, SaveData saveData, ILoadNode.OnLoadNodeCallback callback) {
      // The empty default means an unset heist state never counts as active.
      if (mainControl.ProgressState("HEIST::" + targetId, "") == "active") {
        saveData.redirection = true;

        mainControl.PreloadHeist(targetId, new Animation.Callback(() => {
          mainControl.Transition(MainControl.Trigger.GoToHeist);

          HeistProgress heistProgress = mainControl.HeistProgress();

          // A run left open in the save is rolled back before the heist resumes.
          if (heistProgress.activeRun) {
            heistProgress.RollbackRun();
          }

          // Restarts the initial run if it never finished; otherwise shows the heist definition's
          // scene prefab.
          if (!heistProgress.initRunFinished) {
            heistProgress.StartInitialRun(mainControl);
          }
          else {
            mainControl.ScreenChange(mainControl.GetCurrentHeistDefinition().scenePrefab);
          }
          
          callback?.Invoke(this);
        }));
      }
      else {
        callback?.Invoke(this);
      }
    }

    public void OnUnloadNode(MainControl mainControl, SaveData saveData) {
      mainControl.UnloadHeist(targetId);
    }
  }
}
