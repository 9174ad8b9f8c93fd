/*
 * Menu slot that forwards UI select and deselect events to assignable actions. The pointer drives
 * selection by selecting the slot on enter and clearing it on exit.
 */
using CALRIVAN.Generics;
using System;
using Agents.UI.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.MainMenu
{
    public class MainMenuProfileSlot : Control, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public int index;
        public Button deleteButton;

        public Translate locationTranslate;

        public Action selectAction;
        public Action deselectAction;

        public void OnSelect(BaseEventData eventData)
        {
            selectAction?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            deselectAction?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Selection is cleared only if this slot still holds it, so leaving never drops a
            // selection another object has taken.
            if (MainControl.CurrentSelectedGameObject() == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
