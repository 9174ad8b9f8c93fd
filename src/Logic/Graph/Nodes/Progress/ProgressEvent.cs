/*
 * Ties a progress node to an intermission event. Activate marks the node enabled and then does one
 * of two things: with start set, it flags a redirection in the save data and starts the event
 * right away; otherwise it only marks the EVENT:: state enabled. It reports activation at once in
 * both cases. When the target event ends, the node and the event are marked done, the redirection
 * flag is cleared, and the default-output nodes are activated. On load, the event is started
 * again.
 */
using System.Linq;
using Agents.Main;
using Logic.Graph.Points;
using UnityEngine;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressEvent : ProgressNode, IEventEnd, ILoadNode {
    public string targetId;
    public bool start;
    public bool exitRedirect;
    public bool saveProgress;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "enabled");

      if (start) {
        saveData.redirection = true;
        mainControl.StartIntermissionEvent(targetId);
      }
      else {
        mainControl.SetProgressState("EVENT::" + targetId, "enabled");
      }

      callback?.Invoke(this);
    }

    public void OnEventEnd(MainControl mainControl, SaveData saveData, string eventId) {
      // Ends of events other than the target are ignored.
      if (targetId != eventId) {
        return;
      }

      mainControl.SetProgressState("NODE::" + name, "done");
      mainControl.SetProgressState("EVENT::" + targetId, "done");
      saveData.redirection = false;

      var nodes =
        OutPoints[0].connections.Select(connection => connection.inNode).Cast<IProgressNode>().ToList();

      // The optional redirect and save run only after every following node has reported its
      // activation.
      ActivateNodes(nodes, mainControl, saveData, new Animation.Callback(() => {
        Debug.Log("Event End Callback");

        if (exitRedirect) {
          saveData.DoRedirection(mainControl);
        }

        if (saveProgress) {
          mainControl.SaveProgress();
        }
      }));
    }

    public void OnLoadNode(MainControl mainControl, SaveData saveData, ILoadNode.OnLoadNodeCallback callback) {
      mainControl.StartIntermissionEvent(targetId);
    }

    public void OnUnloadNode(MainControl mainControl, SaveData saveData) {
    }
  }
}
