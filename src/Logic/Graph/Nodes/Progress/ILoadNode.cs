/*
 * Named node loaded with control and save data, reporting through a callback given the node, then
 * unloaded separately.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public interface ILoadNode {
    delegate void OnLoadNodeCallback(ILoadNode node);

    string Name();

    void OnLoadNode(MainControl mainControl, SaveData saveData, OnLoadNodeCallback callback);

    void OnUnloadNode(MainControl mainControl, SaveData saveData);
  }
}
