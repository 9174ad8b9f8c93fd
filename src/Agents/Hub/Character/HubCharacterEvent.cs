/*
 * Drives a hub hotspot for an intermission event whose availability comes from progress state. On
 * each resume it reads the "EVENT::" key for the event name and treats only the exact string
 * "enabled" as on. It then shows or hides the linked objects and turns the linked scripts on or
 * off to match. While the event is on, hovering sets the selection, selection shows the outline,
 * and a click or submit starts the intermission event.
 */
using Agents.Common;
using Agents.Main;
using CALRIVAN.Generics;
using static CALRIVAN.Generics.ScreenControl;
using CALRIVAN.Serialization;
using static AlvoNia.GamepadLayout;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.Hub.Character
{
    public class HubCharacterEvent : ChildControl<HubControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        public string eventName;

        public GameObject outlineRenderer;

        public GameObject[] enabledGameObjects;
        public MonoBehaviour[] enabledScripts;

        private bool eventEnabled;

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            var m = MainControl.ProgressState("EVENT::" + eventName);
            // Any other value, including null when no progress entry exists, leaves the event off.
            eventEnabled = m == "enabled";
            foreach (var g in enabledGameObjects)
            {
                g.SetActive(eventEnabled);
            }
            foreach (var s in enabledScripts)
            {
                s.enabled = eventEnabled;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!eventEnabled) { return; }
            RootControl.SetSelected(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!eventEnabled) { return; }
            RootControl.SetSelected(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!eventEnabled) { return; }
            MainControl.StartIntermissionEvent(eventName);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!eventEnabled) { return; }
            MainControl.StartIntermissionEvent(eventName);
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!eventEnabled) { return; }
            outlineRenderer.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // Unlike the other handlers, this one has no eventEnabled check, so the outline is
            // hidden even after the event has been turned off.
            outlineRenderer.SetActive(false);
        }
    }
}
