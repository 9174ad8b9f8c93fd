/*
 * Makes a hub character hoverable, selectable and clickable. Pointer enter and exit route
 * selection through the root control, and selection shows or hides an outline. A click or submit
 * changes to the dialogue screen prefab, passing a loader. The nested loader copies the dialogue
 * graph asset and registers a callback that hands the copy to the loaded screen.
 */
using Agents.Common;
using Agents.Main;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using static AlvoNia.GamepadLayout;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.Hub.Character
{
    public class HubCharacterControl : ChildControl<HubControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        public AssetReference dialoguePrefabReference;
        public TextAsset dialogueGraph;

        public Selectable selectable;

        public Renderer outlineRenderer;

        private void Start()
        {
            enabled = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled) { return; }
            RootControl.SetSelected(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!enabled) { return; }
            RootControl.SetSelected(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!enabled) { return; }
            MainControl.ScreenChange(dialoguePrefabReference, new DialogLoader(dialogueGraph));
        }

        public void OnSubmit(BaseEventData eventData)
        {
            MainControl.ScreenChange(dialoguePrefabReference, new DialogLoader(dialogueGraph));
        }

        public void OnSelect(BaseEventData eventData)
        {
            outlineRenderer.gameObject.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            outlineRenderer.gameObject.SetActive(false);
        }

        public class DialogLoader : MainControl.ScreenLoadedCallback
        {
            public TextAsset dialogue;
            public DialogLoader(TextAsset dialogue)
            {
                // Instantiate gives this loader its own copy of the TextAsset. The name is copied
                // back because Unity appends "(Clone)" to the names of instantiated objects.
                this.dialogue = Object.Instantiate(dialogue);
                this.dialogue.name = dialogue.name;

                // Runs once the screen has loaded. The cast throws InvalidCastException if that
                // screen is not a DialogueControl.
                callback += (screen) =>
                {
                    ((HeistEvents.Dialogue.DialogueControl)screen).dialogueGraph = this.dialogue;
                };
            }
        }
    }
}
