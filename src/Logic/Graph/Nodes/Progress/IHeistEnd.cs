/*
 * Named hook taking the main control, save data and a heist id.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public interface IHeistEnd {
    string Name();

    void OnHeistEnd(MainControl mainControl, SaveData saveData, string heistId);
  }
}
