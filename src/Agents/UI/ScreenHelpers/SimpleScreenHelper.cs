/*
 * While resumed, a Cancel press dismisses this helper screen. OnResume and OnPause add and remove
 * the same handler, so they must be called in pairs.
 */
using CALRIVAN.Generics;
using UnityEngine.InputSystem;

namespace Agents.UI.ScreenHelpers
{
    /// <summary>
    /// Has a simple dismissal logic. Nothing else.
    /// </summary>
    public class SimpleScreenHelper : ScreenControl
    {
        public void Dismiss(InputAction.CallbackContext ctx)
        {
            // Only the callback in the frame of the press dismisses; the action is then reset to
            // its waiting phase.
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }

            ctx.action.Reset();
            Dismiss();
        }

        public void Dismiss()
        {
            MainControl.DismissHelperScreen();
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            InputActions().FindAction("UI/Cancel").performed += Dismiss;
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Cancel").performed -= Dismiss;
        }
    }
}
