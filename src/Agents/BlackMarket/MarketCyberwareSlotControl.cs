/*
 * Displays one cyberware offer in the black market. SetBlackMarketSlot stores the offer and
 * character state, fills in title, description and icon, and sets the price, checkmark and
 * new-item indicators. Pointer and selection events become the On...Action callbacks that the
 * owning screen subscribes to. Each of these is ignored while the button is not interactable,
 * except deselect and pointer exit.
 */
using System;
using Agents.Main;
using Agents.UI.Components;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Button = UnityEngine.UI.Button;
using CALRIVAN.Generics;
using static Agents.BlackMarket.BlackMarketControl;

namespace Agents.BlackMarket
{
    public class MarketCyberwareSlotControl : ChildControl<ScreenControl, Model, Model, View>,
        ISubmitHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {   
        public RectTransform pointer;
        public new Button button;
        public float unavailableCardAlpha;
        public Nameplate priceTag;
        public Image priceCheckmark;
        public Image newNotification;
        public CyberwareSlot slotData;
        public CharacterState characterState;
        public Action<MarketCyberwareSlotControl> OnSubmitAction;
        public Action<MarketCyberwareSlotControl> OnSelectAction;
        public Action<MarketCyberwareSlotControl> OnDeselectAction;
        public Action<MarketCyberwareSlotControl> OnLeftClickAction;
        public Action<MarketCyberwareSlotControl> OnRightClickAction;

        public Translate titleTranslate;
        public Translate descriptionTranslate;
        public Image itemImage;

        public void SetBlackMarketSlot(CyberwareSlot cyberwareSlot, CharacterState characterState)
        {
            slotData = cyberwareSlot;
            this.characterState = characterState;

            titleTranslate.SetTextId($"cyberware.{cyberwareSlot.cyberware.id}");
            descriptionTranslate.SetTextId($"cyberware.{cyberwareSlot.cyberware.id}__description");
            itemImage.sprite = cyberwareSlot.cyberware.icon;
            
            UpdateIndicators();
        }
        
        /// <summary>
        /// Not owned shows the price tag; owned shows the checkmark and hides the price, whose text
        /// is still written. Nothing here hides the checkmark once shown.
        /// </summary>
        public void UpdateIndicators()
        {
            SetNewNotification(slotData.newCyberware);
            if (!characterState.cyberwareAvailable.Contains(slotData.cyberware.id))
            {
                SetPriceTag(slotData.price, true);
                return;
            }
            
            ShowCheckmark();
            SetPriceTag(slotData.price, false);
        }
        
        private void SetPriceTag(int price, bool active)
        {
            priceTag.gameObject.SetActive(active);
            priceTag.text.text = price.ToString();
        }
        
        private void ShowCheckmark()
        {
            priceCheckmark.gameObject.SetActive(true);
        }
        
        private void SetNewNotification(bool shown)
        {
            newNotification.gameObject.SetActive(shown);
        }

        /// <summary>
        /// Hovering an interactable slot makes it the selected object through RootControl, so hover
        /// and gamepad focus share one selected state.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            RootControl.SetSelected(gameObject);
        }

        /// <summary>
        /// Clears selection only if this slot is still the selected object, so leaving it does not
        /// drop another slot's selection.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (MainControl.CurrentSelectedGameObject() == gameObject)
            {
                RootControl.SetSelected(null);
            }
        }

        /// <summary>
        /// Left and right buttons go to their own callbacks; other buttons do nothing.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    OnLeftClickAction?.Invoke(this);
                    break;
                case PointerEventData.InputButton.Right:
                    OnRightClickAction?.Invoke(this);
                    break;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            OnSelectAction?.Invoke(this);
        }

        /// <summary>
        /// Runs even when the button is not interactable, so the screen can always clear its
        /// selection.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            OnDeselectAction?.Invoke(this);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            OnSubmitAction?.Invoke(this);
        }
    }
}
