/*
 * Plays a timeline cutscene as a heist event screen and decides what comes next when it stops.
 * Opening the screen hides the cursor and starts playback. The Cancel action is attached only
 * between OnResume and OnPause, and it opens a pause helper screen if pausing is allowed. When
 * that helper closes, OnResume keeps playing or, given a SkipCutscene result, stops the timeline.
 * Stopping raises the stopped handler, which runs any inspector-assigned exit listeners, else
 * finishes the named intermission event, else finalizes the node.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using CALRIVAN.Generics;

namespace Agents.HeistEvents.Cutscene
{
    public class CutsceneControl : HeistEventScreenControl<
        CALRIVAN.Generics.Model,
        CALRIVAN.Generics.View>
    {
        /// <summary>
        /// Result the pause screen sends back to ask that the cutscene be cut short.
        /// </summary>
        public class SkipCutscene : ScreenResult{}

        public PlayableDirector timeline;
        public string intermissionEventId;
        public UnityEvent onExit;

        public bool pauseable;
        public CutscenePauseControl cutscenePause;

        public GameObject subtitles;

        public override void OnOpen()
        {
            MainControl.Cursor().SetCursorMode(false);
            timeline.stopped += TimelineOnStopped;
            timeline.Play();
        }

        private void TimelineOnStopped(PlayableDirector obj)
        {
            // Only persistent (inspector-assigned) listeners are counted, so listeners added from
            // code alone don't take this branch. This branch also takes priority over the
            // intermission and finalize paths.
            if (onExit.GetPersistentEventCount() > 0)
            {
                onExit.Invoke();
                return;
            }

            // If has intermission event continue with it 
            if (intermissionEventId is { Length: > 0 })
            {
                MainControl.FinishIntermissionEvent(intermissionEventId);
                return;
            }

            FinalizeNode();
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            MainControl.Cursor().SetCursorMode(false);
            InputActions().FindAction("UI/Cancel").performed += Escape;
            timeline.Resume();

            if (result is SkipCutscene)
            {
                // Stopping raises the same stopped event as reaching the end, so a skip follows
                // the normal exit path.
                timeline.Stop();
            }

            subtitles.SetActive(MainControl.Configuration.data.subtitles);
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Cancel").performed -= Escape;
            timeline.Pause();
        }

        private void Escape(InputAction.CallbackContext callbackContext)
        {
            if (pauseable is false)
            {
                return;
            }

            callbackContext.action.Reset();
            MainControl.SetHelperScreen<CutscenePauseControl>(cutscenePause);
        }
    }
}
