/*
 * Serves as the base for progress graph nodes. The default Activate marks the node active and
 * reports at once. ActivateNodes activates a set of nodes and calls back once every one of them
 * has reported.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.Serialization;
using Agents.Main;
using UnityEngine;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressNode : Node, IProgressNode {  
    public virtual void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      mainControl.SetProgressState("NODE::" + name, "active");
      callback?.Invoke(this);
    }

    public void ActivateNodes(List<IProgressNode> nodes, MainControl mainControl, SaveData saveData, Animation.Callback callback) {
      // An empty list calls back at once, since no node would ever report.
      if (nodes.Count == 0) {
        callback?.Invoke();
        return;
      }

      HashSet<IProgressNode> activatedNodes = new HashSet<IProgressNode>();

      void NodeActivatedCallback(IProgressNode node) {
        lock (activatedNodes) {
          // A node that reports twice causes an exception.
          if (activatedNodes.Contains(node)) {
            throw new System.Exception("Node already activated!");
          }

          activatedNodes.Add(node);

          // This is a set comparison. With nodes A and B, A reporting does nothing and B reporting
          // fires the callback. A node that reports synchronously inside Activate fills the set
          // during the loop below.
          if (activatedNodes.SetEquals(nodes)) {
            callback?.Invoke();
          }
        }
      }

      foreach (var node in nodes) {
        node.Activate(mainControl, saveData, NodeActivatedCallback);
      }
    }

    public void ActivateDefaultConnectionNodes(MainControl mainControl, SaveData saveData, Animation.Callback callback) {
      // Without output points the list is empty, so the callback fires immediately. Cast throws an
      // InvalidCastException if a connected node is not an IProgressNode.
      var nodes =
        OutPoints.Count > 0
          ? OutPoints[0].connections.Select(connection => connection.inNode).Cast<IProgressNode>().ToList()
          : new List<IProgressNode>();

      ActivateNodes(nodes, mainControl, saveData, new Animation.Callback(() => {
        Debug.Log("Activated Default Connection Nodes");
        callback?.Invoke();
      }));
    }

    public string Name() {
      return name;
    }
  }
}
