/*
 * Holds the serializable state of a run: zone, money, tags, loot, assets, player decks,
 * per-character states, map events and a string-to-string state table. Subscribers are notified
 * through the single progressChanged event, which most mutators raise after they change something.
 * Alertness is never stored as a number. It is derived from how many
 * HeistMapAlertnessIncreasedEvent entries mapEvents holds, so raising or lowering it adds or
 * removes those events. Merge overwrites every field with copies taken from another Progress.
 * HasLoot tests loot conditions, given as strings, against this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Logic.Loot;
using Cards;
using UnityEngine;
using Analytics = Unity.Services.Analytics;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public abstract class Progress
    {
        /// <summary>
        /// SerializeReference lets Unity store subclasses of HeistMapEvent in this one list.
        /// Alertness is also read from here, so changing the list changes alertness.
        /// </summary>
        [SerializeReference] [SerializeField] protected List<HeistMapEvent> mapEvents = new List<HeistMapEvent>();
        [SerializeField] protected List<string> tags = new List<string>();

        [SerializeReference] [SerializeField] protected List<LootItem> loot = new List<LootItem>();
        [SerializeField] protected List<string> assets = new List<string>();
        [SerializeField] protected string currentMarketStateId;
        [SerializeField] protected string currentCharacterStateId;
        [SerializeField] protected GenericDictionary<string, PlayerDeckData> decks = new GenericDictionary<string, PlayerDeckData>();
        [SerializeField] protected int zone;
        [SerializeField] protected int money;
        [SerializeField] protected GenericDictionary<string, CharacterState> characterStates = new GenericDictionary<string, CharacterState>();

        [SerializeField] public GenericDictionary<string, string> progressStates = new GenericDictionary<string, string>();

        public delegate void ProgressChanged(Progress progress);

        /// <summary>
        /// The backing delegate field is NonSerialized, so subscribers are not written out with the
        /// saved data.
        /// </summary>
        [field:NonSerialized]
        public event ProgressChanged progressChanged;
        
        public void SubscribeProgressChange(ProgressChanged changeEvent)
        {
            progressChanged += changeEvent;
        }
        
        public void UnsubscribeProgressChange(ProgressChanged changeEvent)
        {
            progressChanged -= changeEvent;
        }
        
        public void InvokeChange()
        {
            progressChanged?.Invoke(this);
        }

        /// <summary>
        /// The fields get new containers, so later edits to the source do not reach this object.
        /// Map events, decks and character states are cloned one by one, but loot items are shared
        /// by reference. The change event fires once, after every field has been replaced.
        /// </summary>
        public virtual void Merge(Progress progress)
        {
            zone = progress.zone;
            money = progress.money;
            tags = new List<string>(progress.tags);
            loot = new List<LootItem>(progress.loot);
            assets = new List<string>(progress.assets);
            mapEvents = new List<HeistMapEvent>();
            foreach (var mapEvent in progress.mapEvents)
            {
                mapEvents.Add((HeistMapEvent)mapEvent.Clone());
            }
            decks = new GenericDictionary<string, PlayerDeckData>();
            foreach (var kvp in progress.decks)
            {
                decks[kvp.Key] = kvp.Value.Clone();
            }
            characterStates = new GenericDictionary<string, CharacterState>();
            foreach (var kvp in progress.characterStates)
            {
                characterStates[kvp.Key] = (CharacterState)kvp.Value.Clone();
            }
            currentCharacterStateId = progress.currentCharacterStateId;
            currentMarketStateId = progress.currentMarketStateId;
            progressStates = new GenericDictionary<string, string>();
            foreach (var kvp in progress.progressStates)
            {
                progressStates[kvp.Key] = kvp.Value;
            }
            InvokeChange();
        }

        /// <summary>
        /// For Alertness, the two keywords test whether the alert has triggered. Any other value is
        /// parsed as a ceiling. For example, "3" with two increase events gives alertness 3, which
        /// is 3 or less, so the result is true. characterId is used only for HP, and int.Parse
        /// throws on a value that is not a number.
        /// </summary>
        public bool HasLoot(LootType type, string characterId, string value)
        {
            var found = false;
            switch (type)
            {
                case LootType.Alertness:
                    if (value == "is_not_triggered")
                    {
                        return !IsAlerted();
                    }
                    if (value == "is_triggered")
                    {
                        return IsAlerted();
                    }
                    found = CurrentAlertness() <= int.Parse(value);
                    break;
                case LootType.Card:
                    foreach (var ks in decks)
                    {
                        // A card counts only if some deck has a record for it with a limit above
                        // zero.
                        if (ks.Value.cardRecords.Any(record => record.cardId == value && record.limit > 0))
                        {
                            found = true;
                            // This break ends only the foreach. The break after the loop leaves
                            // the switch.
                            break;
                        }
                    }
                    break;
                case LootType.Money:
                    found = money >= int.Parse(value);
                    break;
                case LootType.Asset:
                    found = assets.Contains(value);
                    break;
                case LootType.HP:
                    found = characterStates[characterId].HP >= int.Parse(value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            return found;
        }

        public int GetZone()
        {
            return zone;
        }

        public int GetMoney()
        {
            return money;
        }

        /// <summary>
        /// The value is not clamped, so a negative modifier can take money below zero.
        /// </summary>
        public void ModifyMoney(int modifier)
        {
            money += modifier;
            InvokeChange();
        }

        public bool HasCharacter(string characterId)
        {
            return characterStates.ContainsKey(characterId);
        }

        public CharacterState GetCharacter(string characterId)
        {
            return characterStates[characterId];
        }

        public void SetCharacter(string id, CharacterState state)
        {
            // A clone is stored, so later edits to the caller's object do not change this state.
            // No change event is raised here.
            characterStates[id] = (CharacterState)state.Clone();
        }

        /// <summary>
        /// Returns false if any character has HP below 1, and true when there are no characters at
        /// all.
        /// </summary>
        public bool CheckCharacters()
        {
            foreach (var cs in characterStates.Values)
            {
                if (cs.HP < 1)
                {
                    return false;
                }
            }
            return true;
        }

        public List<HeistMapEvent> GetMapEvents()
        {
            return mapEvents;
        }

        /// <summary>
        /// The instance is added as it is, not cloned. Adding an alertness-increased event here
        /// also raises the derived alertness.
        /// </summary>
        public void AddMapEvent(HeistMapEvent mapEvent)
        {
            mapEvents.Add(mapEvent);
            InvokeChange();
        }

        public void AddTag(string newTag)
        {
            tags.Add(newTag);
            InvokeChange();
        }

        /// <summary>
        /// AddTag allows duplicates, and Remove drops only the first match. The event fires even
        /// when nothing was removed.
        /// </summary>
        public void RemoveTag(string tag)
        {
            tags.Remove(tag);
            InvokeChange();
        }

        public bool ContainsTag(string tag)
        {
            return tags.Contains(tag);
        }

        /// <summary>
        /// Returns the live list, so edits made through it do not raise the change event.
        /// </summary>
        public List<LootItem> GetLoot()
        {
            return loot;
        }

        public void AddLootItem(LootItem newLootItem)
        {
            loot.Add(newLootItem);
            InvokeChange();
        }

        public List<string> GetAssets()
        {
            return assets;
        }

        public void AddAsset(string asset)
        {
            assets.Add(asset);
            InvokeChange();
        }

        /// <summary>
        /// Drops only the first matching asset, and notifies even when the asset was absent.
        /// </summary>
        public void RemoveAsset(string asset)
        {
            assets.Remove(asset);
            InvokeChange();
        }

        public void ClearAssets()
        {
            assets.Clear();
            InvokeChange();
        }
        
        /// <summary>
        /// Returns the live key collection of decks rather than a copy.
        /// </summary>
        public ICollection<string> AvailableDecks()
        {
            return decks.Keys;
        }

        public bool ContainsDeck(string deckId)
        {
            return decks.ContainsKey(deckId);
        }

        /// <summary>
        /// Recreates decks if the field is null, then indexes by key without checking it first.
        /// ContainsDeck is the check callers can make beforehand.
        /// </summary>
        public PlayerDeckData GetDeckData(string deckId)
        {
            if (decks == null)
            {
                decks = new GenericDictionary<string, PlayerDeckData>();
            }
            return decks[deckId];
        }

        public void SetDeck(string deckId, PlayerDeckData deck)
        {
            Debug.Log("Set deck " + deckId);
            // Unlike Merge, this stores the given deck by reference, without cloning it.
            decks[deckId] = deck;
            InvokeChange();
        }

        /// <summary>
        /// True only while derived alertness equals MaxAlertness. IncreaseAlertness never adds
        /// events beyond that level.
        /// </summary>
        public bool IsAlerted()
        {
            return CurrentAlertness() == HeistProgress.MaxAlertness;
        }

        /// <summary>
        /// Counts only the increase events flagged processed, on top of a base of 1. For example,
        /// three increase events with one processed give 2 here, while CurrentAlertness gives 4.
        /// </summary>
        public int ProcessedAlertness()
        {
            return 1 + mapEvents.OfType<HeistMapAlertnessIncreasedEvent>().Count(alert => alert.processed);
        }

        /// <summary>
        /// The base level is 1 when no increase events exist.
        /// </summary>
        public int CurrentAlertness()
        {
            return 1 + mapEvents.OfType<HeistMapAlertnessIncreasedEvent>().Count();
        }

        /// <summary>
        /// Once the alert has triggered, this returns without lowering alertness or notifying. Each
        /// point removes the oldest increase event while alertness is above 1. For example,
        /// alertness 4 with 5 points removes three events and stops at 1. Alert-triggered events
        /// are left in place.
        /// </summary>
        public void DecreaseAlertness(int points)
        {
            if (IsAlerted())
            {
                return;
            }
            for (var i = 0; i < points; i++)
            {
                if (CurrentAlertness() > 1)
                {
                    var alert = mapEvents.OfType<HeistMapAlertnessIncreasedEvent>().First();
                    mapEvents.Remove(alert);
                }
            }
            InvokeChange();
        }

        /// <summary>
        /// Each point adds one increase event until MaxAlertness is reached. The step that reaches
        /// it also adds an alert-triggered event and sends a custom analytics event. Later points
        /// in the same call add nothing, so starting one below the maximum with 3 points adds just
        /// one increase event.
        /// </summary>
        public void IncreaseAlertness(int points)
        {
            for (var i = 0; i < points; i++)
            {
                var currentAlertness = CurrentAlertness();
                if (currentAlertness < HeistProgress.MaxAlertness)
                {
                    mapEvents.Add(new HeistMapAlertnessIncreasedEvent());
                    if (currentAlertness + 1 == HeistProgress.MaxAlertness)
                    {
                        mapEvents.Add(new HeistMapAlertTriggeredEvent());
                        Analytics.AnalyticsService.Instance.CustomData("alertnessAlertTriggered", new Dictionary<string, object>());
                    }
                }
            }
            InvokeChange();
        }

        /// <summary>
        /// Builds one labelled line per field, plus two lines for each deck: its id, then that
        /// deck's own DebugString.
        /// </summary>
        public string DebugString()
        {
            var result = $"alertness      : {CurrentAlertness()}\n";
            result += $"zone           : {zone}\n";
            result += $"money          : {money}\n";
            result += "tags           : " + string.Join(",", tags.ToArray()) + "\n";
            result += "loot           : " + string.Join(",", loot.ConvertAll(loot => loot.ToString()).ToArray()) + "\n";
            result += "assets         : " + string.Join(",", assets.ToArray()) + "\n";
            result += "char state     : "+currentCharacterStateId + "\n";
            result += "market state   : "+currentMarketStateId + "\n";
            result += "decks          : \n";
            foreach (var ks in decks)
            {
                result += " - " + ks.Key + "\n";
                result += " - " + ks.Value.DebugString() + "\n";
            }

            result += "players   : TODO\n";
            return result;
        }

        /// <summary>
        /// Neither id setter raises the change event.
        /// </summary>
        public void SetCurrentMarketStateId(string stateId)
        {
            currentMarketStateId = stateId;
        }

        public string GetCurrentMarketStateId()
        {
            return currentMarketStateId;
        }

        public void SetCurrentCharacterStateId(string stateId)
        {
            currentCharacterStateId = stateId;
        }

        public string GetCurrentCharacterStateId()
        {
            return currentCharacterStateId;
        }
        
        /// <summary>
        /// Reads the deck from mainControl's current progress scope, not from this instance, and
        /// does nothing when that deck is absent. It counts the cards that are both visible and
        /// have a limit above zero, then reports the count through TrackStat.
        /// </summary>
        public void CheckAchievementBusinessIsBusiness(Agents.Main.MainControl mainControl) {
            if (!mainControl.CurrentProgressScope().ContainsDeck(Constants.AlexPrimaryDeckId))
            {
                return;
            }
            
            var count = mainControl.CurrentProgressScope().GetDeckData(Constants.AlexPrimaryDeckId).cardRecords
                .Count(cardRecord => cardRecord.visible && cardRecord.limit > 0);
            mainControl.TrackStat("stats_cards_count",false,count,true);
        }
    }
}
