/*
 * Assembles card prefabs and the card-related screens in code from named child objects, and
 * publishes them in Addressables.Prefabs. Build is the only entry point. It reads card definitions
 * from Cards.json and makes one card prefab per entry. It then builds the card inspect dialog,
 * which the deck builder and black market both keep, the deck builder, which the character screen
 * keeps, and the black market. The deck builder and character screen are also assigned onto the
 * already registered Hub prefab, and the black market is added to the main control's screen map.
 * The private static fields are set at the top of Build and read by the builders after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agents.BlackMarket;
using Agents.Common.Cards.CardInstance;
using Agents.DeckBuilder;
using Agents.DeckBuilder.CardSlot;
using Agents.DeckBuilder.CardsList;
using Agents.DeckBuilder.ConfirmDialog;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using Agents.Hub;
using Agents.Main;
using Agents.Misc;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers.CardUpgrade;
using AlvoNia.Agents.CharacterScreen;
using AlvoNia.Agents.Common;
using AlvoNia.Agents.UI.Components;
using AlvoNia.Agents.UI.Components.Tabs;
using CALRIVAN.Serialization;
using FMODUnity;
using ScriptableObjects;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using VisualMockup;
using static Start.MainScene;
using CardType = Agents.Common.Cards.CardInstance.CardInstanceStats.CardType;

namespace Start
{
    public static class ScreenPrefabs
    {
        /// <summary>
        /// These character ids, in this order, become the tab tags of the deck builder and
        /// character screen, and the characterId of their per-character records.
        /// </summary>
        public const string CharacterId = "Alex";
        private static readonly string[] Characters = { CharacterId, Cards.Constants.WernerCharacterId };

        /// <summary>
        /// Field names must match the keys in Cards.json, because JsonUtility maps the public
        /// fields of a Serializable class by name. type is read as the enum's numeric value.
        /// </summary>
        [Serializable]
        private class CardData
        {
            public string cardId;
            public CardType type;
            public int costAP;
            public int upgradeLimit;
            public string[] upgradeIds;
        }

        /// <summary>
        /// JsonUtility needs an object at the root, so Cards.json is expected to hold its cards
        /// under an items key.
        /// </summary>
        [Serializable]
        private class CardList
        {
            public List<CardData> items;
        }

        /// <summary>
        /// Both are set at the start of Build, before any card is made. _prefabs is passed as the
        /// parent to the card, slot and list item builders, and _icons is shared by every card
        /// view.
        /// </summary>
        private static GameObject _prefabs;
        private static CardTypeIcons _icons;

        public static void Build(MainControl control, Transform prefabs)
        {
            _prefabs = prefabs.gameObject;
            _icons = ScriptableObject.CreateInstance<CardTypeIcons>();
            _icons.sprites = TypeSprites();
            // Each entry becomes a prefab keyed "Card_" plus its cardId, so a cardId of "Strike"
            // gives "Card_Strike".
            var cards = JsonUtility.FromJson<CardList>(File.ReadAllText(Path.Combine(Addressables.DataPath, "Cards.json")));
            foreach (var card in cards.items) Addressables.Prefabs["Card_" + card.cardId] = Card(card).gameObject;

            // Order matters: inspect must exist before the deck builder and black market, which
            // store it, and the deck builder must exist before the character screen.
            var inspect = CardInspect();
            var deckBuilder = DeckBuilder(inspect);
            var characterScreen = CharacterScreen(deckBuilder);
            Addressables.Prefabs["CardInspect"] = inspect.gameObject;
            Addressables.Prefabs["DeckBuilder"] = deckBuilder.gameObject;
            // The upgrade helper is created inside DeckBuilder, so it is registered from the
            // builder's field.
            Addressables.Prefabs["CardUpgrade"] = deckBuilder.upgradeHelper.gameObject;
            Addressables.Prefabs["CharacterScreen"] = characterScreen.gameObject;
            // Hub must already be registered before Build runs. Its deck builder and character
            // screen fields are pointed at the objects just built.
            var hub = Addressables.Prefabs["Hub"].GetComponent<HubControl>();
            hub.deckBuilderPrefab = deckBuilder;
            hub.characterScreenPrefab = characterScreen;
            Addressables.Prefabs["BlackMarket"] = BlackMarket(inspect).gameObject;
            // BlackMarket is the one screen here added to screenMap, addressed by the same key it
            // was registered under.
            control.screenMap.Add("BlackMarket", new AssetReference("BlackMarket"));
        }

        /// <summary>
        /// Returns a new dictionary on each call, with one named sprite per card type, so the card
        /// icons and the list item each get their own copy.
        /// </summary>
        private static GenericDictionary<CardType, Sprite> TypeSprites() => new GenericDictionary<CardType, Sprite>
        {
            { CardType.Attack, new Sprite { name = "Attack" } },
            { CardType.Utility, new Sprite { name = "Utility" } },
            { CardType.Gun, new Sprite { name = "Gun" } },
            { CardType.Ammo, new Sprite { name = "Ammo" } }
        };

        /// <summary>
        /// The cast throws InvalidCastException if the child's transform is not a RectTransform.
        /// </summary>
        private static RectTransform Rect(GameObject parent, string name) => (RectTransform)Child(parent, name).transform;

        /// <summary>
        /// The FMOD event path is built from the child's name, so an emitter named "Hover" plays
        /// "event:/UI/Hover".
        /// </summary>
        private static StudioEventEmitter Emitter(GameObject parent, string name)
        {
            var emitter = Get<StudioEventEmitter>(parent, name);
            emitter.EventReference.Path = "event:/UI/" + name;
            return emitter;
        }

        /// <summary>
        /// Makes one tab per tag. Each tag names the child holding the tab's Animator, TabControl
        /// and Button, and each button gets a persistent listener that calls onClick(tabs) with the
        /// tag as its string argument. onClick receives the finished controller, so a caller can
        /// bind to the controller's own handler, as the black market does, or ignore it.
        /// </summary>
        private static TabController Tabs(GameObject parent, Func<TabController, UnityAction<string>> onClick, params string[] tags)
        {
            var tabs = Get<TabController>(parent, "Tabs");
            tabs.tabs = tags.Select(tag => new TabController.TabItem
            {
                tabTag = tag,
                tabAnimator = Get<Animator>(tabs.gameObject, tag, typeof(TabControl), typeof(Button)),
            }).ToList();
            // tabControl is read back from the object that holds tabAnimator. TabControl and
            // Button are listed for that object above, so the two lists must stay in step.
            foreach (var tab in tabs.tabs)
            {
                tab.tabControl = tab.tabAnimator.GetComponent<TabControl>();
                tab.tabControl.GetComponent<Button>().onClick.AddPersistentListener(onClick(tabs), tab.tabTag);
            }
            return tabs;
        }

        /// <summary>
        /// Three Image children, Indicator0 to Indicator2, fill the indicators array. The none,
        /// empty and full sprites are new named sprites on each call.
        /// </summary>
        private static IndicatorsControl Indicators(GameObject parent)
        {
            var indicators = Get<IndicatorsControl>(parent, "Indicators");
            indicators.none = new Sprite { name = "IndicatorNone" };
            indicators.empty = new Sprite { name = "IndicatorEmpty" };
            indicators.full = new Sprite { name = "IndicatorFull" };
            indicators.indicators = Enumerable.Range(0, 3).Select(i => Get<Image>(indicators.gameObject, "Indicator" + i)).ToArray();
            return indicators;
        }

        /// <summary>
        /// Builds one card prefab from a JSON entry: a CardInstanceStats model carrying the entry's
        /// values, plus a view wired both ways to the control so each can reach the other.
        /// </summary>
        private static CardInstanceControl Card(CardData data)
        {
            var card = Get<CardInstanceControl>(_prefabs, "Card_" + data.cardId);
            card.cardId = data.cardId;
            card.Model = card.gameObject.AddComponent<CardInstanceStats>();
            card.Model.type = data.type;
            card.Model.costAP = data.costAP;
            card.Model.upgradeLimit = data.upgradeLimit;
            card.Model.upgradeIds = data.upgradeIds;
            // Every generated card can be activated, discarded and selected.
            card.Model.userActivable = card.Model.discardable = card.Model.userSelectable = true;
            Child(card.gameObject, "Queue");
            // Canvas and CardInstanceSelectable are fetched with GetComponent below, so they must
            // stay in this type list.
            var view = Get<CardInstanceView>(card.gameObject, "View", typeof(Canvas), typeof(GraphicRaycaster), typeof(CardInstanceSelectable));
            card.View = view;
            view.Control = card;
            view.canvas = view.GetComponent<Canvas>();
            view.selectable = view.GetComponent<CardInstanceSelectable>();
            view.dockFill = Rect(view.gameObject, "DockFill");
            view.viewHolder = Rect(view.gameObject, "ViewHolder");
            view.frontSide = Get<CanvasGroup>(view.viewHolder.gameObject, "Front");
            view.backSide = Get<CanvasGroup>(view.viewHolder.gameObject, "Back");
            view.activationLinePoint = Child(view.viewHolder.gameObject, "ActivationPoint").transform;
            var front = view.frontSide.gameObject;
            view.apCostTMP = Tmp(front, "AP");
            view.titleTranslate = Text(front, "Title");
            view.descriptionTranslate = Text(front, "Description");
            view.typeImg = Get<Image>(front, "Type");
            // All cards share the one CardTypeIcons instance made in Build.
            view.icons = _icons;
            view.upgradeParent = Child(front, "Upgrade");
            view.upgradeProgress = Rect(view.upgradeParent, "Progress");
            view.glow = Get<CanvasGroup>(view.viewHolder.gameObject, "Glow", typeof(Animator));
            view.glowAnimator = view.glow.GetComponent<Animator>();
            var tooltip = Get<TooltipControl>(view.gameObject, "Tooltip", typeof(CanvasGroup), typeof(Animator), typeof(ClipRectToTarget));
            tooltip.TooltipAnimator = tooltip.GetComponent<Animator>();
            // The cast requires the card's root transform to be a RectTransform, or it throws.
            tooltip.outerBounds = (RectTransform)card.transform;
            tooltip.ClipRectToTarget = tooltip.GetComponent<ClipRectToTarget>();
            // Clipping to the target starts off, while the card's rect is still kept as the
            // tooltip's outer bounds.
            tooltip.ClipRectToTarget.enabled = false;
            view.tooltip = true;
            view.tooltipControl = tooltip;
            view.tooltipTransform = tooltip.transform;
            view.tooltipKeywordsTransform = Child(tooltip.gameObject, "Keywords").transform;
            view.tooltipClassTypeGO = Child(tooltip.gameObject, "ClassType");
            view.tooltipCardClass = Plate(view.tooltipClassTypeGO, "Class");
            view.tooltipCardType = Plate(view.tooltipClassTypeGO, "Type");
            view.upgradeParentTooltip = Child(tooltip.gameObject, "Upgrade");
            view.upgradeProgressTooltip = Tmp(view.upgradeParentTooltip, "Progress");
            view.keywords = new CardInstanceView.CardKeyword[0];
            return card;
        }

        /// <summary>
        /// Internal, so code elsewhere in the assembly can call it. Each slot gets three UI sound
        /// emitters: event:/UI/Click, event:/UI/ClickDisabled and event:/UI/Hover.
        /// </summary>
        internal static CardSlotControl Slot(GameObject parent, string name)
        {
            var slot = Get<CardSlotControl>(parent, name, typeof(Selectable));
            slot.selectable = slot.GetComponent<Selectable>();
            slot.pointer = Child(slot.gameObject, "Pointer").transform;
            slot.clickEmitter = Emitter(slot.gameObject, "Click");
            slot.clickDisabledEmitter = Emitter(slot.gameObject, "ClickDisabled");
            slot.hoverEmitter = Emitter(slot.gameObject, "Hover");
            return slot;
        }

        /// <summary>
        /// The dialog's primary button dismisses it. The two upgrade slot transforms are the Slot1
        /// and Slot2 children of UpgradeVariants.
        /// </summary>
        private static CardInspectControl CardInspect()
        {
            var dialog = Dialog<CardInspectControl>("CardInspect");
            var root = dialog.gameObject;
            dialog.primaryBtn.GetComponent<Button>().onClick.AddPersistentListener(dialog.Dismiss);
            dialog.cardPlaceholder = Child(root, "Card").transform;
            dialog.titleTranslate = Text(root, "Title");
            dialog.classAndTypeGO = Child(root, "ClassAndType");
            dialog.classNameplate = Plate(dialog.classAndTypeGO, "Class");
            dialog.typeNameplate = Plate(dialog.classAndTypeGO, "Type");
            dialog.upgradeParent = Child(root, "Upgrade");
            dialog.upgradeProgress = Rect(dialog.upgradeParent, "Progress");
            dialog.progressText = Tmp(dialog.upgradeParent, "Text");
            dialog.keywordParent = Child(root, "Keywords").transform;
            dialog.upgradeVariants = Child(root, "UpgradeVariants");
            dialog.upgradeSlot1 = Child(dialog.upgradeVariants, "Slot1").transform;
            dialog.upgradeSlot2 = Child(dialog.upgradeVariants, "Slot2").transform;
            return dialog;
        }

        /// <summary>
        /// Each Pick button sits under its own placeholder and calls PickLeft or PickRight. The
        /// left and right sides each have their own PlayableDirector.
        /// </summary>
        private static CardUpgradeScreenHelper CardUpgrade()
        {
            var upgrade = Screen<CardUpgradeScreenHelper>("CardUpgrade");
            var ui = upgrade.UI.gameObject;
            upgrade.originalPlaceholder = Child(ui, "Original").transform;
            upgrade.upgradeLeftPlaceholder = Child(ui, "Left").transform;
            upgrade.upgradeRightPlaceholder = Child(ui, "Right").transform;
            upgrade.animator = Get<Animator>(ui, "Animator");
            upgrade.leftPD = Director(ui, "LeftTimeline");
            upgrade.rightPD = Director(ui, "RightTimeline");
            Button(upgrade.upgradeLeftPlaceholder.gameObject, "Pick", upgrade.PickLeft);
            Button(upgrade.upgradeRightPlaceholder.gameObject, "Pick", upgrade.PickRight);
            return upgrade;
        }

        /// <summary>
        /// The shared inspect dialog becomes cardInspectHelper, while the upgrade helper and the
        /// confirm dialog are built here and reached through the builder's fields.
        /// </summary>
        private static DeckBuilderControl DeckBuilder(CardInspectControl inspect)
        {
            var builder = Screen<DeckBuilderControl>("DeckBuilder");
            var ui = builder.UI.gameObject;
            // The tab handler ignores the controller and sends the clicked tag, which is a
            // character id, to TabToggleCharacter.
            builder.tabController = Tabs(ui, _ => builder.TabToggleCharacter, Characters);
            builder.cardsGrid = Scroll(ui, "CardsGrid");
            builder.cardsList = Scroll(ui, "CardsList");
            // scrollView starts out pointing at the grid rather than the list.
            builder.scrollView = builder.cardsGrid;
            builder.currentCountTMP = Tmp(ui, "Count");
            builder.characterClassNameTranslate = Text(ui, "ClassName");
            builder.saveBtn = Button(ui, "Save", builder.SaveDeck);
            builder.saveBtnTooltip = Child(ui, "SaveTooltip");
            builder.backBtn = Button(ui, "Back", builder.Exit);
            builder.warningMissingGun = Child(ui, "WarningMissingGun");
            builder.listPreviewSlot = Slot(ui, "ListPreview");
            // The card slot and the list item are built under _prefabs rather than under the
            // screen's UI.
            builder.cardSlotPrefab = Get<DeckBuilderCardSlot>(_prefabs, "DeckBuilderCardSlot");
            builder.cardSlotPrefab.slot = Slot(builder.cardSlotPrefab.gameObject, "Slot");
            builder.cardSlotPrefab.indicators = Indicators(builder.cardSlotPrefab.gameObject);
            builder.cardSlotPrefab.upgradeButton = Button(builder.cardSlotPrefab.gameObject, "Upgrade");
            builder.cardSlotPrefab.resetButton = Button(builder.cardSlotPrefab.gameObject, "Reset");
            var item = Get<CardListItemControl>(_prefabs, "CardListItem", typeof(Button));
            item.cardApCostTMP = Tmp(item.gameObject, "AP");
            item.cardTitleTranslate = Text(item.gameObject, "Title");
            item.cardTypeImg = Get<Image>(item.gameObject, "Type");
            item.cardTypeSprites = TypeSprites();
            item.indicators = Indicators(item.gameObject);
            // One record per tab, in tab order, so Characters decides the order of the records.
            // Every record shares the same list item prefab.
            builder.characterRecords = builder.tabController.tabs.Select(tab => new Agents.DeckBuilder.CharacterRecord { characterId = tab.tabTag, tabControl = tab.tabControl, listItemPrefab = item }).ToArray();
            var confirm = Dialog<DeckBuilderConfirmDialogControl>("DeckBuilderConfirmDialog");
            // Confirm reuses the dialog's primary button, and Discard is a separate child button.
            confirm.confirmBtn = confirm.primaryBtn.GetComponent<Button>();
            confirm.discardBtn = Button(confirm.gameObject, "Discard");
            builder.confirmDialog = confirm;
            builder.upgradeHelper = CardUpgrade();
            builder.cardInspectHelper = inspect;
            return builder;
        }

        /// <summary>
        /// Stores the given deck builder as deckBuilderPrefab; it is the same object the Hub
        /// receives.
        /// </summary>
        private static CharacterScreenControl CharacterScreen(DeckBuilderControl deckBuilder)
        {
            var screen = Screen<CharacterScreenControl>("CharacterScreen");
            var ui = screen.UI.gameObject;
            screen.tabController = Tabs(ui, _ => screen.SetCharacter, Characters);
            // Each character has an Avatar child named after its id, such as AvatarAlex, and every
            // avatar starts hidden.
            screen.characters = Characters.Select(id => new AlvoNia.Agents.CharacterScreen.CharacterRecord
            {
                characterId = id, displayAP = true, displayHandSize = true, displayDeckSize = true, avatar = Child(ui, "Avatar" + id)
            }).ToArray();
            foreach (var character in screen.characters) character.avatar.SetActive(false);
            screen.backBtn = Button(ui, "Back", screen.Dismiss);
            screen.buttonsGroup = Child(ui, "Buttons");
            screen.deckbuilderBtn = Button(screen.buttonsGroup, "Deckbuilder", screen.OpenDeckbuilder);
            screen.deckBuilderPrefab = deckBuilder;
            screen.noCyberwareMessage = Child(ui, "NoCyberware");
            screen.hpTooLowDialog = Dialog<MessageDialogControl>("HpTooLowDialog");
            // The HP dialog gets its title, message and button text ids here, while the invalid
            // deck dialog keeps whatever Dialog gives it.
            screen.hpTooLowDialog.titleNameplate.translationId = "ui.character_screen.labels.hp_too_low_title";
            screen.hpTooLowDialog.messageTranslate.id = "ui.character_screen.labels.hp_too_low_description";
            screen.hpTooLowDialog.primaryBtn.textId = "ui.character_screen.buttons.ok";
            screen.invalidDeckDialog = Dialog<MessageDialogControl>("InvalidDeckDialog");

            var stats = Get<CharacterStatsControl>(ui, "Stats");
            screen.characterStatsControl = stats;
            // Makes one row per StatsRowControl.Type value. Each row is found by the value's name
            // and given a Value text.
            stats.statRows = Enum.GetValues(typeof(StatsRowControl.Type)).Cast<StatsRowControl.Type>().Select(type =>
            {
                var row = Get<StatsRowControl>(stats.gameObject, type.ToString());
                row.statType = type;
                row.valueText = Tmp(row.gameObject, "Value");
                return row;
            }).ToArray();
            // Creates Cards.Constants.CyberwareLimit slots, read from children CyberwareSlot0 up
            // to one below the limit.
            stats.cyberwareSlots = Enumerable.Range(0, Cards.Constants.CyberwareLimit)
                .Select(i => new CharacterStatsControl.CyberwareSlot { icon = Get<Image>(stats.gameObject, "CyberwareSlot" + i) }).ToArray();
            stats.cyberwareEmptyIcon = new Sprite { name = "CyberwareEmpty" };
            stats.scrollView = Scroll(stats.gameObject, "Cyberware");
            // Cyberware rows are parented to the scroll view's content and built from the
            // CyberwareRow prefab set up below.
            stats.cyberwareRowParent = stats.scrollView.content;
            stats.cyberwareManagerTranslate = Text(stats.gameObject, "CyberwareManager");
            stats.invalidDeckConfigGameObject = Child(stats.gameObject, "InvalidDeck");
            stats.characterNameTranslate = Text(stats.gameObject, "Name");
            var row = Get<CyberwareRowControl>(_prefabs, "CyberwareRow", typeof(Selectable));
            row.installBtn = Button(row.gameObject, "Install");
            row.uninstallBtn = Button(row.gameObject, "Uninstall");
            row.titleTranslate = Text(row.gameObject, "Title");
            row.descriptionTranslate = Text(row.gameObject, "Description");
            row.itemImage = Get<Image>(row.gameObject, "Image");
            stats.cyberwareRowControlPrefab = row;
            return screen;
        }

        /// <summary>
        /// Two tabs, Cards and Cyberware, are each bound to a scroll view named after the tag plus
        /// Content, such as CardsContent. Tab clicks go to the controller's TabClicked.
        /// </summary>
        private static BlackMarketControl BlackMarket(CardInspectControl inspect)
        {
            var market = Screen<BlackMarketControl>("BlackMarket");
            var ui = market.UI.gameObject;
            market.tabController = Tabs(ui, tabs => tabs.TabClicked, "Cards", "Cyberware");
            foreach (var tab in market.tabController.tabs)
            {
                var scroll = Scroll(ui, tab.tabTag + "Content");
                tab.tabContent = (RectTransform)scroll.transform;
                tab.tabViewport = scroll.viewport;
                tab.tabScrollContent = scroll.content;
            }
            market.sectionTitlePrefab = Get<Label>(_prefabs, "SectionTitle");
            market.sectionTitlePrefab.labelText = Tmp(market.sectionTitlePrefab.gameObject, "Text");
            market.cardGridPrefab = Child(_prefabs, "CardGrid");
            market.cyberwareGridPrefab = Child(_prefabs, "CyberwareGrid");
            market.cardSlotPrefabNew = Slot(_prefabs, "MarketCardSlot");
            // BlackMarketCardSlot is added on the same object as the slot's CardSlotControl and
            // points back to it. The checkmarks start hidden on both slot kinds.
            var cardSlot = market.cardSlotPrefabNew.gameObject.AddComponent<BlackMarketCardSlot>();
            cardSlot.cardSlotControl = market.cardSlotPrefabNew;
            cardSlot.newItemIndicator = Child(cardSlot.gameObject, "New");
            cardSlot.priceTag = Plate(cardSlot.gameObject, "Price");
            cardSlot.checkmark = Child(cardSlot.gameObject, "Checkmark");
            cardSlot.checkmark.SetActive(false);
            cardSlot.indicatorsControl = Indicators(cardSlot.gameObject);
            var cyberSlot = Get<MarketCyberwareSlotControl>(_prefabs, "MarketCyberwareSlot", typeof(Button));
            cyberSlot.button = cyberSlot.GetComponent<Button>();
            cyberSlot.pointer = Rect(cyberSlot.gameObject, "Pointer");
            cyberSlot.priceTag = Plate(cyberSlot.gameObject, "Price");
            cyberSlot.priceCheckmark = Get<Image>(cyberSlot.gameObject, "Checkmark");
            cyberSlot.priceCheckmark.gameObject.SetActive(false);
            cyberSlot.newNotification = Get<Image>(cyberSlot.gameObject, "New");
            cyberSlot.titleTranslate = Text(cyberSlot.gameObject, "Title");
            cyberSlot.descriptionTranslate = Text(cyberSlot.gameObject, "Description");
            cyberSlot.itemImage = Get<Image>(cyberSlot.gameObject, "Image");
            market.cyberwareSlotPrefab = cyberSlot;
            market.selectedEmitter = Emitter(ui, "Selected");
            market.clickEnabledEmitter = Emitter(ui, "ClickEnabled");
            market.clickDisabledEmitter = Emitter(ui, "ClickDisabled");
            market.notEnoughMoneyTimeline = Director(ui, "NotEnoughMoney");
            // backButton holds the button's GameObject, not the Button.
            market.backButton = Button(ui, "Back", market.CloseBlackMarket).gameObject;
            market.cardInspectPrefab = inspect;

            var panel = Get<StatsPanelControl>(ui, "StatsPanel");
            panel.moneyTMP = Tmp(panel.gameObject, "Money");
            panel.assetsTooltipTMP = Tmp(Child(panel.gameObject, "Assets"), "Tooltip");
            panel.notificationContainer = Child(panel.gameObject, "Notifications").transform;
            // The money notification prefab is registered under the key Money--negative in a new
            // HudNotificationList.
            var notification = Get<HudNotificationControl>(_prefabs, "MoneyNegative", typeof(Animator));
            notification.valueText = Tmp(notification.gameObject, "Value");
            notification.content = Child(notification.gameObject, "Content");
            notification.animator = notification.GetComponent<Animator>();
            panel.notificationPrefabs = ScriptableObject.CreateInstance<HudNotificationList>();
            panel.notificationPrefabs.items.Add("Money--negative", notification);
            market.statsPanel = panel;
            return market;
        }
    }
}
