/*
 * Builds the combat content in code. It configures card prefabs by filling each card's Queue
 * object with item components, builds player avatars with animations, HUD and card piles, the
 * shared bottom panels and notifications, and then the combat screen with its table, selectors,
 * tutorial, inspect and result screens. Build stores the prefab container in a static field that
 * every helper creates its objects under, so Build must run before anything else here. DevCombat
 * instantiates the Combat prefab as a standalone test setup, loads a combat definition
 * synchronously, wires the debug panel and seeds campaign progress with the initial characters.
 */
using System;
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.DeckBuilder;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.CharacterInspect;
using Agents.HeistEvents.Hacking;
using AlvoNia.Agents.UI.Components;
using AlvoNia.Agents.Common;
using Agents.HeistEvents.Combat.EncounterResult;
using Agents.UI.ScreenHelpers.CardUpgrade;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Avatars.Instance;
using Agents.HeistEvents.Combat.Table;
using Agents.HeistEvents.Combat.Table.Deck;
using Agents.HeistEvents.Combat.Table.Garbage;
using Agents.HeistEvents.Combat.Table.Grave;
using Agents.HeistEvents.Combat.Table.Hand;
using Agents.HeistEvents.Combat.Table.Equipment;
using Agents.HeistEvents.Combat.Players.Avatars;
using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using Agents.HeistEvents.Combat.Players.Cards;
using Agents.HeistEvents.Combat.Tutorial;
using Agents.UI.Components;
using CALRIVAN.Interaction.DeckCardSelector;
using Agents.Main;
using Agents.Misc;
using AlvoNia.Logic.AI;
using AlvoNia.Agents.Common.Cards;
using Spine.Unity;
using CALRIVAN.Interaction;
using CALRIVAN.Queue;
using CALRIVAN.Queue.CardItems.Combat.Misc;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using CALRIVAN.Queue.CardItems.Combat.StatusEffect;
using CALRIVAN.Queue.CardItems.Combat.Targeting;
using CALRIVAN.Queue.CardItems.Common.Basic;
using CALRIVAN.Queue.CardItems.Common.Misc;
using CALRIVAN.Queue.CardItems.Common.Cost;
using CALRIVAN.Queue.CardItems.Common.StacksManipulation;
using CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer;
using CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger;
using AlvoNia.HG.Queue.CardItems.Common.StacksManipulation;
using AlvoNia.ScriptableObjects.Animations;
using Animation.Timeline;
using CALRIVAN.Serialization;
using CALRIVAN.Generics;
using Combat;
using ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using static Start.MainScene;

namespace Start
{
    public static class CombatPrefabs
    {
        /// <summary>
        /// Combat definition key that the one-argument DevCombat overload loads.
        /// </summary>
        public const string DevCombatDefinition = "Combat_guards";

        /// <summary>
        /// Container that notifications, bottom panels, player roots and other templates are
        /// created under; assigned at the start of Build.
        /// </summary>
        private static Transform _prefabs;

        public static void Build(MainControl control, Transform prefabs)
        {
            _prefabs = prefabs;
            // Each card lists its queue steps in order: choose a target, pay AP, apply the effect,
            // then move the card to the garbage pile. The strike variants differ only in damage:
            // 6, 10 and 3.
            Items("strike", Target(PlayerSelector.Kind.ENEMY), Pay(), Damage(6), Discard());
            Items("strike_heavy", Target(PlayerSelector.Kind.ENEMY), Pay(), Damage(10), Discard());
            Items("strike_swift", Target(PlayerSelector.Kind.ENEMY), Pay(), Damage(3), Discard());
            // Lambdas set a field on the component they add: 5 shield points for block, and one
            // card drawn for dash.
            Items("block", Target(PlayerSelector.Kind.SELF), Pay(), queue => queue.AddComponent<GiveShield>().shieldPoints = 5, Discard());
            Items("taser", Target(PlayerSelector.Kind.ENEMY), Pay(), queue => queue.AddComponent<GiveStun>(), Discard());
            // Untargeted cards pair Kind.NONE with Cardinality.NONE instead of the default ONE.
            Items("dash", Target(PlayerSelector.Kind.NONE, PlayerSelector.Cardinality.NONE), Pay(), queue => queue.AddComponent<DrawCards>().count = 1, Discard());
            // Overclock adds an AP cost choice before paying, then a modifier turning the cost
            // into Shield at multiplier 3, then a GiveShield whose points keep their default. On
            // the left of the tuple assignment, AddComponent runs before GetComponent, so
            // GetComponent finds the new component; this holds only while the queue has one
            // component of that type.
            Items("overclock", Target(PlayerSelector.Kind.SELF), queue => queue.AddComponent<SelectAPCost>(), Pay(), queue => (queue.AddComponent<TransformAPCostModifier>().transformTo, queue.GetComponent<TransformAPCostModifier>().multiplier) = (TransformAPCostModifier.Effect.Shield, 3), queue => queue.AddComponent<GiveShield>(), Discard());
            var gun = Items("old_faithful", Target(PlayerSelector.Kind.NONE, PlayerSelector.Cardinality.NONE), Pay(), queue => queue.AddComponent<Equip>(), queue => (queue.AddComponent<OldFaithful>().rearmAnimation, queue.GetComponent<OldFaithful>().equipmentId) = ("Rearm", "old_faithful"));
            // The search includes inactive objects, so the OldFaithful added to the Queue child is
            // found even if that child is inactive.
            gun.equipmentItem = gun.GetComponentInChildren<OldFaithful>(true);
            // Bullet checks a gun cost before paying AP and plays the Shoot timeline, which Player
            // sets up with a hit signal.
            Items("bullet", Target(PlayerSelector.Kind.ENEMY), queue => queue.AddComponent<CostGun>(), Pay(), Damage(4, "Shoot"), Discard());
            Items("holster", Target(PlayerSelector.Kind.NONE, PlayerSelector.Cardinality.NONE), Pay(), queue => queue.AddComponent<UnequipGun>(), Discard());
            Items("stim", Target(PlayerSelector.Kind.NONE, PlayerSelector.Cardinality.NONE), Pay(), queue => (queue.AddComponent<CombatStim>().damagePoints, queue.GetComponent<CombatStim>().apPoints) = (2, 1), Discard());
            // One intent template under the container is shared by both enemy cards, guard_punch
            // (3 damage) and boss_crush (50).
            var intent = Intent(_prefabs.gameObject, "Intent");
            Enemy(Items("guard_punch", Target(PlayerSelector.Kind.ENEMY), Pay(), Damage(3), Discard()), intent);
            Enemy(Items("boss_crush", Target(PlayerSelector.Kind.ENEMY), Pay(), Damage(50), Discard()), intent);
            // One notification list is shared by all three players and keyed by 15 type strings,
            // each backed by its own Notification object.
            var notifications = ScriptableObject.CreateInstance<HudNotificationList>();
            foreach (var type in new[] { "HP--negative", "HP--positive", "Miss", "Pass", "Haste", "Toxic", "Slow", "Payback", "Stun", "Stealth", "Burn", "Bleed", "Injury", "Mark", "Trashed" }) notifications.items.Add(type, Notification(type));
            // The card-type panel is shared by Alex and the guard. Werner gets a separate
            // Equipment-mode panel, whose object name differs because it includes the mode.
            var bottomPanel = BottomPanel();
            Register("Player_Alex", Player("Player_Alex", notifications, bottomPanel).gameObject);
            Register("Player_Werner", Player("Player_Werner", notifications, BottomPanel(CombatBottomPanelControl.Mode.Equipment)).gameObject);
            Register("Player_guard", Player("Player_guard", notifications, bottomPanel).gameObject);
            Register("Combat", Combat().gameObject);
        }

        public static ScreenControl DevCombat(MainControl control, Transform parent) => DevCombat(control, parent, DevCombatDefinition);

        public static ScreenControl DevCombat(MainControl control, Transform parent, string definition)
        {
            // The instance is deactivated at once, so its Start does not run until it is
            // activated, after the dev fields below are set. SetParent with false then detaches it
            // to the scene root, keeping its local position, rotation and scale.
            var combat = UnityEngine.Object.Instantiate(Addressables.Prefabs["Combat"], parent).GetComponent<CombatControl>();
            combat.gameObject.SetActive(false);
            combat.transform.SetParent(null, false);
            // WaitForCompletion blocks the calling thread until each asset has loaded, so both
            // fields are filled before DevCombat returns.
            combat.devCombatDefinition = Addressables.LoadAssetAsync<CombatDefinition>(definition).WaitForCompletion();
            combat.devGraph = Addressables.LoadAssetAsync<TextAsset>("DevCombatGraph").WaitForCompletion();
            var dev = Get<DevCombatControl>(combat.UI.gameObject, "DevCombat");
            combat.devCombatControl = dev;
            dev.playerSelector = Get<TMP_Dropdown>(dev.gameObject, "Player");
            dev.cardsSelector = Get<TMP_Dropdown>(dev.gameObject, "Card");
            dev.apInput = Get<TMP_InputField>(dev.gameObject, "AP");
            dev.hpInput = Get<TMP_InputField>(dev.gameObject, "HP");
            dev.shieldInput = Get<TMP_InputField>(dev.gameObject, "Shield");
            Button(dev.gameObject, "Init", combat.DebugInit);
            Button(dev.gameObject, "SuccessWithUpgrade", combat.SuccessWithUpgrade);
            // Thirteen debug buttons, each named like its tuple entry and bound to the matching
            // DevCombatControl method.
            foreach (var (name, action) in new (string, UnityAction)[]
                     {
                         ("AddCard", dev.AddCard), ("ClearHand", dev.ClearHand), ("SetAP", dev.SetAP), ("SetHP", dev.SetHP), ("SetShield", dev.SetShield),
                         ("AddHaste", dev.AddHaste), ("RemoveHaste", dev.RemoveHaste), ("AddToxic", dev.AddToxic), ("RemoveToxic", dev.RemoveToxic),
                         ("AddSlow", dev.AddSlow), ("RemoveSlow", dev.RemoveSlow), ("AddPayback", dev.AddPayback), ("RemovePayback", dev.RemovePayback)
                     })
                Button(dev.gameObject, name, action);
            // Marks progress as started and stores every initial character state under its id, so
            // the dev combat has characters to work with.
            control.currentProgress.started = true;
            foreach (var character in control.initialCharacterStates) control.currentProgress.SetCharacter(character.id, character);
            return combat;
        }

        /// <summary>
        /// Returns a queue action that adds SelectTargetPlayer; cardinality defaults to ONE, so
        /// Target(ENEMY) selects one enemy.
        /// </summary>
        private static Action<GameObject> Target(PlayerSelector.Kind kind, PlayerSelector.Cardinality cardinality = PlayerSelector.Cardinality.ONE) => queue =>
        {
            var item = queue.AddComponent<SelectTargetPlayer>();
            item.targetKind = kind;
            item.targetCardinality = cardinality;
        };

        private static Action<GameObject> Discard() => queue => queue.AddComponent<MoveCardToGarbage>();

        private static Action<GameObject> Pay() => queue => queue.AddComponent<PayAP>();

        /// <summary>
        /// Animation is switched on exactly when a timeline name is given. Damage(6) gives 6 HP
        /// with no animation and a null timeline; Damage(4, "Shoot") gives 4 HP, animated with
        /// Shoot.
        /// </summary>
        private static Action<GameObject> Damage(int points, string timeline = null) => queue =>
        {
            var damage = queue.AddComponent<DealDamage>();
            (damage.damageHp, damage.animate, damage.animationTimeline) = (points, timeline != null, timeline);
        };

        /// <summary>
        /// Changes the card prefab stored under "Card_" plus id in place and returns it. The
        /// actions run in argument order on the card's Queue child, so its components are added in
        /// that order. If there is no Queue child, Find returns null and the .gameObject access
        /// throws.
        /// </summary>
        private static CardInstanceControl Items(string id, params Action<GameObject>[] items)
        {
            var card = Addressables.Prefabs["Card_" + id].GetComponent<CardInstanceControl>();
            foreach (var item in items) item(card.transform.Find("Queue").gameObject);
            return card;
        }

        /// <summary>
        /// Turns a card into an enemy card: it sets the intent template and adds an AICardControl
        /// that points back at the card.
        /// </summary>
        private static void Enemy(CardInstanceControl card, IntentControl intent)
        {
            card.intentPrefab = intent;
            card.AICardControl = card.gameObject.AddComponent<AICardControl>();
            card.AICardControl.card = card;
        }

        private static HudNotificationControl Notification(string type)
        {
            // The notification object is named after its type, e.g. "Notification Stun"; its value
            // text doubles as the content object, and a new Animator is added.
            var root = Child(_prefabs.gameObject, "Notification " + type);
            var notification = root.AddComponent<HudNotificationControl>();
            notification.valueText = Tmp(root, "Value");
            notification.content = notification.valueText.gameObject;
            notification.animator = root.AddComponent<Animator>();
            return notification;
        }

        /// <summary>
        /// A status effect marker with a PositiveLvl text child.
        /// </summary>
        private static GameObject Effect(GameObject parent, string name)
        {
            var effect = Child(parent, name);
            Child(effect, "PositiveLvl", typeof(TextMeshProUGUI));
            return effect;
        }

        /// <summary>
        /// Builds one player root under the container and cross-links its parts. Stats, view and
        /// control sit on the root; the scene avatar and the HUD each hold the control and the
        /// view; the view holds both back.
        /// </summary>
        private static CombatPlayerControl Player(string name, HudNotificationList notifications, CombatBottomPanelControl bottomPanel)
        {
            var root = Child(_prefabs.gameObject, name);
            var stats = root.AddComponent<CombatPlayerStats>();
            stats.alive = true;
            var view = root.AddComponent<CombatPlayerView>();
            var player = root.AddComponent<CombatPlayerControl>();
            var animations = Child(root, "Animations");
            // Five plain animation directors; only Shoot and Rearm also get a hit signal that
            // calls OnSignalHit.
            foreach (var timeline in new[] { "Hit", "Hit--Light", "Shield", "Shield--Destroyed", "Death" }) Director(animations, timeline);
            foreach (var timeline in new[] { "Shoot", "Rearm" }) HitSignal(Director(animations, timeline), player);
            Child(root, "Target");
            player.bottomPanelPrefab = bottomPanel;
            var cards = Child(root, "Cards", typeof(CombatCardsControl));
            player.combatCardsControl = cards.GetComponent<CombatCardsControl>();
            player.combatCardsControl.playerStats = stats;
            // The reshuffle object is named per player, e.g. "Reshuffle Player_Alex", so each
            // player has its own.
            player.combatCardsControl.reshufflePrefab = Child(_prefabs.gameObject, "Reshuffle " + name, typeof(Canvas), typeof(CanvasGroup));
            // The five card piles (deck, hand, garbage, grave and equipment) each carry a view and
            // a control component.
            Child(cards, "Deck", typeof(CombatDeckView), typeof(CombatDeckControl));
            Child(cards, "Hand", typeof(CombatHandView), typeof(CombatHandControl));
            Child(cards, "Garbage", typeof(CombatGarbageView), typeof(CombatGarbageControl));
            Child(cards, "Grave", typeof(CombatGraveView), typeof(CombatGraveControl));
            Child(cards, "Equipment", typeof(CombatEquipmentView), typeof(CombatEquipmentControl));

            // Scene avatar with a Spine skeleton, a mesh renderer and a 2D box collider; those
            // components are fetched back into its fields.
            var scene = Get<AvatarSceneView>(root, "Scene", typeof(SkeletonAnimation), typeof(MeshRenderer), typeof(BoxCollider2D));
            scene.avatarCollider = scene.GetComponent<BoxCollider2D>();
            scene.playerControl = player;
            scene.view = view;
            scene.skeleton = scene.GetComponent<SkeletonAnimation>();
            scene.outlineRenderer = Get<MeshRenderer>(scene.gameObject, "Outline");
            view.viewScene = scene;

            var hud = Get<AvatarHUDView>(root, "HUD", typeof(AvatarSelectable));
            hud.playerControl = player;
            hud.playerView = view;
            view.viewHUD = hud;
            view.selectable = hud.GetComponent<AvatarSelectable>();
            var ui = hud.gameObject;
            hud.targetting = Child(ui, "Targetting");
            hud.activeIndicator = Child(ui, "ActiveIndicator");
            hud.HPText = Tmp(ui, "HP");
            hud.ShieldText = Tmp(ui, "Shield");
            hud.healthImage = Get<Image>(ui, "HealthBar");
            hud.shieldImage = Get<Image>(ui, "ShieldBar");
            hud.statAnimator = ui.AddComponent<Animator>();
            var effects = Child(ui, "StatusEffects");
            hud.StatusEffectsTransform = effects.transform;
            var tooltips = Child(ui, "StatusEffectsTooltips");
            hud.statusEffectsTooltipsParent = tooltips.transform;
            // Ten status effects, each an effect object under StatusEffects plus a tooltip of
            // matching name under StatusEffectsTooltips.
            hud.shieldTooltip = Tooltip(tooltips, "ShieldTooltip");
            hud.effectHaste = Effect(effects, "Haste"); hud.effectHasteTooltip = Tooltip(tooltips, "HasteTooltip");
            hud.effectInjury = Effect(effects, "Injury"); hud.effectInjuryTooltip = Tooltip(tooltips, "InjuryTooltip");
            hud.effectToxic = Effect(effects, "Toxic"); hud.effectToxicTooltip = Tooltip(tooltips, "ToxicTooltip");
            hud.effectSlow = Effect(effects, "Slow"); hud.effectSlowTooltip = Tooltip(tooltips, "SlowTooltip");
            hud.effectStealth = Effect(effects, "Stealth"); hud.effectStealthTooltip = Tooltip(tooltips, "StealthTooltip");
            hud.effectStun = Effect(effects, "Stun"); hud.effectStunTooltip = Tooltip(tooltips, "StunTooltip");
            hud.effectPayback = Effect(effects, "Payback"); hud.effectPaybackTooltip = Tooltip(tooltips, "PaybackTooltip");
            hud.effectBurn = Effect(effects, "Burn"); hud.effectBurnTooltip = Tooltip(tooltips, "BurnTooltip");
            hud.effectBleed = Effect(effects, "Bleed"); hud.effectBleedTooltip = Tooltip(tooltips, "BleedTooltip");
            hud.effectMark = Effect(effects, "Mark"); hud.effectMarkTooltip = Tooltip(tooltips, "MarkTooltip");
            hud.indicatorsGroup = Get<HorizontalLayoutGroup>(ui, "Intents");
            hud.indicatorsTooltipsParent = Child(ui, "IntentsTooltips").transform;
            // The stun indicator uses the same Intent builder as the enemy card intents.
            hud.stunIndicator = Intent(ui, "StunIndicator");
            hud.notificationPrefabs = notifications;
            hud.notificationParent = Child(ui, "Notifications").transform;
            return player;
        }

        private static IntentControl Intent(GameObject parent, string name)
        {
            // Intent control with a Tooltip child wired as its tooltip.
            var intent = Get<IntentControl>(parent, name);
            intent.tooltip = Tooltip(intent.gameObject, "Tooltip");
            return intent;
        }

        private static void HitSignal(PlayableDirector director, CombatPlayerControl player)
        {
            // Adds a marker at time 0.2 s carrying a new SignalAsset and HitProperties, and a
            // receiver on the director's object that ties that same SignalAsset to
            // player.OnSignalHit; the shared asset instance links emitter and receiver. The cast
            // throws if the playable is not a TimelineAsset, and the receiver's pair array is
            // replaced, not extended.
            var emitter = ScriptableObject.CreateInstance<SignalEmitterWithScriptableObject>();
            (emitter.time, emitter.asset, emitter.parameter) = (0.2, ScriptableObject.CreateInstance<SignalAsset>(), ScriptableObject.CreateInstance<HitProperties>());
            ((TimelineAsset)director.playableAsset).markers.Add(emitter);
            var pair = new SignalReceiverForScriptableObject.SignalAssetEventPair { signalAsset = emitter.asset, events = new SignalReceiverForScriptableObject.SignalAssetEventPair.ParameterizedEvent() };
            pair.events.AddPersistentListener(player.OnSignalHit);
            director.gameObject.AddComponent<SignalReceiverForScriptableObject>().signalAssetEventPairs = new[] { pair };
        }

        /// <summary>
        /// Both modes get the AP indicator, caption bar and last-used animator. CardType returns
        /// there, while Equipment also wires the equipment name and two tooltips, the gun tooltip
        /// with Title, Type and Description texts. The object name includes the mode, e.g.
        /// "BottomPanel Equipment".
        /// </summary>
        private static CombatBottomPanelControl BottomPanel(CombatBottomPanelControl.Mode mode = CombatBottomPanelControl.Mode.CardType)
        {
            var root = Child(_prefabs.gameObject, "BottomPanel " + mode, typeof(CanvasGroup));
            var panel = root.AddComponent<CombatBottomPanelControl>();
            panel.mainCanvasGroup = root.GetComponent<CanvasGroup>();
            panel.lastUsedMode = mode;
            panel.apIndicator = Child(root, "AP", typeof(Animator));
            panel.apAnimator = panel.apIndicator.GetComponent<Animator>();
            panel.stateAP = Tmp(panel.apIndicator, "Text");
            panel.captionBarAnimator = Get<Animator>(root, "CaptionBar");
            panel.lastUsedType = Get<Animator>(root, "LastUsedType");
            if (mode == CombatBottomPanelControl.Mode.CardType) return panel;
            panel.equipmentNameTranslate = Text(root, "EquipmentName");
            panel.equipmentDefaultTooltipControl = Tooltip(root, "EquipmentDefaultTooltip");
            panel.equipmentGunTooltipControl = Tooltip(root, "EquipmentGunTooltip");
            var gun = panel.equipmentGunTooltipControl.gameObject;
            (panel.equipmentTooltipTitleTranslate, panel.equipmentTooltipTypeTranslate, panel.equipmentTooltipDescriptionTranslate) = (Text(gun, "Title"), Text(gun, "Type"), Text(gun, "Description"));
            return panel;
        }

        private static CombatControl Combat()
        {
            // Assembles the combat screen: state and view on the root, a PlayerDamage director,
            // the scene and players transforms, avatar start slots, the card table, selectors, top
            // panel, tutorial, inspect screens and the success and failed screens.
            var combat = Screen<CombatControl>("Combat");
            var root = combat.gameObject;
            var ui = combat.UI.gameObject;
            var state = root.AddComponent<CombatState>();
            root.AddComponent<CombatView>();
            Director(Child(root, "Animations"), "PlayerDamage");
            combat.sceneTransform = Child(root, "Scene").transform;
            combat.playersTransform = Child(root, "Players").transform;
            combat.AIWaitTime = 0.1f;
            combat.tutorialTag = "TUTORIAL::COMBAT";

            var avatars = Get<AvatarsControl>(root, "Avatars");
            avatars.sceneAvatarsParent = combat.sceneTransform;
            // Six start slots per side, named Player0 to Player5 and Enemy0 to Enemy5 under the
            // scene object.
            avatars.playerInitPositions = Positions(combat.sceneTransform.gameObject, "Player", 6);
            avatars.enemyInitPositions = Positions(combat.sceneTransform.gameObject, "Enemy", 6);
            combat.avatarsControl = avatars;

            var table = Child(ui, "Table", typeof(CombatTableView), typeof(CombatTableControl));
            var tableControl = table.GetComponent<CombatTableControl>();
            var tableView = table.GetComponent<CombatTableView>();
            combat.combatTableControl = tableControl;
            tableControl.deckPositionMain = Child(table, "DeckMain").transform;
            tableControl.deckPositionEnemy = Child(table, "DeckEnemy").transform;
            tableControl.garbagePositionMain = Child(table, "GarbageMain").transform;
            tableControl.garbagePositionEnemy = Child(table, "GarbageEnemy").transform;
            tableControl.handPositionMain = Child(table, "HandMain").transform;
            tableControl.handPositionEnemy = Child(table, "HandEnemy").transform;
            tableControl.handActivationPositionMain = Child(table, "ActivationMain").transform;
            tableControl.handActivationPositionEnemy = Child(table, "ActivationEnemy").transform;
            // The chained assignment gives both sides an activation scale of one.
            tableControl.handActivationScaleMain = tableControl.handActivationScaleEnemy = Vector3.one;
            tableControl.cardsTransform = (RectTransform)Child(table, "Cards").transform;
            tableControl.endTurnBtn = Button(table, "EndTurn", tableControl.EndTurnClicked);
            tableControl.endTurnAnimator = tableControl.endTurnBtn.gameObject.AddComponent<Animator>();
            tableControl.deckBtn = Button(table, "Deck", tableControl.DeckClicked);
            tableControl.garbageBtn = Button(table, "Garbage", tableControl.GarbageClicked);
            // The deck and garbage counts are Count texts placed inside their buttons.
            tableView.stateDeckTMP = Tmp(tableControl.deckBtn.gameObject, "Count");
            tableView.stateGarbageTMP = Tmp(tableControl.garbageBtn.gameObject, "Count");
            tableView.playerBottomPanels = Child(table, "BottomPanels").transform;
            tableView.messageTurnPlayer = Director(table, "MessageTurnPlayer");
            tableView.messageTurnEnemy = Director(table, "MessageTurnEnemy");
            tableView.messageNotEnoughAP = Director(table, "MessageNotEnoughAP");

            var selectors = Child(ui, "Selectors");
            // PlayerSelector also gets a LineRenderer; the other selectors get only a Canvas.
            state.PlayerSelector = Get<PlayerSelector>(selectors, "PlayerSelector", typeof(Canvas), typeof(LineRenderer));
            state.HandCardSelector = Get<HandCardSelector>(selectors, "HandCardSelector", typeof(Canvas));
            state.CardTypeSelector = Get<CardTypeSelector>(selectors, "CardTypeSelector", typeof(Canvas));
            state.DeckCardSelector = Get<DeckCardSelector>(selectors, "DeckCardSelector", typeof(Canvas));
            state.APCostSelector = Get<APCostSelector>(selectors, "APCostSelector", typeof(Canvas));
            var apCost = state.APCostSelector;
            apCost.apCostTMP = Tmp(apCost.gameObject, "Value");
            (apCost.increaseBtn, apCost.decreaseBtn, apCost.confirmBtn) = (Button(apCost.gameObject, "Increase", apCost.Increase), Button(apCost.gameObject, "Decrease", apCost.Decrease), Button(apCost.gameObject, "Confirm", apCost.SetValue));
            var hand = state.HandCardSelector;
            hand.confirmButton = Button(hand.gameObject, "Confirm", hand.ConfirmSelection);
            hand.titleTranslate = Text(hand.gameObject, "Title");
            (hand.exactSlots, hand.flexibleSlots) = (Child(hand.gameObject, "ExactSlots"), Child(hand.gameObject, "FlexibleSlots"));
            (hand.SlotsTransform, hand.flexibleSlotsTransform) = (hand.exactSlots.transform, hand.flexibleSlots.transform);
            // Exact and flexible slots share one template object, so the Slot wired onto it serves
            // both.
            hand.cardSlotExactPrefab = hand.cardSlotFlexiblePrefab = Get<HandCardSelectorSlot>(_prefabs.gameObject, "HandCardSelectorSlot");
            hand.cardSlotExactPrefab.slot = ScreenPrefabs.Slot(hand.cardSlotExactPrefab.gameObject, "Slot");
            state.HPCostSelector = Get<HPCostSelector>(selectors, "HPCostSelector", typeof(Canvas));

            combat.topPanelControl = Get<TopPanelControl>(ui, "TopPanel");
            combat.combatTutorialControl = Tutorial(ui);
            combat.OverrideEscape = true;
            // The card inspect template is the prefab component itself; it is also handed to
            // EnemyInspect below.
            combat.cardInspectPrefab = Addressables.Prefabs["CardInspect"].GetComponent<CardInspectControl>();
            // A copy of the Hacking prefab's deck screen helper is made under the container, so
            // renaming it and clearing hackingOverride leave the Hacking prefab's own helper
            // untouched.
            combat.deckScreenHelper = UnityEngine.Object.Instantiate(Addressables.Prefabs["Hacking"].GetComponent<HackingControl>().deckScreenHelper, _prefabs);
            (combat.deckScreenHelper.name, combat.deckScreenHelper.hackingOverride) = ("DeckScreen", false);
            // EnemyInspect reuses the copy's card slot prefab, so the copy must exist first.
            combat.enemyInspectPrefab = EnemyInspect(combat.deckScreenHelper.cardSlotPrefab, combat.cardInspectPrefab);
            combat.successScreenHelper = Success();
            combat.failedScreenHelper = Screen<EventResultControl>("CombatFailed");
            // Retry is created without a listener here, as are Continue and Deckbuilder on the
            // success screen.
            combat.failedScreenHelper.mainButton = Button(combat.failedScreenHelper.UI.gameObject, "Retry");
            return combat;
        }

        private static CombatSuccessScreen Success()
        {
            // Loot item templates are keyed by money--positive and cardupgrade--positive; each has
            // a Value text and an Action button.
            var success = Screen<CombatSuccessScreen>("CombatSuccess");
            var ui = success.UI.gameObject;
            success.lootItemList = ScriptableObject.CreateInstance<LootItemList>();
            foreach (var key in new[] { "money--positive", "cardupgrade--positive" })
            {
                var item = Get<LootItemControl>(_prefabs.gameObject, "Loot " + key);
                item.valueTranslate = Text(item.gameObject, "Value");
                item.actionBtn = Button(item.gameObject, "Action");
                success.lootItemList.items.Add(key, item);
            }
            success.contentScrollRect = Get<ScrollRect>(ui, "Content");
            success.contentItemList = Child(success.contentScrollRect.gameObject, "List").transform;
            success.outcomeListItemPrefab = Get<OutcomeListItemControl>(_prefabs.gameObject, "Outcome");
            success.continueBtn = Button(ui, "Continue");
            success.deckbuilderBtn = Button(ui, "Deckbuilder");
            // These point at the prefab components, not at instances.
            success.upgradeHelper = Addressables.Prefabs["CardUpgrade"].GetComponent<CardUpgradeScreenHelper>();
            success.deckBuilder = Addressables.Prefabs["DeckBuilder"].GetComponent<DeckBuilderControl>();
            return success;
        }

        private static EnemyInspectControl EnemyInspect(CardSlotControl slot, CardInspectControl cardInspect)
        {
            var inspect = Screen<EnemyInspectControl>("EnemyInspect");
            var ui = inspect.UI.gameObject;
            (inspect.cardSlotPrefab, inspect.cardInspectPrefab) = (slot, cardInspect);
            inspect.tabController = Get<TabController>(ui, "Tabs");
            // Deck and Garbage tabs are appended to the tab list. Each tab's content is a
            // ScrollRect whose new Viewport gets a RectMask2D and holds the Grid used as the
            // scroll content.
            foreach (var tag in new[] { "Deck", "Garbage" })
            {
                var content = Get<ScrollRect>(inspect.tabController.gameObject, tag + "Content");
                content.viewport = (RectTransform)Child(content.gameObject, "Viewport", typeof(RectMask2D)).transform;
                inspect.tabController.tabs.Add(new TabController.TabItem
                {
                    tabTag = tag, tabAnimator = Get<Animator>(inspect.tabController.gameObject, tag), tabContent = (RectTransform)content.transform, tabScrollContent = (RectTransform)Child(content.viewport.gameObject, "Grid").transform
                });
            }
            (inspect.leftArrow, inspect.rightArrow) = (Button(ui, "Left", inspect.SwipeEnemyLeft), Button(ui, "Right", inspect.SwipeEnemyRight));
            Button(ui, "Close", inspect.OnCloseBtnClick);
            (inspect.corporationImage, inspect.characterImage) = (Get<Image>(ui, "Corporation"), Get<Image>(ui, "Character"));
            // Shorthand for a TMP text child of the inspect UI, used for all seven stat and count
            // fields.
            TMP_Text State(string name) => Tmp(ui, name);
            (inspect.characterHealthState, inspect.characterShieldState, inspect.characterAPState) = (State("HP"), State("Shield"), State("AP"));
            (inspect.characterCardsInHandState, inspect.characterDeckSizeState, inspect.tabCardsCount, inspect.tabGarbageCount) = (State("Hand"), State("DeckSize"), State("CardsCount"), State("GarbageCount"));
            return inspect;
        }

        private static CombatTutorialControl Tutorial(GameObject ui)
        {
            var tutorial = Get<CombatTutorialControl>(ui, "Tutorial", typeof(Canvas));
            var root = tutorial.gameObject;
            // The steps chain: each step's Next button calls the transition to the following step,
            // and step 6 calls Hide. Steps 4 and 5 also get focus objects.
            tutorial.step1 = TutorialStep(root, 1, tutorial.ToStep2);
            tutorial.step2 = TutorialStep(root, 2, tutorial.ToStep3);
            tutorial.step3 = TutorialStep(root, 3, tutorial.ToStep4);
            tutorial.step4 = TutorialStep(root, 4, tutorial.ToStep5);
            tutorial.step4_focus = Child(root, "Step4Focus");
            tutorial.step5 = TutorialStep(root, 5, tutorial.ToStep6);
            tutorial.step5_focus = Child(root, "Step5Focus");
            tutorial.step6 = TutorialStep(root, 6, tutorial.Hide);
            // The tutorial starts hidden, as does every step dialog.
            root.SetActive(false);
            return tutorial;
        }

        private static DialogControl TutorialStep(GameObject parent, int step, UnityAction next)
        {
            var dialog = Get<DialogControl>(parent, "Step" + step);
            // Text ids derive from the step number, e.g. step 3 uses
            // ui.combat.dialogs.tutorial_step_3; only step 6's button gets the finish label id.
            Text(dialog.gameObject, "Message").id = "ui.combat.dialogs.tutorial_step_" + step;
            dialog.primaryBtn = Button(dialog.gameObject, "Next", next).GetComponent<HGButton>();
            dialog.primaryBtn.textId = step == 6 ? "ui.combat.buttons.tutorial_finish" : "ui.combat.buttons.tutorial_next";
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        /// <summary>
        /// Creates count slots named name plus index, e.g. Player0 to Player5 for count 6; a count
        /// of 0 gives an empty array.
        /// </summary>
        private static InitPosition[] Positions(GameObject parent, string name, int count)
        {
            var positions = new InitPosition[count];
            for (var i = 0; i < count; i++) positions[i] = new InitPosition { point = Child(parent, name + i) };
            return positions;
        }
    }
}
