/*
 * One row in the combat outcome list. SetLootItem creates the loot visual for the row, and for a
 * Card reward it also builds a hidden card view used as a hover popup. Mouse hover is turned into
 * UI selection, so mouse and gamepad both go through OnSelect and OnDeselect. Those show or hide
 * the popup and call the listeners set by SetSelectionListeners.
 */
using System;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Agents.Misc;
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using static Logic.Loot;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Agents.HeistEvents.Combat.EncounterResult
{
    public class OutcomeListItemControl : CALRIVAN.Generics.Control, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum HoverSide
        {
            Left = 1,
            Right = 2,
        }
        /// <summary>
        /// True only once a non-null hover object is set; it guards showing and hiding in OnSelect
        /// and OnDeselect.
        /// </summary>
        private bool hover;
        public RectTransform hoverTransform;
        public GameObject hoverObject;
        public Loot lootItem;
        public LootItemControl lootItemControl;
        public Action<OutcomeListItemControl> OnSelected;
        public Action<OutcomeListItemControl> OnDeselected;
        public HoverSide hoverSide;

        /// <summary>
        /// Does nothing without a hover object. It resets the popup's scale and position, then
        /// halves its size (0.5, 0.5, 1) before anchoring it for the chosen side.
        /// </summary>
        public void SetHoverSide(HoverSide side)
        {
            if (hoverObject == null)
            {
                return;
            }
            hoverSide = side;
            RectTransform rect = hoverObject.transform as RectTransform;
            rect.localScale = Vector3.one;
            rect.localPosition = Vector3.zero;
            rect.localScale = new Vector3(0.5f, 0.5f, 1f);
            // The hover object's first child is treated as its title, so the hover object must
            // have at least one child or GetChild throws.
            RectTransform titleObject = rect.transform.GetChild(0).transform as RectTransform;
            switch (side)
            {
                case HoverSide.Left:
                    // Left: the container is pinned to the row's top-left corner and shifted 40
                    // units further left. The popup hangs off the container's top-right with its
                    // pivot at the popup's bottom-left.
                    hoverTransform.anchorMin = new Vector2(0f, 1);
                    hoverTransform.anchorMax = new Vector2(0f, 1);
                    hoverTransform.pivot = new Vector2(0, 1);
                    hoverTransform.anchoredPosition = new Vector3(-40, 0, 0);
                    rect.anchorMin = new Vector2(1, 1);
                    rect.anchorMax = new Vector2(1, 1);
                    rect.pivot = new Vector2(0, 0);
                    rect.localPosition = Vector3.zero;
                    titleObject.pivot = new Vector2(1, 1);
                    titleObject.localPosition = new Vector2(0, 0);
                    break;
                
                case HoverSide.Right:
                    // Right mirrors Left: the container is pinned to the top-right corner, shifted
                    // 40 units right, and the popup is anchored to the container's top-left.
                    hoverTransform.anchorMin = new Vector2(1f, 1);
                    hoverTransform.anchorMax = new Vector2(1f, 1);
                    hoverTransform.pivot = new Vector2(1, 1);
                    hoverTransform.anchoredPosition = new Vector3(40, 0, 0);
                    rect.anchorMin = new Vector2(0, 1);
                    rect.anchorMax = new Vector2(0, 1);
                    rect.pivot = new Vector2(0, 0);
                    rect.localPosition = Vector3.zero;
                    titleObject.pivot = new Vector2(0, 1);
                    titleObject.localPosition = new Vector2(0, 0);
                    break;
                default:
                    // Any value outside the two enum members throws.
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }
        }
        
        public void SetHoverObject(GameObject newHoverObject, HoverSide side = HoverSide.Right)
        {
            hover = newHoverObject != null;
            hoverObject = newHoverObject;
            (hoverObject.transform as RectTransform).SetParent(hoverTransform, false);
            SetHoverSide(side);
        }
        public void OnSelect(BaseEventData eventData)
        {
            if (hover)
            {
                hoverObject.SetActive(true);
            }
            OnSelected?.Invoke(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (hover)
            {
                hoverObject.SetActive(false);
            }
            
            OnDeselected?.Invoke(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering selects this row, so mouse users trigger the same OnSelect path as gamepad
            // navigation.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Selection is cleared only if it still belongs to this row, so a row that has already
            // taken the selection keeps it.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
        
        public void SetSelectionListeners(Action<OutcomeListItemControl> selectionEvent, Action<OutcomeListItemControl> deselectionEvent)
        {
            OnSelected = selectionEvent;
            OnDeselected = deselectionEvent;
        }

        public void SetLootItem(LootItemList lootItemList, Loot lootItem)
        {
            // The prefab is chosen by loot type and positive flag, and it is parented to this row.
            lootItemControl = Instantiate(lootItemList.Get(lootItem.lootType, lootItem.lootPositive), transform);
            lootItemControl.SetValue(lootItem.lootType, lootItem.lootValue);
            this.lootItem = lootItem;

            if (lootItem.lootType == LootType.Card)
            {
                // characterId is used as the deck id to look up the card definition by its
                // lootValue id.
                CardDefinitionItem card = MainControl.GetDeckDefinition(lootItem.characterId).ById(lootItem.lootValue);
                AttachHoverCard(card);
            }
        }

        /// <summary>
        /// Instantiates the card, takes its view and hides the clone root, then moves the view into
        /// the hover container. The view is drawn on "UI Front" at 10 above the active screen's
        /// order (screen order 5 gives 15) and stays hidden until the row is selected.
        /// </summary>
        private void AttachHoverCard(CardDefinitionItem card)
        {
            CardInstanceControl cardClone = Instantiate(card.cardPrefab, transform);
            cardClone.AfterInstantiate(card.cardPrefab);
            CardInstanceView hoverObject = cardClone.ObtainView();
            cardClone.gameObject.SetActive(false);
            SetHoverObject(hoverObject.gameObject, HoverSide.Right);
            hoverObject.SetSortLayer("UI Front");
            int baseOrder = MainControl.GetActiveScreen<ScreenControl>().UI.sortingOrder + 10;
            hoverObject.SetSortOrder(baseOrder);
            this.hoverObject.SetActive(false);
        }
    }
}
