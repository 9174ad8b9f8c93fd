/*
 * Builds the hacking minigame screen and its card hooks in code. Build registers the hacking deck
 * reference and patches three card prefabs so each one selects a target node, runs its effect and
 * moves itself to the garbage. It then registers the finished screen under "Hacking". Hacking
 * turns the Nodes table into node objects, links them using Connections, and fills the control's
 * references with the table, card piles, objectives list, dialogs and deck screen built by the
 * helper methods. Node names in Nodes are the keys that Connections and the hard-coded lookups in
 * Hacking rely on.
 */
using System;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using AlvoNia.Agents.Common;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Cards;
using Agents.HeistEvents.Hacking.Dialog;
using Agents.HeistEvents.Hacking.Nodes;
using Agents.HeistEvents.Hacking.ObjectivesList;
using Agents.HeistEvents.Hacking.Table;
using Agents.HeistEvents.Hacking.Table.Deck;
using Agents.HeistEvents.Hacking.Table.Equipment;
using Agents.HeistEvents.Hacking.Table.Garbage;
using Agents.HeistEvents.Hacking.Table.Grave;
using Agents.HeistEvents.Hacking.Table.Hand;
using Agents.Main;
using Agents.UI.Components;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using AlvoNia.Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Interaction;
using CALRIVAN.Queue.CardItems.Common.Misc;
using CALRIVAN.Queue.CardItems.Hacking.StatusEffect;
using CALRIVAN.Queue.CardItems.Hacking.Targeting;
using CALRIVAN.Serialization;
using Agents.Misc;
using Combat;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using static Start.MainScene;
using LootType = Logic.Loot.LootType;

namespace Start
{
    public static class HackingPrefabs
    {
        /// <summary>
        /// Used three ways: as the key in defaultDeckRefs, inside the deck asset address
        /// "Deck_Alex--hacking", and as hacking.deckId.
        /// </summary>
        public const string DeckId = "Alex--hacking";

        /// <summary>
        /// One row per node: object name, control and view component types, initial strength,
        /// initial state and local position within the scroll content. Nodes in one column share an
        /// x value (300, 600, 900 or 1200). "relay" reuses the bridge control and view, and several
        /// controls share HackingNodeEndView.
        /// </summary>
        private static readonly (string name, Type control, Type view, int strength, HackingNodeState state, float x, float y)[] Nodes =
        {
            ("init", typeof(HackingNodeInitControl), typeof(HackingNodeInitView), 0, HackingNodeState.Noninteractive, 300, 800),
            ("trash", typeof(HackingNodeTrashControl), typeof(HackingNodeEndView), 0, HackingNodeState.Noninteractive, 300, 500),
            ("end", typeof(HackingNodeEndControl), typeof(HackingNodeEndView), 1, HackingNodeState.Noninteractive, 600, 1100),
            ("bridge", typeof(HackingNodeBridgeControl), typeof(HackingNodeBridgeView), 2, HackingNodeState.Noninteractive, 600, 900),
            ("relay", typeof(HackingNodeBridgeControl), typeof(HackingNodeBridgeView), 1, HackingNodeState.Noninteractive, 600, 700),
            ("barrier", typeof(HackingNodeBarrierControl), typeof(HackingNodeBarrierView), 3, HackingNodeState.Noninteractive, 600, 500),
            ("ravens", typeof(HackingNodeRavensControl), typeof(HackingNodeRavensView), 2, HackingNodeState.Invisible, 900, 1000),
            ("tracer", typeof(HackingNodeTracerControl), typeof(HackingNodeEndView), 1, HackingNodeState.Invisible, 900, 800),
            ("garmr", typeof(HackingNodeGarmrControl), typeof(HackingNodeEndView), 2, HackingNodeState.Invisible, 900, 600),
            ("heimdall", typeof(HackingNodeHeimdallControl), typeof(HackingNodeEndView), 2, HackingNodeState.Invisible, 900, 400),
            ("jormungandr", typeof(HackingNodeJormungandrControl), typeof(HackingNodeEndView), 3, HackingNodeState.Invisible, 1200, 400)
        };

        /// <summary>
        /// Each pair names the from node, then the to node. Both must appear in Nodes, or the
        /// dictionary lookup in Hacking throws. The connection object is looked up by the joined
        /// name, e.g. "init-end".
        /// </summary>
        private static readonly string[][] Connections =
        {
            new[] { "init", "end" }, new[] { "init", "bridge" }, new[] { "init", "relay" }, new[] { "init", "barrier" }, new[] { "bridge", "ravens" },
            new[] { "bridge", "tracer" }, new[] { "barrier", "garmr" }, new[] { "barrier", "heimdall" }, new[] { "heimdall", "jormungandr" }
        };

        private static Image Img(GameObject parent, string name) => Get<Image>(parent, name);

        public static void Build(MainControl control)
        {
            control.defaultDeckRefs.Add(DeckId, new AssetReferenceT<DeckDefinition>("Deck_" + DeckId));
            // The hack card deals 2 node damage; the other two cards only get their effect
            // component with its defaults.
            Card("hack", queue => queue.AddComponent<HackNode>().nodeDamage = 2);
            Card("capture", queue => queue.AddComponent<CaptureNode>());
            Card("install_vukodlak", queue => queue.AddComponent<InstallVukodlak>());
            // The noise card prefab is fetched here so the ravens node built inside Hacking can
            // reference it.
            var noise = Addressables.Prefabs["Card_noise"].GetComponent<CardInstanceControl>();
            Register("Hacking", Hacking(noise).gameObject);
        }

        private static void Card(string id, Action<GameObject> effect)
        {
            // Patches the shared card prefab. Its "Queue" child must exist: Find returns null
            // otherwise, and reading gameObject then throws.
            var card = Addressables.Prefabs["Card_" + id].GetComponent<CardInstanceControl>();
            var queue = card.transform.Find("Queue").gameObject;
            // Components are added in a fixed order: the target selector limited to interactible
            // nodes, then the card's own effect, then MoveCardToGarbage. The effect therefore
            // always sits between selection and discard on the Queue object.
            queue.AddComponent<SelectTargetNode>().targetKind = HackingNodeSelector.Kind.Interactible;
            effect(queue);
            queue.AddComponent<MoveCardToGarbage>();
        }

        private static T LootDialog<T>(string name) where T : LootDialogControl
        {
            // Shared by the three loot-bearing dialogs. T lets ObjectiveCompleteDialogControl get
            // the same Loot child as a plain LootDialogControl.
            var dialog = Dialog<T>(name);
            dialog.lootItems = Child(dialog.gameObject, "Loot").transform;
            return dialog;
        }

        private static HackingControl Hacking(CardInstanceControl noise)
        {
            var hacking = Screen<HackingControl>("Hacking");
            var root = hacking.gameObject;
            var ui = hacking.UI.gameObject;
            // HackingState, HackingView and the player model live on the screen root, while
            // visible parts go under the UI object.
            var state = root.AddComponent<HackingState>();
            root.AddComponent<HackingView>().currentTurnIndicatorTMP = Tmp(ui, "Turn");
            hacking.playerModel = root.AddComponent<HackingPlayerModel>();
            // The player model starts alive. The tuple that follows sets the character, this
            // file's deck and a limit of 5 turns.
            hacking.playerModel.alive = true;
            (hacking.characterId, hacking.deckId, state.turnLimit) = (ScreenPrefabs.CharacterId, DeckId, 5);

            hacking.scrollView = Scroll(ui);
            var content = hacking.scrollView.content.gameObject;
            // Builds every node row into the scroll content, keyed by name, so later steps can
            // refer to nodes by the names used in Nodes and Connections.
            var nodes = Nodes.ToDictionary(n => n.name, n => Node(content, n.name, n.control, n.view, n.strength, n.state, n.x, n.y));
            (nodes["end"].objectiveType, nodes["bridge"].objectiveType) = (ObjectiveType.Primary, ObjectiveType.Secondary);
            // Only end (primary) and bridge (secondary) become objectives; every other node keeps
            // the ObjectiveType.None set in Node. The bridge carries a single positive money loot
            // of "50". The casts that follow depend on the control types in Nodes: ravens, init
            // and trash must keep those types or an InvalidCastException is thrown.
            nodes["bridge"].loot = new[] { new Loot { lootType = LootType.Money, lootPositive = true, lootValue = "50" } };
            ((HackingNodeRavensControl)nodes["ravens"]).noiseCardPrefab = noise;
            (state.initialNode, state.trashNode) = ((HackingNodeInitControl)nodes["init"], (HackingNodeTrashControl)nodes["trash"]);
            // One icon set is created and shared by all connections, so changing a sprite here
            // affects every line.
            var icon = ScriptableObject.CreateInstance<HackingNodeIcon>();
            (icon.inactive, icon.interactive, icon.captured, icon.destroyed, icon.invisible, icon.inaccessible) =
                (Sprite("LineInactive"), Sprite("LineInteractive"), Sprite("LineCaptured"), Sprite("LineDestroyed"), Sprite("LineInvisible"), Sprite("LineInaccessible"));
            foreach (var pair in Connections)
            {
                // Each connection object's name joins the pair, e.g. "bridge-ravens". Its from and
                // to come from the node dictionary, and its line image from a "Line" child.
                var connection = Get<HackingNodeConnection>(content, pair[0] + "-" + pair[1]);
                (connection.from, connection.to, connection.icon) = (nodes[pair[0]], nodes[pair[1]], icon);
                connection.image = Img(connection.gameObject, "Line");
            }

            state.nodeSelector = Get<HackingNodeSelector>(ui, "NodeSelector", typeof(LineRenderer));
            var top = Get<TopPanelControl>(ui, "TopPanel");
            hacking.topPanelControl = top;
            // The jack-out button sits in the top panel and opens the jack-out dialog. The same
            // button is handed to Table, so both the table and the screen hold it.
            hacking.jackOutBtn = Button(top.gameObject, "JackOut", hacking.DialogJackOut);
            hacking.jackOutBtn.gameObject.AddComponent<Animator>();
            hacking.tableControl = Table(ui, hacking.jackOutBtn);
            hacking.cardsControl = Get<HackingCardsControl>(ui, "Cards");
            var cards = hacking.cardsControl.gameObject;
            // The reshuffle card is built under _prefabs, as are the loot and objective item
            // objects, not under the screen.
            hacking.cardsControl.reshufflePrefab = Child(_prefabs.gameObject, "HackingReshuffleCard", typeof(Canvas), typeof(CanvasGroup));
            // Each card pile (deck, hand, garbage, grave, equipment) is a child of Cards that
            // pairs its view with its control.
            Child(cards, "Deck", typeof(HackingDeckView), typeof(HackingDeckControl));
            Child(cards, "Hand", typeof(HackingHandView), typeof(HackingHandControl));
            Child(cards, "Garbage", typeof(HackingGarbageView), typeof(HackingGarbageControl));
            Child(cards, "Grave", typeof(HackingGraveView), typeof(HackingGraveControl));
            Child(cards, "Equipment", typeof(HackingEquipmentView), typeof(HackingEquipmentControl));

            hacking.lootItemList = ScriptableObject.CreateInstance<LootItemList>();
            // Three loot keys are registered, each mapped to an item built by LootItem; e.g.
            // "money--positive" becomes the object "HackingLoot money--positive".
            foreach (var key in new[] { "money--positive", "alertness--negative", "unknown--positive" }) hacking.lootItemList.items.Add(key, LootItem(key));
            // The objectives list gets the same LootItemList, so expanded objective rows can show
            // these loot items.
            hacking.hackingObjectives = Objectives(ui, hacking.lootItemList);
            hacking.lootedDialogPrefab = LootDialog<LootDialogControl>("LootedDialog");
            hacking.hackingFailedDialogPrefab = LootDialog<LootDialogControl>("HackingFailedDialog");
            hacking.objectiveCompleteDialogPrefab = LootDialog<ObjectiveCompleteDialogControl>("ObjectiveCompleteDialog");
            // The objective-complete and jack-out dialogs need a second button; the HGButton
            // component is read from the object Button returns.
            hacking.objectiveCompleteDialogPrefab.secondaryBtn = Button(hacking.objectiveCompleteDialogPrefab.gameObject, "SecondaryButton").GetComponent<HGButton>();
            hacking.jackOutDialogPrefab = Dialog<JackOutDialogControl>("JackOutDialog");
            hacking.jackOutDialogPrefab.secondaryBtn = Button(hacking.jackOutDialogPrefab.gameObject, "SecondaryButton").GetComponent<HGButton>();
            hacking.connectionTracedDialogPrefab = Dialog<MessageDialogControl>("ConnectionTracedDialog");
            hacking.deckScreenHelper = DeckScreen();
            return hacking;
        }

        private static DeckScreenControl DeckScreen()
        {
            // Builds the hacking deck viewer with hackingOverride set, a close button, and Garbage
            // and Deck tabs.
            var screen = Screen<DeckScreenControl>("HackingDeckScreen");
            var ui = screen.UI.gameObject;
            var view = screen.gameObject.AddComponent<DeckScreenView>();
            (view.canvasGroup, view.cardScale, view.characterClass) = (screen.UIGroup, Vector3.one, Plate(ui, "Class"));
            (view.deckCount, view.garbageCount) = (Tmp(ui, "DeckCount"), Tmp(ui, "GarbageCount"));
            (screen.hackingOverride, screen.closingX) = (true, Button(ui, "Close", screen.OnCloseBtnClick).GetComponent<HGButton>());
            screen.cardInspectPrefab = Addressables.Prefabs["CardInspect"].GetComponent<CardInspectControl>();
            screen.tabController = Get<TabController>(ui, "Tabs");
            // Tabs are built in the order of this array, so index 0 is Garbage and index 1 is
            // Deck; the assignment of garbageGrid and deckGrid below depends on that order. Each
            // tab is a ScrollRect content object with a masked Viewport and a Grid, and its
            // animator is looked up by the bare tag name.
            screen.tabController.tabs = new[] { "Garbage", "Deck" }.Select(tag =>
            {
                var content = Child(screen.tabController.gameObject, tag + "Content", typeof(ScrollRect));
                var grid = Child(Child(content, "Viewport", typeof(RectMask2D)), "Grid");
                return new TabController.TabItem
                {
                    tabTag = tag, tabAnimator = Get<Animator>(screen.tabController.gameObject, tag), tabContent = (RectTransform)content.transform, tabScrollContent = (RectTransform)grid.transform
                };
            }).ToList();
            (view.garbageGrid, view.deckGrid) = (screen.tabController.tabs[0].tabScrollContent, screen.tabController.tabs[1].tabScrollContent);
            screen.cardSlotPrefab = ScreenPrefabs.Slot(_prefabs.gameObject, "HackingDeckSlot");
            return screen;
        }

        /// <summary>
        /// Creates one hacking node from a Nodes row. The object carries Image, Button, the view
        /// type and the control type, and every view, preview and tooltip reference is wired to it.
        /// </summary>
        private static HackingNodeControl Node(GameObject content, string name, Type type, Type viewType, int strength, HackingNodeState state, float x, float y)
        {
            // The control is fetched by its runtime type, so type must derive from
            // HackingNodeControl and viewType from HackingNodeView, or the casts throw.
            var node = (HackingNodeControl)Child(content, name, typeof(Image), typeof(Button), viewType, type).GetComponent(type);
            var go = node.gameObject;
            // Every node is 80 by 80 at its table position. objectiveType is reset to None here
            // and only overridden afterwards in Hacking, for end and bridge.
            go.transform.localPosition = new Vector3(x, y, 0);
            ((RectTransform)go.transform).sizeDelta = new Vector2(80, 80);
            (node.initStrength, node.initState, node.objectiveType, node.selectableComponent) = (strength, state, ObjectiveType.None, go.GetComponent<Button>());
            var view = (HackingNodeView)go.GetComponent(viewType);
            view.iconAnimator = Get<Animator>(go, "Icon");
            view.hoverAnimator = Get<Animator>(go, "Hover");
            (view.stateImage, view.strengthTMP, view.stateAdditionalImage) = (Img(go, "State"), Tmp(go, "Strength"), Img(go, "Additional"));
            (view.virusImage, view.objectiveIcon) = (Img(go, "Virus"), Img(go, "Objective"));
            view.previewStateGameObject = Child(go, "Preview");
            (view.previewIconImage, view.previewStrengthTMP) = (Img(view.previewStateGameObject, "Icon"), Tmp(view.previewStateGameObject, "Strength"));
            (view.previewStrengthIcon, view.previewCapturedIcon, view.previewDestroyedIcon) = (Sprite("Strength"), Sprite("Captured"), Sprite("Destroyed"));
            (view.virusEmptyIcon, view.virusInstalledIcon, view.previewVirusIcon, view.previewInaccessibleIcon) = (Sprite("VirusEmpty"), Sprite("VirusInstalled"), Sprite("PreviewVirus"), Sprite("Inaccessible"));
            // Only the ravens view gets the extra Ravens animator and the Muninn and Huginn
            // tooltip texts.
            if (view is HackingNodeRavensView ravens)
                (ravens.ravensAnimator, ravens.muninnTooltipText, ravens.huginnTooltipText) = (Get<Animator>(go, "Ravens"), Tmp(go, "Muninn"), Tmp(go, "Huginn"));

            var tooltip = Get<HackingNodeTooltip>(go, "Tooltip", typeof(Animator));
            var t = tooltip.gameObject;
            tooltip.tooltipAnimator = t.GetComponent<Animator>();
            // The tooltip key comes from the control type name: HackingNodeGarmrControl becomes
            // "garmr", giving "node__title--garmr" and "node__description--garmr". "relay" uses
            // HackingNodeBridgeControl, so it gets the bridge texts.
            var kind = type.Name.Replace("HackingNode", "").Replace("Control", "").ToLower();
            (tooltip.nodeTitleTranslationId, tooltip.nodeDescriptionTranslationId) = ("node__title--" + kind, "node__description--" + kind);
            (tooltip.nodeTitleTranslate, tooltip.nodeSubtitleTranslate, tooltip.nodeDescriptionTranslate) = (Text(t, "Title"), Text(t, "Subtitle"), Text(t, "Description"));
            (tooltip.nodeSubtitleGameObject, tooltip.nodeStateTranslate, tooltip.nodeStrength) = (tooltip.nodeSubtitleTranslate.gameObject, Text(t, "State"), Tmp(t, "Strength"));
            (tooltip.nodeStrengthGameObject, tooltip.nodeStateAdditionalImage, tooltip.stateIcon) = (tooltip.nodeStrength.gameObject, Img(t, "Additional"), Img(t, "StateIcon"));
            (tooltip.virusInfo, tooltip.virusEmpty, tooltip.effectsList) = (Child(t, "Virus"), Child(t, "VirusEmpty"), Child(t, "Effects"));
            (tooltip.virusInfoNameTranslate, tooltip.virusInfoDescriptionTranslate) = (Text(tooltip.virusInfo, "Name"), Text(tooltip.virusInfo, "Description"));
            // Both Heimdall effect texts are created under the Effects child for every node type,
            // not only the heimdall node.
            tooltip.heimdallEffectStrengthTranslate = Text(tooltip.effectsList, "Heimdall");
            tooltip.heimdallAdditionalEffectStrengthTranslate = Text(tooltip.effectsList, "HeimdallAdditional");
            node.tooltip = tooltip;
            return node;
        }

        private static HackingTableControl Table(GameObject ui, Button jackOut)
        {
            // Builds the play area: pile anchor positions, the end-turn, deck and garbage buttons
            // with counters, turn and virus messages, and the memory bar with its used, empty and
            // taken segments.
            var table = Get<HackingTableControl>(ui, "Table", typeof(HackingTableView));
            var go = table.gameObject;
            var view = go.GetComponent<HackingTableView>();
            table.jackOutBtn = jackOut;
            (table.deckPositionMain, table.garbagePositionMain) = (Child(go, "Deck").transform, Child(go, "Garbage").transform);
            (table.handPositionMain, table.handActivationPositionMain) = (Child(go, "Hand").transform, Child(go, "Activation").transform);
            table.handActivationScaleMain = Vector3.one;
            table.cardsTransform = (RectTransform)Child(go, "Cards").transform;
            // Each button's click goes to the matching table handler. The Count children of the
            // deck and garbage buttons feed the view's counters.
            table.endTurnBtn = Button(go, "EndTurn", table.EndTurnClicked);
            table.endTurnAnimator = table.endTurnBtn.gameObject.AddComponent<Animator>();
            table.deckBtn = Button(go, "DeckButton", table.DeckClicked);
            table.garbageBtn = Button(go, "GarbageButton", table.GarbageClicked);
            (view.stateDeckTMP, view.stateGarbageTMP) = (Tmp(table.deckBtn.gameObject, "Count"), Tmp(table.garbageBtn.gameObject, "Count"));
            view.messageTurn = Director(go, "MessageTurn");
            view.messageTurnTranslate = Text(view.messageTurn.gameObject, "Text");
            view.messageNodeAlreadyHasVirus = Director(go, "MessageNodeHasVirus");
            var memory = Child(go, "Memory");
            view.memoryTranslate = Text(memory, "Text");
            (view.memoryUsedLayoutElement, view.memoryEmptyLayoutElement, view.memoryTakenLayoutElement) =
                (Get<LayoutElement>(memory, "Used"), Get<LayoutElement>(memory, "Empty"), Get<LayoutElement>(memory, "Taken"));
            return table;
        }

        private static LootItemControl LootItem(string key)
        {
            var item = Get<LootItemControl>(_prefabs.gameObject, "HackingLoot " + key);
            item.valueTranslate = Text(item.gameObject, "Value");
            return item;
        }

        private static HackingObjectivesListControl Objectives(GameObject ui, LootItemList loot)
        {
            // The objectives panel has collapsed rows for main and optional objectives, plus an
            // expanded section with its own headers.
            var list = Get<HackingObjectivesListControl>(ui, "Objectives", typeof(Animator));
            var go = list.gameObject;
            list.mainObjectivesCollapsed = Get<HorizontalLayoutGroup>(go, "MainCollapsed");
            list.optionalObjectivesCollapsed = Get<HorizontalLayoutGroup>(go, "OptionalCollapsed");
            list.contentExpanded = Child(go, "Expanded").transform;
            (list.headerMainObjectivesExpanded, list.headerOptionalObjectivesExpanded) = (Child(go, "MainHeader").transform, Child(go, "OptionalHeader").transform);
            // Row templates for both modes are built under _prefabs. The collapsed row has a
            // checkbox with empty and checked sprites and a tooltip; the expanded row gets title
            // plates, a description, a completed sprite and the shared loot list.
            var collapsed = Get<HackingObjectivesCollapsedListItemControl>(_prefabs.gameObject, "HackingObjectiveCollapsed");
            collapsed.tooltip = Tooltip(collapsed.gameObject, "Tooltip");
            (collapsed.checkboxImage, collapsed.emptySprite, collapsed.checkedSprite) = (Img(collapsed.gameObject, "Check"), Sprite("Empty"), Sprite("Checked"));
            list.listItemPrefabCollapsed = collapsed;
            var expanded = Get<HackingObjectivesExpandedListItemControl>(_prefabs.gameObject, "HackingObjectiveExpanded", typeof(Animator));
            (expanded.title, expanded.titleDark, expanded.description) = (Plate(expanded.gameObject, "Title"), Plate(expanded.gameObject, "TitleDark"), Text(expanded.gameObject, "Description"));
            (expanded.checkImg, expanded.completedSprite, expanded.lootItemList) = (Img(expanded.gameObject, "Check"), Sprite("Completed"), loot);
            expanded.lootItems = Child(expanded.gameObject, "Loot", typeof(CanvasGroup)).transform;
            list.listItemPrefabExpanded = expanded;
            return list;
        }
    }
}
