/*
 * Runs the black market screen. On open it reads the market state and builds titled grids: card
 * offers go on the Cards tab, grouped by deck, and cyberware offers go on the Cyberware tab,
 * grouped by character. Every offered id is appended to a seen list kept in global progress. Slots
 * send selection, clicks and submits back here, where BuyCard and BuyCyberware check ownership and
 * money, subtract the price and refresh indicators. Deck definitions are cached in decks, changed
 * in place by card purchases and written back by SaveDecks. Input handlers are attached in
 * OnResume and removed in OnPause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.Main;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Cards;
using FMODUnity;
using AlvoNia;
using AlvoNia.Agents.Common;
using AlvoNia.Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Agents.BlackMarket
{
    public class BlackMarketControl : ScreenControl
    {
        /// <summary>
        /// Hint-bar contents for each tab, built in InitGamepadLayouts; the Cyberware bar has no
        /// inspect entry because OnInspectAction only acts on card slots.
        /// </summary>
        private GamepadBarState _cardsBarState;
        private GamepadBarState _cyberwareBarState;
        public TabController tabController;
        
        public Label sectionTitlePrefab;
        public GameObject cardGridPrefab;
        public GameObject cyberwareGridPrefab;
        public CardSlotControl cardSlotPrefabNew;
        public MarketCyberwareSlotControl cyberwareSlotPrefab;
        /// <summary>
        /// Deck definitions keyed by deck id, filled lazily in InitCards; BuyCard changes entries
        /// in place and SaveDecks persists every entry held here.
        /// </summary>
        public Dictionary<string, Combat.DeckDefinition> decks = new Dictionary<string, Combat.DeckDefinition>();
        /// <summary>
        /// Focused card slot or null; SelectedSlot keeps it current and OnInspectAction reads it.
        /// </summary>
        public CardSlot _selectedCardSlot;
        public MarketCyberwareSlotControl _selectedCyberwareSlot;
        public StudioEventEmitter selectedEmitter;
        public StudioEventEmitter clickEnabledEmitter;
        public StudioEventEmitter clickDisabledEmitter;
        public UnityEngine.Playables.PlayableDirector notEnoughMoneyTimeline;
        public StatsPanelControl statsPanel;
        public GameObject backButton;

        public CardInspectControl cardInspectPrefab;

        /// <summary>
        /// Subscribes the tab-change handler that switches the gamepad hint bar; a tab click only
        /// updates the bar once this handler is registered.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitGamepadLayouts();
        }


        /// <summary>
        /// Builds both tab grids, then selects Cards, which also applies the card hint bar through
        /// the OnTabClicked handler.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();
            InitCards();
            InitCyberware();
            tabController.TabClicked("Cards");
        }

        /// <summary>
        /// Enables and subscribes the toggle, inspect and cancel actions and the control-scheme
        /// listener; OnPause removes each of these, so the two must stay paired or handlers would
        /// run twice after another resume.
        /// </summary>
        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += ToggleTabs;
            InputActions().FindAction("UI/Inspect").Enable();
            InputActions().FindAction("UI/Inspect").performed += OnInspectAction;
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
        }
        
        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Toggle").performed -= ToggleTabs;
            InputActions().FindAction("UI/Inspect").Disable();
            InputActions().FindAction("UI/Inspect").performed -= OnInspectAction;
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }
        
        /// <summary>
        /// Acts only on the frame the button went down, so a held button does not close repeatedly;
        /// Reset returns the action to its waiting state before the screen is dismissed.
        /// </summary>
        private void OnCancel(InputAction.CallbackContext ctx)
        {
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }
            
            ctx.action.Reset();
            CloseBlackMarket();
        }

        /// <summary>
        /// Saves cached decks whenever the screen closes, in addition to the save after each card
        /// purchase.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            SaveDecks();
        }

        public void CloseBlackMarket()
        {
            DismissHelperScreen();
        }

        private void OnControlsChanged(PlayerInput obj)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Gamepad hides the cursor and back button, keyboard and mouse shows both; any other
        /// scheme name, including null, throws InvalidEnumArgumentException.
        /// </summary>
        private void UpdateCursor()
        {
            switch (MainControl.MainPlayerInput().currentControlScheme)
            {
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    backButton.SetActive(false);
                    break;
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    backButton.SetActive(true);
                    break;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// With a gamepad only, returns the first Selectable under the current tab's content so
        /// focus starts inside the grid; with the mouse, no tab or an empty tab it returns null.
        /// </summary>
        public override GameObject GetInitSelection()
        {
            if (MainControl.IsGamepadOn() && tabController.SelectedTab != null)
            {
                var selectableInGrid = tabController.SelectedTab.tabContent.GetComponentsInChildren<Selectable>().FirstOrDefault();
                if (selectableInGrid != null)
                {
                    var selectable = selectableInGrid;
                    return selectable.gameObject;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Data for one card offer: the definition shown (the upgraded one when there is an
        /// upgrade), its UI pieces once built, price, new flag, and the deck and card ids used to
        /// look the definition up.
        /// </summary>
        public class CardSlot
        {
            public CardDefinitionItem cardDefinitionItem;
            public CardSlotControl slotControl;
            public BlackMarketCardSlot blackMarketCardSlot;
            public CardInstanceControl cardInstanceControl;
            public int price;
            public bool newCard;
            public string deckId;
            public string cardId;
        }

        private void InitCards()
        {
            // Sections are created in the order of these default deck keys; every market offer's
            // deckId must be one of them, otherwise marketPerDeck[...] throws
            // KeyNotFoundException.
            var deckIds = MainControl.defaultDeckRefs.Keys.ToArray();

            var marketPerDeck = new Dictionary<string, List<CardSlot>>();
            
            foreach (var deckId in deckIds)
            {
                marketPerDeck.Add(deckId, new List<CardSlot>());
            }

            var marketSeen = MainControl.MarketState();
            var progressSeenCards = MainControl.ProgressState(Constants.BlackMarketSeenCards, "");
            // The seen list is written back (empty if absent) before the loop so the += below
            // always has an entry to extend.
            MainControl.GlobalProgress().progressStates[Constants.BlackMarketSeenCards] = progressSeenCards;
            // Seen ids are stored as one string with each id followed by ';', e.g. "a;b;", and
            // matched by exact element after the split.
            var seenCards = progressSeenCards.Split(";");
            foreach (var marketCard in marketSeen.cardStates)
            {
                if (!decks.ContainsKey(marketCard.deckId))
                {
                    decks[marketCard.deckId] = MainControl.GetDeckDefinition(marketCard.deckId);
                }

                var cardId = marketCard.cardId;
                var cardDefinitionItem = decks[marketCard.deckId].ById(cardId);
                // When the stored card has an upgrade, the offer shows the upgraded definition,
                // while the seen check and the seen list keep using the market state's original
                // id.
                if (cardDefinitionItem.UpgradedToId != null && cardDefinitionItem.UpgradedToId.Length > 0)
                {
                    cardId = cardDefinitionItem.UpgradedToId;
                    cardDefinitionItem = decks[marketCard.deckId].ById(cardId);
                }
                
                // The flag uses the list read before this loop, so an offer shows as new only on
                // the first open after it appears, and only if the market marked it new.
                var alreadySeen = seenCards.Contains(marketCard.cardId);

                marketPerDeck[marketCard.deckId].Add(new CardSlot()
                {
                    cardDefinitionItem = cardDefinitionItem,
                    newCard = marketCard.markAsNew && !alreadySeen,
                    price = marketCard.price,
                    deckId = marketCard.deckId,
                    cardId = cardId
                });
                // Only the list read before the loop is checked, so a card id offered twice in one
                // pass is appended twice.
                if (!alreadySeen)
                {
                    MainControl.GlobalProgress().progressStates[Constants.BlackMarketSeenCards] += marketCard.cardId + ";";
                }

            }

            foreach (var deckId in deckIds)
            {
                var market = marketPerDeck[deckId];
                if (market.Count == 0)
                {
                    continue;
                }

                var tabCards = tabController.GetTab("Cards");
                var transform = tabCards.tabScrollContent.transform;
                var title = Instantiate(sectionTitlePrefab, transform);
                // The section title uses the part of deckId before "--", e.g. "alpha--two" gives
                // characters.alpha.texts.character_class.
                var splitName = deckId.Split("--");
                title.SetTextId($"characters.{splitName[0]}.texts.character_class");
                var cardGrid = Instantiate(cardGridPrefab, transform);

                // New offers first, then by the stats type's CompareTo, then by title id
                // ordinally, so layout does not depend on market order.
                market.Sort((x, y) =>
                {
                    if (x.newCard && !y.newCard)
                    {
                        return -1;
                    }
                    if (!x.newCard && y.newCard)
                    {
                        return 1;
                    }

                    var stats = x.cardDefinitionItem.cardPrefab.ObtainStats();
                    var enemyStats = y.cardDefinitionItem.cardPrefab.ObtainStats();

                    //sort by type, then by title, so they have consistent ordering
                    var compare = stats.type.CompareTo(enemyStats.type);
                    if (compare != 0)
                        return compare;
                    return string.Compare(x.cardDefinitionItem.cardPrefab.TitleId(), y.cardDefinitionItem.cardPrefab.TitleId(), StringComparison.Ordinal);
                });

                foreach (var cardSlot in market)
                {
                    cardSlot.cardDefinitionItem = decks[cardSlot.deckId].ById(cardSlot.cardId);

                    cardSlot.slotControl = Instantiate(cardSlotPrefabNew, cardGrid.transform);
                    cardSlot.blackMarketCardSlot = cardSlot.slotControl.GetComponent<BlackMarketCardSlot>();
                    cardSlot.blackMarketCardSlot.priceTag.text.text = cardSlot.price.ToString();
                    cardSlot.blackMarketCardSlot.newItemIndicator.SetActive(cardSlot.newCard);
                    // The card instance is a display copy placed at the slot's pointer: tooltip
                    // off until selected, not interactable itself, and scrolled with the tab
                    // viewport.
                    var control = Instantiate(cardSlot.cardDefinitionItem.cardPrefab, cardSlot.slotControl.pointer);
                    control.AfterInstantiate(cardSlot.cardDefinitionItem.cardPrefab);
                    cardSlot.cardInstanceControl = control;
                    control.ObtainView().Visibility(true);
                    control.ObtainView().ScrollRectParent(tabCards.tabViewport);
                    control.ObtainView().ToggleTooltip(false);
                    control.SetInteractable(false);
                    
                    cardSlot.slotControl.card = control;
                    cardSlot.blackMarketCardSlot.UpdateIndicators(cardSlot.cardDefinitionItem);

                    // Each foreach iteration has its own cardSlot variable, so every listener acts
                    // on its own slot; left click and submit both buy, right click opens the
                    // inspect dialog.
                    cardSlot.slotControl.OnSelected.AddListener(() => SelectedSlot(cardSlot));
                    cardSlot.slotControl.OnDeselected.AddListener(() => SelectedSlot(null));
                    cardSlot.slotControl.OnLeftClick.AddListener(() => BuyCard(cardSlot));
                    cardSlot.slotControl.OnRightClick.AddListener(() => ShowCardDetails(cardSlot));
                    cardSlot.slotControl.OnSubmitted.AddListener(() => BuyCard(cardSlot));
                }

                cardGrid.SetActive(true);
            }
        }

        /// <summary>
        /// Data for one cyberware offer: the registry entry, the owning character's state that
        /// records purchases, price and new flag.
        /// </summary>
        public class CyberwareSlot
        {
            public CyberwareRegistry.Cyberware cyberware;
            public CharacterState characterState;
            public int price;
            public bool newCyberware;
        }

        /// <summary>
        /// Groups cyberware offers by the item's characterId, builds one section per character and
        /// appends unseen ids to the seen list while building slots.
        /// </summary>
        private void InitCyberware()
        {   
            var marketSeen = MainControl.MarketState();
            var progressSeenCyberware =
                MainControl.ProgressState(Constants.BlackMarketSeenCyberware, "");
            MainControl.GlobalProgress().progressStates[Constants.BlackMarketSeenCyberware] = progressSeenCyberware;
            var seenCyberware = progressSeenCyberware.Split(";");
            var marketPerCharacter = new Dictionary<string, List<CyberwareSlot>>();
            foreach (var marketCyberware in marketSeen.cyberwareStates)
            {
                var cyberware = MainControl.cyberwareRegistry.ById(marketCyberware.cyberwareId);
                // As with cards, the new flag uses the seen list read at the start, so it shows
                // only on the first open after the item appears.
                var alreadySeen = seenCyberware.Contains(marketCyberware.cyberwareId);

                var characterState =
                    MainControl.CurrentProgressScope().GetCharacter(cyberware.characterId);

                if (!marketPerCharacter.ContainsKey(cyberware.characterId))
                {
                    marketPerCharacter.Add(cyberware.characterId, new List<CyberwareSlot>());
                }
                marketPerCharacter[cyberware.characterId].Add(new CyberwareSlot()
                {
                    cyberware = cyberware,
                    characterState = characterState,
                    newCyberware = marketCyberware.markAsNew && !alreadySeen,
                    price = marketCyberware.price,
                });
            }

            // Each list holds at least one offer, since a key is created only right before its
            // first offer is added.
            foreach (var character in marketPerCharacter)
            {
                var market = character.Value;
                if (market.Count == 0)
                {
                    continue;
                }

                var characterState = MainControl.CurrentProgressScope().GetCharacter(character.Key);
                var tabCards = tabController.GetTab("Cyberware");
                var transform = tabCards.tabScrollContent.transform;
                var title = Instantiate(sectionTitlePrefab, transform);
                title.SetTextId($"characters.{character.Key}.texts.character_class");
                var cyberwareGrid = Instantiate(cyberwareGridPrefab, transform);

                // New items first, then ordinal id comparison for a stable layout.
                market.Sort((x, y) =>
                {
                    if (x.newCyberware && !y.newCyberware)
                    {
                        return -1;
                    }
                    if (!x.newCyberware && y.newCyberware)
                    {
                        return 1;
                    }

                    //sort by id, so they have consistent ordering
                    return string.Compare(x.cyberware.id, y.cyberware.id, StringComparison.Ordinal);
                });

                foreach (var cyberWareSlot in market)
                {
                    var cyberSlot = Instantiate(cyberwareSlotPrefab, cyberwareGrid.transform);
                    cyberSlot.SetBlackMarketSlot(cyberWareSlot, characterState);
                    // Select tracks the cyberware slot, deselect calls SelectedSlot(null), which
                    // clears the card selection and its tooltip, and click or submit buys.
                    cyberSlot.OnSelectAction += SelectedCyberwareSlot;
                    cyberSlot.OnDeselectAction += c => SelectedSlot(null);
                    cyberSlot.OnLeftClickAction += BuyCyberware;
                    cyberSlot.OnSubmitAction += BuyCyberware;
                    // Checked against the list read at the start of this method, so a repeated id
                    // is appended once per occurrence.
                    if (!seenCyberware.Contains(cyberWareSlot.cyberware.id))
                    {
                        MainControl.GlobalProgress().progressStates[Constants.BlackMarketSeenCyberware] +=
                            cyberWareSlot.cyberware.id + ";";
                    }
                }

                cyberwareGrid.SetActive(true);
            }
        }
        
        private void OpenCardsTab(InputAction.CallbackContext obj)
        {
            tabController.TabClicked("Cards");
        }
        
        private void OpenCyberwareTab(InputAction.CallbackContext obj)
        {
            tabController.TabClicked("Cyberware");
        }
        
        /// <summary>
        /// Only on the press frame and only when a card slot is focused.
        /// </summary>
        private void OnInspectAction(InputAction.CallbackContext callbackContext)
        {
            if (!callbackContext.action.WasPressedThisFrame())
            {
                return;
            }
            if (_selectedCardSlot != null)
            {
                ShowCardDetails(_selectedCardSlot);
            }
        }
        
        
        public void BackToHub()
        {
            MainControl.Transition(MainControl.Trigger.GoToHub);
        }
        
        /// <summary>
        /// Both bars share back, switch-tab, navigate and buy hints; the Cards bar adds inspect. On
        /// a tab change Cards replaces the layout state via SetState, Cyberware is added via
        /// AddState, and any other tag throws.
        /// </summary>
        private void InitGamepadLayouts()
        {
            _cardsBarState = new GamepadBarState();
            _cardsBarState.Add("UI/Cancel", "common_back", Side.Left, true);
            _cardsBarState.Add("UI/Toggle", "common_switch_tabs", Side.Right, true);
            _cardsBarState.Add("UI/Inspect", "common_inspect_card", Side.Right, true);
            _cardsBarState.Add("UI/Navigate", "common_navigate", Side.Right, true);
            _cardsBarState.Add("UI/Submit", "black_market_buy", Side.Right, true);
            
            _cyberwareBarState = new GamepadBarState();
            _cyberwareBarState.Add("UI/Cancel", "common_back", Side.Left, true);
            _cyberwareBarState.Add("UI/Toggle", "common_switch_tabs", Side.Right, true);
            _cyberwareBarState.Add("UI/Navigate", "common_navigate", Side.Right, true);
            _cyberwareBarState.Add("UI/Submit", "black_market_buy", Side.Right, true);
            

            tabController.OnTabClicked += tag =>
            {
                switch (tag)
                {
                    case "Cards":
                        gamepadLayout.SetState(_cardsBarState);
                        break;
                    case "Cyberware":
                        gamepadLayout.AddState(_cyberwareBarState);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }
        
        

        /// <summary>
        /// Hides the previous slot's tooltip before switching so at most one card tooltip shows;
        /// null only clears. With a gamepad the Cards scroll view is moved to keep the slot in
        /// view.
        /// </summary>
        public void SelectedSlot(CardSlot cardSlot)
        {
            if (_selectedCardSlot != null) _selectedCardSlot.cardInstanceControl.ObtainView().ToggleTooltip(false);
            _selectedCardSlot = cardSlot;
            if (cardSlot != null)
            {
                selectedEmitter.Play();
                cardSlot.cardInstanceControl.ObtainView().ToggleTooltip(true);
                if (MainControl.IsGamepadOn())
                {
                    ScrollViewFocusFunctions.FocusOnItem(tabController.GetTab("Cards").tabContent.GetComponent<ScrollRect>(), cardSlot.slotControl.transform as RectTransform);
                }
            }
        }

        /// <summary>
        /// A definition whose Limit already equals 3 cannot be bought. Otherwise, if money covers
        /// the price, Limit rises by one, the card becomes visible, decks are saved, the
        /// achievement check runs before the money changes, and the price is shown and subtracted.
        /// Example: Limit 2, money 100, price 40 gives Limit 3 and money 60; later clicks play the
        /// disabled sound.
        /// </summary>
        public void BuyCard(CardSlot cardSlot)
        {
            if (cardSlot.cardDefinitionItem.Limit == 3)
            {
                clickDisabledEmitter.Play();
                return;
            }
            
            if (MainControl.CurrentProgressScope().GetMoney() >= cardSlot.price)
            {
                clickEnabledEmitter.Play();
                cardSlot.cardDefinitionItem.Limit++;
                cardSlot.cardDefinitionItem.Visible = true;
                SaveDecks();
                MainControl.CurrentProgressScope().CheckAchievementBusinessIsBusiness(MainControl);
                cardSlot.blackMarketCardSlot.UpdateIndicators(cardSlot.cardDefinitionItem);
                statsPanel.DisplayNotification("Money--negative", (-cardSlot.price).ToString());
                MainControl.CurrentProgressScope().ModifyMoney(-cardSlot.price);
                return;
            }
            
            // Rewinding to time 0 before Play restarts the not-enough-money animation even while
            // it is running.
            clickDisabledEmitter.Play();
            notEnoughMoneyTimeline.time = 0;
            notEnoughMoneyTimeline.Play();
        }
        
        /// <summary>
        /// Creates a separate card instance inside the inspect dialog and sets its stats' deckId to
        /// the offer's deck before handing it to the dialog.
        /// </summary>
        public void ShowCardDetails(CardSlot cardSlot)
        {
            var dialogScreenHelper =
                MainControl.InitDialogScreenHelper<CardInspectControl>(cardInspectPrefab);
            var dialog = dialogScreenHelper.GetDialog<CardInspectControl>();

            var control = Instantiate(
                cardSlot.cardDefinitionItem.cardPrefab,
                dialog.cardPlaceholder);
            control.AfterInstantiate(cardSlot.cardDefinitionItem.cardPrefab);
            control.ObtainStats().deckId = cardSlot.deckId;
            dialog.SetFromInactiveState(control);

            dialogScreenHelper.ActivateDialog();
        }

        /// <summary>
        /// Refuses an item already in the character's cyberwareAvailable; otherwise, with enough
        /// money, adds the id there, refreshes the slot, then shows and subtracts the price.
        /// Nothing is saved here, unlike BuyCard.
        /// </summary>
        public void BuyCyberware(MarketCyberwareSlotControl slot)
        {
            if (slot.slotData.characterState.cyberwareAvailable.Contains(slot.slotData.cyberware.id))
            {
                clickDisabledEmitter.Play();
                return;
            }
            if (MainControl.CurrentProgressScope().GetMoney() >= slot.slotData.price)
            {
                clickEnabledEmitter.Play();
                slot.slotData.characterState.cyberwareAvailable.Add(slot.slotData.cyberware.id);
                slot.UpdateIndicators();
                statsPanel.DisplayNotification("Money--negative", (-slot.slotData.price).ToString());
                MainControl.CurrentProgressScope().ModifyMoney(-slot.slotData.price);
                return;
            }
            
            clickDisabledEmitter.Play();
            notEnoughMoneyTimeline.time = 0;
            notEnoughMoneyTimeline.Play();
        }

        /// <summary>
        /// Tracks the focused cyberware slot and, with a gamepad, scrolls the Cyberware tab to it.
        /// </summary>
        public void SelectedCyberwareSlot(MarketCyberwareSlotControl slot)
        {
            _selectedCyberwareSlot = slot;
            if (slot != null)
            {
                selectedEmitter.Play();
                if (MainControl.IsGamepadOn())
                {
                    ScrollViewFocusFunctions.FocusOnItem(tabController.GetTab("Cyberware").tabContent.GetComponent<ScrollRect>(), slot.transform as RectTransform);
                }
            }
        }

        /// <summary>
        /// Grants credits by adding a money loot item to the current progress scope and processing
        /// it against global progress.
        /// </summary>
        public void AddCredits(int credits)
        {
            var item = new LootItemMoney(credits, true);
            MainControl.CurrentProgressScope().AddLootItem(item);
            item.Process(MainControl, MainControl.GlobalProgress());
        }
        
        /// <summary>
        /// Steps right for a positive value and left otherwise, wrapping at both ends: with 3 tabs,
        /// index 2 plus one gives 3, which becomes 0, and index 0 minus one gives -1, which becomes
        /// 2. A value of exactly 0 counts as left.
        /// </summary>
        private void ToggleTabs(InputAction.CallbackContext ctx)
        {
            var value = ctx.ReadValue<float>();
            var i = tabController.tabs.IndexOf(tabController.SelectedTab) + (value > 0 ? 1 : -1);
            if (i < 0) {
                i = tabController.tabs.Count - 1;
            }

            if (i == tabController.tabs.Count) {
                i = 0;
            }

            var tab = tabController.tabs[i];
            tabController.TabClicked(tab.tabTag);
        }

        /// <summary>
        /// Writes every cached deck definition to the current progress scope as deck data under its
        /// id.
        /// </summary>
        private void SaveDecks()
        {
            foreach (var deck in decks)
            {
                MainControl.CurrentProgressScope().SetDeck(deck.Key, deck.Value.ToDeckData());
            }
        }
    }
}
