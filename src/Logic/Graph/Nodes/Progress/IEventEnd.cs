/*
 * Named hook taking the main control, save data and an event id.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public interface IEventEnd {
    string Name();

    void OnEventEnd(MainControl mainControl, SaveData saveData, string eventId);
  }
}
