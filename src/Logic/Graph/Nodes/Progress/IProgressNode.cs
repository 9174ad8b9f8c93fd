/*
 * Activated with control and save data, the node reports through a callback taking itself.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public interface IProgressNode {
    delegate void OnActivateCallback(IProgressNode node);

    void Activate(MainControl mainControl, SaveData saveData, OnActivateCallback callback);
  }
}
