/*
 * Runs the pause menu shown over a cutscene as a helper screen. While resumed it listens for
 * Submit, Cancel and device changes, and OnPause removes the same handlers. With a gamepad, Submit
 * skips the cutscene and Cancel closes the menu. Each sends back either a SkipCutscene result or
 * null, which the cutscene screen reads in its OnResume to stop or keep playing. Without a gamepad
 * both actions are ignored and the cursor is shown.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Agents.HeistEvents.Cutscene
{
    public class CutscenePauseControl : ScreenControl
    {
        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            InputActions().FindAction("UI/Submit").performed += Submit;
            InputActions().FindAction("UI/Cancel").performed += Escape;
            
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            
            UpdateCursor();
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Submit").performed -= Submit;
            InputActions().FindAction("UI/Cancel").performed -= Escape;
            
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            
            UpdateCursor();
        }
        
        public void SkipCutscene()
        {
            // The SkipCutscene result makes the cutscene screen stop its timeline as soon as it
            // resumes.
            MainControl.DismissHelperScreen(new CutsceneControl.SkipCutscene(),true);
        }

        private void Submit(InputAction.CallbackContext callbackContext)
        {
            if (MainControl.IsGamepadOn() is false)
            {
                return;
            }
            callbackContext.action.Reset();
            SkipCutscene();
        }
        
        private void Escape(InputAction.CallbackContext callbackContext)
        {
            if (MainControl.IsGamepadOn() is false)
            {
                return;
            }
            callbackContext.action.Reset();
            // A null result lets the cutscene simply resume playback.
            MainControl.DismissHelperScreen(null, true);
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false);
                // Clearing the selection leaves no UI element highlighted while the cursor is
                // hidden.
                EventSystem.current.SetSelectedGameObject(null);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
            }
        }
    }
}
