/*
 * Tracks the deck-builder UI entries for one character's cards and refreshes them when that
 * character's view is shown or hidden. CharacterRecord holds a map of ScreenRecord entries. Show
 * walks every entry, works out whether a downgrade is possible for it, and passes that result to
 * RecordUpdated. RecordUpdated asks the DeckBuilderControl to build an entry only once the entry's
 * card becomes visible. Hide deactivates only the entries that are already initialized. CardLimit
 * reads the character's current progress state to choose between deck size and stack size.
 */
using System;
using Agents.Common.Cards.CardInstance;
using Agents.DeckBuilder.CardSlot;
using Agents.DeckBuilder.CardsList;
using Agents.HeistEvents.Combat.Players;
using Agents.Main;
using AlvoNia.Agents.UI.Components.Tabs;
using Logic.Heist;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using Combat;
using static Combat.DeckDefinition;

namespace Agents.DeckBuilder
{
    public class ScreenRecord
    {
        /// <summary>
        /// Subscribers are invoked only at the end of a RecordUpdated call that got past the
        /// initialization check, so a hidden card that was never initialized does not notify them.
        /// </summary>
        private event UnityAction<ScreenRecord> _callback;

        public CardDefinitionItem cardDefinition;
        public CardInstanceControl cardInstanceControl;
        public DeckBuilderCardSlot slotControl;
        public CardListItemControl listItemControl;
        public bool initialized;
        public DeckBuilderControl deckBuilderControl;
        public CharacterRecord characterRecord;

        public void RecordUpdated(bool allowDowngrade)
        {
            // An uninitialized entry is built only if its card is visible; otherwise it returns
            // before any control, reset flag or subscriber is touched.
            if (!initialized)
            {
                if (cardDefinition.Visible)
                {
                    deckBuilderControl.InitializeScreenRecord(characterRecord, this);
                }
                else
                {
                    return;
                }
            }

            slotControl.gameObject.SetActive(cardDefinition.Visible);
            // The list item's visibility depends on Count being above zero, independent of the
            // slot, so a card can be visible in its slot while its list item is hidden.
            listItemControl.gameObject.SetActive(cardDefinition.Count > 0);

            slotControl.AllowReset(allowDowngrade);
            _callback?.Invoke(this);
        }

        public void SubscribeUpdate(UnityAction<ScreenRecord> callback) => _callback += callback;
        public void UnsubscribeUpdate(UnityAction<ScreenRecord> callback) => _callback -= callback;
    }

    [Serializable]
    public class CharacterRecord
    {
        public List<string> cardIds = new List<string>();
        public Dictionary<string, ScreenRecord> screenRecords = new Dictionary<string, ScreenRecord>();

        public string characterId;
        public CharacterStateDefinition.State state;

        public TabControl tabControl;

        public MainControl mainControl;

        public DeckDefinition deck;
        public DeckType deckType;
        public CardListItemControl listItemPrefab;
        
        public void Show(DeckBuilderControl rootControl)
        {
            foreach (var record in screenRecords.Values)
            {
                // Looks up the downgrade by the prefab's card id, so an entry can be downgraded
                // when some other entry's card upgrades into it.
                var allowDowngrade = CheckDowngrade(record.cardDefinition.cardPrefab.cardId);
                record.RecordUpdated(allowDowngrade);
            }
        }

        public void Hide(DeckBuilderControl rootControl)
        {
            // Uninitialized entries are skipped, matching RecordUpdated, which never touches their
            // controls before initialization.
            foreach (var record in screenRecords.Values.Where(record => record.initialized))
            {
                record.slotControl.gameObject.SetActive(false);
                record.listItemControl.gameObject.SetActive(false);
            }
        }

        public bool CheckDowngrade(string cardId)
        {
            // Linear scan over all entries: if any card definition has UpgradedToId "x", then
            // CheckDowngrade("x") is true. An empty map gives false.
            return screenRecords.Values.Any(card => card.cardDefinition.UpgradedToId == cardId);
        }

        public int CardLimit()
        {
            var characterState = mainControl.CurrentProgressScope().GetCharacter(characterId);
            // Combat uses DeckSize and Hacking uses StackSize; any other deck type throws.
            switch (deckType)
            {
                case DeckType.Combat:
                    return characterState.DeckSize;
                case DeckType.Hacking:
                    return characterState.StackSize;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deckType));
            }
        }
    }
}
