/*
 * Shows one card entry in the deck list. SetCard fills the title, AP cost, type icon and title
 * background from the record's card prefab, and subscribes CardUpdated so that record updates
 * redraw three indicators. Pointer enter and exit drive the root's selection only when no gamepad
 * is active. Select and deselect report this item to the root, and a left click asks the root to
 * remove the card. GetPreview lazily clones record.cardInstanceControl, which
 * DeckBuilderCardSlot.InitializeCard sets.
 */
using Agents.Common.Cards.CardInstance;
using Agents.UI.Components;
using AlvoNia.Agents.Common;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Agents.Main;
using Agents.HeistEvents;
using Debug = UnityEngine.Debug;

namespace Agents.DeckBuilder.CardsList
{
    public class CardListItemControl : ChildControl<DeckBuilderControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] public TextMeshProUGUI cardApCostTMP;
        [SerializeField] public Translate cardTitleTranslate;
        [SerializeField] public Image cardTypeImg;
        /// <summary>
        /// A card type missing from this map hides the type icon and shows the no-type title
        /// background.
        /// </summary>
        [SerializeField] public GenericDictionary<CardInstanceStats.CardType, Sprite> cardTypeSprites;
        [HideInInspector] public ScreenRecord record;
        [SerializeField] public IndicatorsControl indicators;
        [SerializeField] public GameObject titleBackgroundType;
        [SerializeField] public GameObject titleBackgroundNoType;

        public CardInstanceControl cardPreview;

        public void SetCard(ScreenRecord record)
        {
            this.record = record;

            CardInstanceStats cardInstanceStats = record.cardDefinition.cardPrefab.ObtainStats();

            cardTitleTranslate.SetTextId(record.cardDefinition.cardPrefab.TitleId());
            // The AP cost label is optional; a prefab without one skips it.
            if (cardApCostTMP != null) cardApCostTMP.text = cardInstanceStats.APCost().ToString();

            bool hasType = cardTypeSprites.ContainsKey(cardInstanceStats.type);
            if (hasType)
            {
                cardTypeImg.sprite = cardTypeSprites[cardInstanceStats.type];
            }
            cardTypeImg.gameObject.SetActive(hasType);
            // Each background is optional, and when both are present exactly one is active, chosen
            // by hasType.
            if (titleBackgroundType != null)
            {
                titleBackgroundType.SetActive(hasType);
            }
            if (titleBackgroundNoType != null)
            {
                titleBackgroundNoType.SetActive(!hasType);
            }

            record.SubscribeUpdate(CardUpdated);
        }

        void CardUpdated(ScreenRecord record)
        {
            // Uses the same rule as DeckBuilderCardSlot.UpdateIndicators. For example, Limit 3 and
            // Count 1 give Full, Empty, Empty, and Limit 0 leaves all three None.
            for (int i = 0; i < 3; i++)
            {
                IndicatorsControl.IndicatorState indicatorState = IndicatorsControl.IndicatorState.None;

                if (record.cardDefinition.Limit > i)
                {
                    if (record.cardDefinition.Count >= i + 1)
                    {
                        indicatorState = IndicatorsControl.IndicatorState.Full;
                    }
                    else
                    {
                        indicatorState = IndicatorsControl.IndicatorState.Empty;
                    }
                }

                indicators.SetIndicator(i, indicatorState);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // With a gamepad active, hovering leaves the selection unchanged.
            if (!MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(gameObject);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(null);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button removes the card; other buttons do nothing.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                RootControl.RemoveCard(record);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Tells the root which list item is current; OnDeselect clears it by passing null.
            RootControl.SelectedListItem(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            RootControl.SelectedListItem(null);
        }

        public void RemovePreview()
        {
            cardPreview.gameObject.SetActive(false);
            // Passing false keeps the local transform values when the preview is moved back under
            // this item.
            cardPreview.transform.SetParent(transform, false);
        }

        public CardInstanceControl GetPreview()
        {
            // ReferenceEquals tests only for a reference that was never assigned, not Unity's
            // destroyed-object null, so a clone is made once per item.
            if (ReferenceEquals(cardPreview, null))
            {
                cardPreview = Instantiate(record.cardInstanceControl, transform);
                cardPreview.gameObject.SetActive(false);
                // The clone starts hidden, at unit scale, as a child of this item.
                cardPreview.ObtainView().SetScale(Vector3.one);
            }

            return cardPreview;
        }
    }
}
