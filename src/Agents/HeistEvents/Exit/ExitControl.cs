/*
 * Exit screen control that sets the cursor to suit the current input scheme and can return to the
 * main menu. Resuming subscribes to input-scheme changes and pausing unsubscribes, which keeps the
 * handlers from piling up across pause and resume cycles. A gamepad gets the all-false cursor mode
 * and any other scheme gets the all-true one.
 */
using CALRIVAN.Generics;
using UnityEngine.InputSystem;

namespace Agents.HeistEvents.Exit
{
  public class ExitControl : HeistEventScreenControl
  {
    public override void OnResume(ScreenResult result = null)
    {
      base.OnResume(result);
      MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
      UpdateCursor();
    }

    public override void OnPause()
    {
      base.OnPause();
      MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
    }

    private void OnControlsChanged(PlayerInput playerInput)
    {
      UpdateCursor();
    }

    private void UpdateCursor()
    {
      if (MainControl.IsGamepadOn())
      {
        MainControl.Cursor().SetCursorMode(false, false, false);
      }
      else
      {
        MainControl.Cursor().SetCursorMode(true, true, true);
      }
    }
    
    public void ExitToMainMenu()
    {
      MainControl.ExitToMainMenu();
    }
  }
}
