/*
 * Pause menu screen. On resume it shows only the reset buttons that fit the current progress
 * state, then hooks the control-scheme change and the UI/Cancel action. OnPause unhooks both, so
 * the handlers are live only while this screen is on top. Each reset clears the current music
 * before asking MainControl to reset. Resume, cancel and skip all leave by dismissing the helper
 * screen.
 */
using Agents.HeistEvents.Cutscene;
using Agents.Masterplan;
using Agents.UI.Components;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.PauseMenu {
    public class PauseMenuControl : ScreenControl {
        public DialogControl exitConfirmationPrefab;
        public GameObject skipCutsceneBtn;
        public GameObject resetIntermissionBtn;
        public GameObject resetHeistBtn;
        public GameObject resetHeistCheckpointBtn;

        public void ResetIntermission() {
            MainControl.SetCurrentMusic(null);
            MainControl.ResetIntermission();
        }

        public void ResetHeist() {
            MainControl.SetCurrentMusic(null);
            MainControl.ResetHeist();
        }
        
        public void ResetHeistCheckpoint() {
            MainControl.SetCurrentMusic(null);
            MainControl.ResetHeistCheckpoint();
        }

        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);
            
            // currentProgress is checked for null first, so an absent progress simply counts as
            // not started.
            var started = MainControl.currentProgress != null && MainControl.currentProgress.started;
            var heistActive = started && MainControl.currentProgress.activeHeist;
            
            // Not started hides all three reset buttons. Started without an active heist shows
            // only the intermission reset. Started with an active heist shows the heist and
            // checkpoint resets instead.
            resetIntermissionBtn.SetActive(started && !heistActive);
            resetHeistBtn.SetActive(started && heistActive);
            resetHeistCheckpointBtn.SetActive(started && heistActive);
            // The checkpoint button stays visible during a heist but can only be clicked once
            // heistProgress reports a checkpoint.
            resetHeistCheckpointBtn.GetComponent<Button>().interactable =
                started && heistActive && MainControl.currentProgress.heistProgress.HasCheckpoint();
            // Skipping is offered only when the screen under the menu is a cutscene.
            skipCutsceneBtn.SetActive(started && MainControl.activeScreen is CutsceneControl);

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            MainControl.InputActions().FindAction("UI/Cancel").performed += OnDismiss;
            UpdateCursor();
        }

        public override void OnPause() {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            MainControl.InputActions().FindAction("UI/Cancel").performed -= OnDismiss;
        }

        private void OnDismiss(InputAction.CallbackContext obj) {
            // performed can fire on later frames of the same press, so only the frame the press
            // began closes the menu.
            if (!obj.action.WasPressedThisFrame()) {
                return;
            }

            // The action's in-progress state is reset before dismissing, so the same press is not
            // still active when the screen below resumes.
            obj.action.Reset();
            Resume();
        }

        public void Resume() {
            MainControl.DismissHelperScreen(null, true);
        }

        public void ExitToMenu() {
            MainControl.ExitToMainMenu();
        }
        
        public void ExitToSystem() {
            MainControl.InitDialogScreenHelper(exitConfirmationPrefab).ActivateDialog();
        }

        private void OnControlsChanged(PlayerInput playerInput) {
            UpdateCursor();
        }

        public void UpdateCursor() {
            // The cases must match the control scheme names exactly. Any other scheme throws, so a
            // new scheme needs its own case here.
            switch (MainControl.MainPlayerInput().currentControlScheme) {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }

        public void OpenMasterplan() {
            // The screenMap entry must hold a GameObject that carries a MasterplanControl for this
            // to open the masterplan.
            var masterplanScreen = MainControl.screenMap["Masterplan"].Asset as GameObject;
            MainControl.SetHelperScreen(masterplanScreen.GetComponent<MasterplanControl>(), null);
        }

        public void SkipCutscene() {
            // Unlike Resume, this passes a SkipCutscene result along with the dismissal instead of
            // null.
            MainControl.DismissHelperScreen(new CutsceneControl.SkipCutscene(), true);
        }
    }
}
