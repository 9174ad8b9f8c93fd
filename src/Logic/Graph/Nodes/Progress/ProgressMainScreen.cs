/*
 * Points one kind of screen at targetId. The type chooses which save-data field gets targetId:
 * hub, world map or custom screen. When redirection is set, it also flags a redirection and fires
 * the matching transition trigger. With mainScreen set, the type is recorded as the save's main
 * screen type.
 */
using System;
using Agents.Main;
using Logic.Graph.Nodes.Common;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Progress {
  public class ProgressMainScreen : ProgressNode {
    /// <summary>
    /// Hub is used when the serialized data gives no type.
    /// </summary>
    public ScreenType type = ScreenType.Hub;
    public string targetId;
    public bool redirection;
    public bool mainScreen;

    public override void Activate(MainControl mainControl, SaveData saveData, IProgressNode.OnActivateCallback callback) {
      switch (type) {
        case ScreenType.Hub:
          saveData.hubScreenId = targetId;

          if (redirection) {
            saveData.redirection = true;
            mainControl.Transition(MainControl.Trigger.GoToHub);
          }

          break;
        case ScreenType.WorldMap:
          saveData.worldMapScreenId = targetId;

          if (redirection) {
            saveData.redirection = true;
            mainControl.Transition(MainControl.Trigger.GoToWorldMap);
          }

          break;
        case ScreenType.Screen:
          saveData.customScreenId = targetId;

          if (redirection) {
            saveData.redirection = true;
            mainControl.Transition(MainControl.Trigger.GoToScreen);
          }

          break;
        default:
          // A type outside the three handled values throws before the callback runs.
          throw new ArgumentOutOfRangeException();
      }

      if (mainScreen) {
        saveData.mainScreenType = type;
      }

      callback?.Invoke(this);
    }
  }
}
