/*
 * Drives one deck-builder slot bound to a ScreenRecord. InitSlot stores the record, subscribes to
 * its updates and wires the upgrade and reset buttons to the supplied callbacks. After that, every
 * record update refreshes whether the upgrade button shows and redraws the three count indicators.
 * InitializeCard reads the record, so it must run after InitSlot; on its first call only, it
 * builds a display-only copy of the card and places it in the slot.
 */
using System.Linq;
using Agents.Main;
using AlvoNia.Agents.Common;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents;

namespace Agents.DeckBuilder.CardSlot
{
    public class DeckBuilderCardSlot : Control
    {
        /// <summary>
        /// Front alpha given to a card that is visible while its Count and Limit are both zero.
        /// </summary>
        [SerializeField] public float unavailableCardAlpha = 0.5f;

        /// <summary>
        /// Makes InitializeCard build the card copy only once; any later call returns straight
        /// away.
        /// </summary>
        [HideInInspector] public bool cardInitialized = false;

        [HideInInspector] public ScreenRecord record = null;
        [SerializeField] public CardSlotControl slot;
        [SerializeField] public IndicatorsControl indicators;
        [SerializeField] public Button upgradeButton;
        [SerializeField] public Button resetButton;

        UnityAction<ScreenRecord> _upgrade;
        UnityAction<ScreenRecord> _downgrade;

        public void InitSlot(ScreenRecord record, UnityAction<ScreenRecord> upgrade, UnityAction<ScreenRecord> downgrade)
        {
            this.record = record;
            this.record.SubscribeUpdate(RecordUpdated);

            _upgrade = upgrade;
            _downgrade = downgrade;

            // The lambdas read the record field when the button is clicked, so the callbacks get
            // whatever record the slot holds at that moment.
            upgradeButton.onClick.AddListener(() => _upgrade(this.record));
            resetButton.onClick.AddListener(() => _downgrade(this.record));
        }

        void RecordUpdated(ScreenRecord screenRecord)
        {
            UpdateUpgradeButton();
            UpdateIndicators();
        }

        public void AllowReset(bool allow)
        {
            resetButton.gameObject.SetActive(allow);
        }

        /// <summary>
        /// The button shows when the card's stats are upgradeable and the current progress scope
        /// holds a LootItemCardUpgrade with the same cardId. In the Playtest environment, being
        /// upgradeable is enough on its own.
        /// </summary>
        void UpdateUpgradeButton()
        {
            bool show = false;

            string cardId = record.cardDefinition.cardPrefab.cardId;
            bool upgradeable = record.cardDefinition.cardPrefab.ObtainStats().Upgradeable();
            LootItemCardUpgrade upgradeLoot = MainControl.CurrentProgressScope().GetLoot().OfType<LootItemCardUpgrade>().FirstOrDefault(loot => loot.cardId == cardId && loot.cardId == cardId);
            show = upgradeable && upgradeLoot != null;

            bool playtestOverride = MainControl.env == MainControl.Environment.Playtest;
            if (upgradeable && playtestOverride)
            {
                show = true;
            }

            upgradeButton.gameObject.SetActive(show);
        }

        public void UpdateIndicators()
        {
            var definition = record.cardDefinition;

            // Each of the three indicators is None past Limit, Full up to Count and Empty in
            // between. For example, Limit 2 and Count 1 give Full, Empty, None.
            for (int i = 0; i < 3; i++)
            {
                IndicatorsControl.IndicatorState indicatorState = IndicatorsControl.IndicatorState.None;

                if (definition.Limit > i)
                {
                    if (definition.Count >= i + 1)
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

        public void InitializeCard(RectTransform cardsGridViewport)
        {
            if (cardInitialized)
            {
                return;
            }
            cardInitialized = true;

            // The copy is kept on the record so that CardListItemControl.GetPreview can later
            // clone it.
            CardInstanceControl card = record.cardDefinition.cardPrefab.CleanCopy(slot.pointer);
            record.cardInstanceControl = card;
            card.ObtainView().SetDockedPosition(Vector3.zero, Vector3.zero, Vector3.zero, false);

            // Both the card and its view's selectable are switched off, so the copy in the grid
            // only displays.
            card.SetInteractable(false);
            card.ObtainView().selectable.interactable = false;
            card.ObtainView().ScrollRectParent(cardsGridViewport);

            // Set card usage count
            card.ObtainStats().cardUsage = record.cardDefinition.UsageCount;

            //set in slot
            slot.card = card;

            // A card that is visible but can't be added (zero Count and zero Limit) is dimmed
            // instead of hidden.
            if (record.cardDefinition.Count == 0 && record.cardDefinition.Limit == 0 && record.cardDefinition.Visible)
            {
                card.ObtainView().SetFrontAlpha(unavailableCardAlpha);
            }
        }
    }
}
