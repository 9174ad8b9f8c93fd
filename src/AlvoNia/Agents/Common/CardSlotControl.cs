/*
 * A card slot UI element that turns pointer and navigation events into UnityEvents and sound cues.
 * Hovering an interactable slot makes it the selected object, which plays the hover sound and
 * raises OnSelected. Submit plays a click or a disabled sound depending on interactable, while
 * pointer clicks raise OnLeftClick or OnRightClick without checking it.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CALRIVAN.Generics;
using Agents.Common.Cards.CardInstance;

namespace AlvoNia.Agents.Common
{
    public class CardSlotControl : Control, ISubmitHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
        ISelectHandler, IDeselectHandler
    {
        public Selectable selectable;
        public CardInstanceControl card;

        [Space]
        public Transform pointer;

        [Space]
        public UnityEvent OnLeftClick;
        public UnityEvent OnRightClick;
        public UnityEvent OnSubmitted;
        public UnityEvent OnSelected;
        public UnityEvent OnDeselected;

        [Space]
        public StudioEventEmitter clickEmitter;
        public StudioEventEmitter clickDisabledEmitter;
        public StudioEventEmitter hoverEmitter;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!selectable.interactable)
            {
                return;
            }
            
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Checks ownership first, so leaving this slot never clears a selection that another
            // object has taken.
            if (MainControl.CurrentSelectedGameObject() == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Only an interactable slot raises OnSubmitted; any other slot just plays the disabled
        /// sound.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (selectable.interactable)
            {
                clickEmitter.Play();
                OnSubmitted?.Invoke();
            }
            else
            {
                clickDisabledEmitter.Play();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    OnLeftClick?.Invoke();
                    break;
                case PointerEventData.InputButton.Right:
                    OnRightClick?.Invoke();
                    break;
                // Middle and any other buttons are ignored.
                case PointerEventData.InputButton.Middle:
                default:
                    break;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            hoverEmitter.Play();
            OnSelected?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnDeselected?.Invoke();
        }
    }
}
