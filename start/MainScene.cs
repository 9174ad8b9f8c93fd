/*
 * Builds the main game scene entirely in code. It creates an inactive "Prefabs" root that holds
 * screen, dialog and icon templates, and an inactive "Main" object carrying MainControl, the input
 * stack, the camera, the overlay canvas, registries loaded through Addressables, and the menu
 * screens. Build is the entry point: it sets the static _prefabs and _gamepadIcon that the helpers
 * depend on, fills MainControl's fields, runs the other prefab builders, and only then loads the
 * scene. The helpers Child, Get, Screen, Button and Text create RectTransform children and wire
 * fields and persistent listeners, so every screen is assembled the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Agents.Common;
using Agents.Hub;
using Agents.Main;
using Agents.MainMenu;
using Agents.PauseMenu;
using Agents.SettingsMenu;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using AlvoNia;
using AlvoNia.Agents.UI.Components;
using AlvoNia.Gamepad;
using AlvoNia.ScriptableObjects.Gamepad;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Combat;
using Input;
using Logic.Heist;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VisualMockup;

namespace Start
{
    public static partial class MainScene
    {
        /// <summary>
        /// Copied into control.initIntermissionId during Build.
        /// </summary>
        public const string InitIntermissionId = "intermission_1";
        /// <summary>
        /// Sizes both control.saveSlots and the main menu's profile slot list, which gets one empty
        /// entry and one save entry per index.
        /// </summary>
        public const int SaveSlots = 3;
        /// <summary>
        /// Time in seconds of the splash timeline's signal marker; when playback reaches it,
        /// OnSplashScreenFinished is invoked.
        /// </summary>
        public const float SplashDuration = 2f;

        /// <summary>
        /// Each key becomes an input action map. Actions splits each entry on '=': the left part is
        /// the action name and the right part is appended to "&lt;Gamepad&gt;/" as a binding in the
        /// "Gamepad" group. For example, "Pause=start" gives action Pause bound to
        /// &lt;Gamepad&gt;/start, and "CostSelectorAdd=dpad/right" gives
        /// &lt;Gamepad&gt;/dpad/right. Entries without '=', such as "Click" or "Point", become
        /// actions with no binding.
        /// </summary>
        private static readonly Dictionary<string, string[]> ActionMaps = new Dictionary<string, string[]>
        {
            { "UI", new[] { "Cancel=buttonEast", "Submit=buttonSouth", "Click", "Point", "PanView=rightStick", "Toggle=rightShoulder", "ToggleSecondary=leftShoulder", "Inspect=buttonNorth", "RightClick", "Pause=start", "Navigate=leftStick" } },
            { "Cards", new[] { "AbilityInspect=leftTrigger", "CostSelectorAdd=dpad/right", "CostSelectorRemove=dpad/left", "SelectorConfirm=buttonWest", "SelectorClear=buttonEast", "DeckInspect=leftShoulder", "GarbageInspect=rightShoulder", "EndTurn=buttonNorth", "JackOut=select" } },
            { "Hacking", new[] { "InspectMode=leftStickPress", "ObjectivesPanelToggle=select", "ObjectivesNavigate=dpad" } },
            { "HeistMap", new[] { "Scroll=rightStick", "Inspect=leftStickPress", "TeamDeckbuilder=buttonWest", "TeamCharacterScreen=buttonNorth", "ObjectivesToggle=select", "ObjectivesNavigate=dpad", "AssetsToggle=leftTrigger" } },
            { "Hub", new[] { "ToggleObjectives=select" } },
            { "WorldMap", new[] { "ToggleObjectives=select", "Focus=buttonNorth" } },
            { "DeckBuilder", new[] { "RemoveCard=buttonWest", "SlotAction=buttonNorth" } },
            { "CombatSuccess", new[] { "Continue=buttonSouth", "Deckbuilder=buttonWest", "UpgradeCard=buttonNorth" } },
            { "CharacterScreen", new[] { "OpenDeckbuilder=buttonWest" } },
            { "MainMenu", new[] { "DeleteProfile=buttonWest" } },
            { "Masterplan", new[] { "Database=buttonNorth" } }
        };

        /// <summary>
        /// Wrapper for the JSON in InitialCharacterStates.json, which must be an object holding an
        /// "items" array, because JsonUtility cannot read a top-level array.
        /// </summary>
        [Serializable]
        private class CharacterStates
        {
            public List<CharacterState> items;
        }

        /// <summary>
        /// Inactive root set by Build; Screen, Dialog and GamepadIcon parent their templates here
        /// by default, so it must be set before any of them run.
        /// </summary>
        internal static Transform _prefabs;
        /// <summary>
        /// Created in Build before any Screen call, because Screen assigns it as the icon prefab of
        /// every gamepad bar.
        /// </summary>
        private static GamepadIconControl _gamepadIcon;

        public static MainControl Build(string scene = null)
        {
            Engine.Reset();
            // Deactivating the root keeps everything parented under it inactive, so those objects
            // serve as templates rather than live screens.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            _prefabs = prefabs.transform;
            // Must come before the first Screen call below, which reads _gamepadIcon.
            _gamepadIcon = GamepadIcon();

            var main = new GameObject("Main");
            // Main stays inactive while it is wired, so the components added here do not run Awake
            // until their fields are filled.
            main.SetActive(false);
            var control = main.AddComponent<MainControl>();
            main.AddComponent<EventSystem>();
            var inputModule = main.AddComponent<InputSystemUIInputModule>();
            main.AddComponent<InputManager>();
            main.AddComponent<VirtualCursor>();
            var playerInput = main.AddComponent<PlayerInput>();
            // One asset is shared by PlayerInput and the UI input module, so both see the same
            // action maps.
            playerInput.actions = inputModule.actionsAsset = Actions();
            playerInput.defaultActionMap = "UI";
            playerInput.defaultControlScheme = "Keyboard&Mouse";
            // _mainPlayerInput is a private instance field, so it is set through reflection. If
            // the field is renamed, GetField returns null and SetValue throws a
            // NullReferenceException.
            typeof(MainControl).GetField("_mainPlayerInput", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, playerInput);

            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(0, 0, -10);
            control.mainCamera = camera.GetComponent<Camera>();
            var overlay = Child(main, "Overlay", typeof(Canvas));
            control.overlayCanvas = overlay.GetComponent<Canvas>();
            control.overlayImage = Child(overlay, "Image", typeof(Image)).GetComponent<Image>();

            // Each registry is loaded synchronously through Asset, so Build blocks until every
            // load completes.
            control.intermissionRegistry = Asset<IntermissionRegistry>("IntermissionRegistry");
            control.heistRegistry = Asset<HeistRegistry>("HeistRegistry");
            control.characterStateRegistry = Asset<CharacterStateRegistry>("CharacterStateRegistry");
            control.marketStateRegistry = Asset<MarketStateRegistry>("MarketStateRegistry");
            control.cyberwareRegistry = Asset<CyberwareRegistry>("CyberwareRegistry");
            control.gamepadSprites = Asset<GamepadSpritesDefinition>("GamepadSprites");
            // Reads the file synchronously from Addressables.DataPath; a missing file makes
            // File.ReadAllText throw, which aborts Build.
            control.initialCharacterStates = JsonUtility.FromJson<CharacterStates>(File.ReadAllText(Path.Combine(Addressables.DataPath, "InitialCharacterStates.json"))).items;
            control.initIntermissionId = InitIntermissionId;
            // Maps deck ids to asset references whose key is "Deck_" plus the id, e.g.
            // "Werner--primary" maps to "Deck_Werner--primary".
            control.defaultDeckRefs = new GenericDictionary<string, AssetReferenceT<DeckDefinition>>
            {
                { Cards.Constants.AlexPrimaryDeckId, new AssetReferenceT<DeckDefinition>("Deck_" + Cards.Constants.AlexPrimaryDeckId) },
                { "Werner--primary", new AssetReferenceT<DeckDefinition>("Deck_Werner--primary") }
            };
            // Holds SaveSlots entries, all starting as null.
            control.saveSlots = new SaveData[SaveSlots];
            control.sounds = new List<AssetReference>();
            control.env = MainControl.Environment.Production;
            control.steam = true;
            control.achievementTracking = true;
            control.cursors = new GenericDictionary<MainControl.CursorType, MainControl.CursorStyle>();
            // Adds one cursor style per CursorType value; each gets a sprite named "Cursor"
            // followed by the enum name.
            foreach (MainControl.CursorType type in Enum.GetValues(typeof(MainControl.CursorType)))
                control.cursors.Add(type, new MainControl.CursorStyle { image = new Sprite { name = "Cursor" + type } });

            // The saving and loading screens live under Main and start hidden. A second loading
            // screen is built under _prefabs as the default template.
            control.savingScreen = Screen<SimpleScreenControl>("Saving", main.transform);
            control.savingScreen.gameObject.SetActive(false);
            control.loadingScreenControl = LoadingScreen(main.transform);
            control.loadingScreenControl.gameObject.SetActive(false);
            control.defaultLoadingScreenControlPrefab = LoadingScreen(_prefabs);
            control.splashScreen = SplashScreen();
            // Screen calls without a parent put their objects under _prefabs, so these are
            // templates.
            control.dialogScreenHelperPrefab = Screen<DialogScreenHelper>("DialogScreenHelper");
            control.pauseMenuControl = PauseMenu();
            control.settingsMenuControlPrefab = SettingsMenu();
            // The main menu prefab is registered under the key "MainMenu", and the screen map
            // refers to it through that key.
            control.screenMap = new GenericDictionary<string, AssetReference>
            {
                { "MainMenu", Register("MainMenu", MainMenu().gameObject) }
            };
            // These builders run after the core fields are set and before the scene is loaded, and
            // each receives the same control.
            CampaignPrefabs.Build(control);
            ScreenPrefabs.Build(control, _prefabs);
            HeistMapPrefabs.Build(control);
            StoryPrefabs.Build(control);
            HackingPrefabs.Build(control);
            CombatPrefabs.Build(control, _prefabs);

            // Loads Main and the DevTools object, plus a DevScene object only when a scene name is
            // passed; with null, an empty array is concatenated.
            Engine.LoadScene(new[] { main, DevTools() }.Concat(scene == null ? new GameObject[0] : new[] { DevScene(control, scene) }).ToArray());
            return control;
        }

        /// <summary>
        /// Blocks on WaitForCompletion and returns the loaded ScriptableObject directly.
        /// </summary>
        private static T Asset<T>(string key) where T : ScriptableObject => Addressables.LoadAssetAsync<T>(key).WaitForCompletion();

        /// <summary>
        /// Stores the prefab in Addressables.Prefabs under the key and returns an AssetReference
        /// built from that same key, so later lookups through the reference resolve to this prefab.
        /// </summary>
        internal static AssetReference Register(string key, GameObject prefab)
        {
            Addressables.Prefabs[key] = prefab;
            return new AssetReference(key);
        }

        /// <summary>
        /// Builds one action map per ActionMaps entry, in dictionary order.
        /// </summary>
        private static InputActionAsset Actions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (var map in ActionMaps)
            {
                var actionMap = asset.AddActionMap(map.Key);
                foreach (var action in map.Value.Select(a => a.Split('=')))
                {
                    var added = actionMap.AddAction(action[0]);
                    // Only the first '=' matters: action[1] exists only when the entry holds '=',
                    // and anything after a second '=' is ignored.
                    if (action.Length > 1) added.bindings.Add(new InputBinding { path = "<Gamepad>/" + action[1], groups = "Gamepad" });
                }
            }
            return asset;
        }

        /// <summary>
        /// T is placed first in the component list, followed by the extra types. For example,
        /// Get&lt;PlayableDirector&gt;(parent, name, typeof(CanvasGroup)) adds the PlayableDirector
        /// and then the CanvasGroup, and returns the PlayableDirector.
        /// </summary>
        internal static T Get<T>(GameObject parent, string name, params Type[] more) where T : Component =>
            Child(parent, name, more.Prepend(typeof(T)).ToArray()).GetComponent<T>();

        internal static TextMeshProUGUI Tmp(GameObject parent, string name) => Get<TextMeshProUGUI>(parent, name);

        internal static Sprite Sprite(string name) => new Sprite { name = name };

        /// <summary>
        /// Creates a Nameplate with a child "Text" TextMeshProUGUI and assigns that text to the
        /// plate.
        /// </summary>
        internal static Nameplate Plate(GameObject parent, string name)
        {
            var plate = Get<Nameplate>(parent, name);
            plate.text = Tmp(plate.gameObject, "Text");
            return plate;
        }

        /// <summary>
        /// Nests Viewport under the scroll object and Content under Viewport. Sizes are set only
        /// when contentWidth &gt; 0: the viewport becomes 1920x1080 and the content becomes the
        /// given size. A call that passes only a width therefore leaves the content height at 0.
        /// </summary>
        internal static ScrollRect Scroll(GameObject parent, string name = "ScrollView", float contentWidth = 0, float contentHeight = 0)
        {
            var scroll = Get<ScrollRect>(parent, name);
            scroll.viewport = (RectTransform)Child(scroll.gameObject, "Viewport").transform;
            scroll.content = (RectTransform)Child(scroll.viewport.gameObject, "Content").transform;
            if (contentWidth > 0) (scroll.viewport.sizeDelta, scroll.content.sizeDelta) = (new Vector2(1920, 1080), new Vector2(contentWidth, contentHeight));
            return scroll;
        }

        /// <summary>
        /// Creates a timeline with a fixed duration in seconds and appends the given tracks.
        /// </summary>
        internal static TimelineAsset Timeline(double duration, params TrackAsset[] tracks)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.fixedDuration = duration;
            timeline.tracks.AddRange(tracks);
            return timeline;
        }

        /// <summary>
        /// Adds a CanvasGroup beside the director and disables playOnAwake. Without a timeline it
        /// gets an empty 0.5-second one.
        /// </summary>
        internal static PlayableDirector Director(GameObject parent, string name, TimelineAsset timeline = null)
        {
            var director = Get<PlayableDirector>(parent, name, typeof(CanvasGroup));
            director.playOnAwake = false;
            director.playableAsset = timeline ?? Timeline(0.5);
            return director;
        }

        /// <summary>
        /// Adds an Animator and a CanvasGroup with the tooltip, then creates translated "Title" and
        /// "Body" texts as children.
        /// </summary>
        internal static TooltipControl Tooltip(GameObject parent, string name)
        {
            var tooltip = Get<TooltipControl>(parent, name, typeof(Animator), typeof(CanvasGroup));
            tooltip.TooltipAnimator = tooltip.GetComponent<Animator>();
            tooltip.titleTranslate = Text(tooltip.gameObject, "Title");
            tooltip.bodyTranslate = Text(tooltip.gameObject, "Body");
            return tooltip;
        }

        /// <summary>
        /// Every child gets a RectTransform. SetParent with false keeps local position and scale
        /// instead of preserving world placement. Components are added in the order given.
        /// </summary>
        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            foreach (var component in components) child.AddComponent(component);
            return child;
        }

        /// <summary>
        /// Creates a root without a RectTransform, a "UI" child with a Canvas and CanvasGroup, and
        /// a "GamepadBar" under UI with "Left" and "Right" parents for icons. The bar uses height
        /// 80, 0.2-second animations and the shared gamepad icon template.
        /// </summary>
        internal static T Screen<T>(string name, Transform parent = null) where T : ScreenControl
        {
            var root = new GameObject(name);
            root.transform.SetParent(parent ?? _prefabs, false);
            var ui = Child(root, "UI", typeof(Canvas), typeof(CanvasGroup));
            var screen = root.AddComponent<T>();
            screen.UI = ui.GetComponent<Canvas>();
            screen.UIGroup = ui.GetComponent<CanvasGroup>();
            var bar = Child(ui, "GamepadBar", typeof(LayoutElement), typeof(GamepadLayout));
            var layout = bar.GetComponent<GamepadLayout>();
            layout.barLayoutElement = bar.GetComponent<LayoutElement>();
            layout.layoutHeight = 80;
            layout.animationDuration = 0.2f;
            layout.iconPrefab = _gamepadIcon;
            layout.leftParent = Child(bar, "Left").transform;
            layout.rightParent = Child(bar, "Right").transform;
            screen.gamepadLayout = layout;
            return screen;
        }

        /// <summary>
        /// Icon template under _prefabs: an Image child and a translated TextMeshProUGUI child.
        /// </summary>
        private static GamepadIconControl GamepadIcon()
        {
            var root = new GameObject("GamepadIcon");
            root.transform.SetParent(_prefabs, false);
            var icon = root.AddComponent<GamepadIconControl>();
            icon.icon = Child(root, "Icon", typeof(Image)).GetComponent<Image>();
            icon.translate = Child(root, "Text", typeof(TextMeshProUGUI), typeof(Translate)).GetComponent<Translate>();
            return icon;
        }

        /// <summary>
        /// Adds Button, CanvasGroup and HGButton, plus a child "Text". A persistent click listener
        /// is added only when onClick is not null.
        /// </summary>
        internal static Button Button(GameObject parent, string name, UnityAction onClick = null)
        {
            var button = Child(parent, name, typeof(Button), typeof(CanvasGroup), typeof(HGButton));
            Child(button, "Text", typeof(TextMeshProUGUI));
            if (onClick != null) button.GetComponent<Button>().onClick.AddPersistentListener(onClick);
            return button.GetComponent<Button>();
        }

        /// <summary>
        /// Creates a child holding a TextMeshProUGUI with a Translate component and returns the
        /// Translate.
        /// </summary>
        internal static Translate Text(GameObject parent, string name) =>
            Child(parent, name, typeof(TextMeshProUGUI), typeof(Translate)).GetComponent<Translate>();

        /// <summary>
        /// SplashScreenControl sits on the same object as the SimpleScreenControl that is returned.
        /// Its timeline has a single signal emitter at SplashDuration. A SignalReceiver maps that
        /// signal to a UnityEvent that calls OnSplashScreenFinished, and Hold keeps the timeline on
        /// its last frame after it ends.
        /// </summary>
        private static ScreenControl SplashScreen()
        {
            var screen = Screen<SimpleScreenControl>("SplashScreen");
            var splash = screen.gameObject.AddComponent<SplashScreenControl>();
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var emitter = ScriptableObject.CreateInstance<SignalEmitter>();
            emitter.time = SplashDuration;
            emitter.asset = signal;
            timeline.markers.Add(emitter);
            var director = splash.gameObject.AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.extrapolationMode = DirectorWrapMode.Hold;
            var finished = new UnityEvent();
            finished.AddPersistentListener(splash.OnSplashScreenFinished);
            splash.gameObject.AddComponent<SignalReceiver>().AddReaction(signal, finished);
            return screen;
        }

        /// <summary>
        /// The tip text sits under the screen's UI canvas and draws from the two listed tip ids.
        /// </summary>
        private static LoadingScreenControl LoadingScreen(Transform parent)
        {
            var loading = Screen<LoadingScreenControl>("LoadingScreen", parent);
            loading.tipText = Child(loading.UI.gameObject, "Tip", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            loading.tipIds = new[] { "ui.loading.labels.tip_1", "ui.loading.labels.tip_2" };
            return loading;
        }

        /// <summary>
        /// The dialog root is placed under _prefabs and is dismissible, with a primary button.
        /// MessageDialogControl additionally gets a close button wired to Dismiss, a title
        /// nameplate with text, a message text, and the root itself as content.
        /// </summary>
        internal static T Dialog<T>(string name) where T : DialogControl
        {
            var root = new GameObject(name, typeof(RectTransform));
            root.transform.SetParent(_prefabs, false);
            var dialog = root.AddComponent<T>();
            dialog.dismissible = true;
            dialog.primaryBtn = Button(root, "PrimaryButton").GetComponent<HGButton>();
            if (dialog is MessageDialogControl message)
            {
                message.closeBtn = Button(root, "CloseButton", message.Dismiss);
                message.titleNameplate = Child(root, "Title", typeof(Nameplate)).GetComponent<Nameplate>();
                message.titleNameplate.text = Child(message.titleNameplate.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                message.messageTranslate = Text(root, "Message");
                message.content = (RectTransform)root.transform;
            }
            return dialog;
        }

        /// <summary>
        /// Each call builds a separate dialog instance. The main menu and the pause menu each get
        /// their own, with the primary button calling ExitToSystem.
        /// </summary>
        private static MessageDialogControl ExitConfirmation()
        {
            var dialog = Dialog<MessageDialogControl>("ExitConfirmationDialog");
            dialog.titleNameplate.translationId = "ui.main_menu.dialogs.exit_title";
            dialog.messageTranslate.id = "ui.main_menu.dialogs.exit_message";
            dialog.primaryBtn.textId = "ui.main_menu.dialogs.exit_confirm";
            dialog.primaryBtn.GetComponent<Button>().onClick.AddPersistentListener(dialog.ExitToSystem);
            return dialog;
        }

        /// <summary>
        /// Play toggles the profile slots, which start hidden. For each index, an empty slot starts
        /// a new game and a save slot continues or deletes. For example, index 1 gives EmptySlot1
        /// calling StartGame(1), SaveSlot1 calling ContinueGame(1), and its Delete button calling
        /// DeleteSlot(1).
        /// </summary>
        private static MainMenuControl MainMenu()
        {
            var menu = Screen<MainMenuControl>("MainMenu");
            var view = menu.gameObject.AddComponent<MainMenuView>();
            var ui = menu.UI.gameObject;
            menu.menuButtonsGroup = Child(ui, "MenuButtons");
            view.startBtn = Button(menu.menuButtonsGroup, "Play");
            // The listener is stored with the bound argument true, so every click passes true to
            // ToggleProfileSlots.
            view.startBtn.onClick.AddPersistentListener(menu.ToggleProfileSlots, true);
            Button(menu.menuButtonsGroup, "Settings", menu.Settings).GetComponent<HGButton>().textId = "ui.main_menu.buttons.settings";
            Button(menu.menuButtonsGroup, "Credits", menu.OpenCredits);
            view.exitBtn = Button(menu.menuButtonsGroup, "Exit", menu.ExitGame);
            view.exitBtn.GetComponent<HGButton>().textId = "ui.main_menu.buttons.exit";
            menu.profileSlotsGroup = Child(ui, "ProfileSlots");
            menu.profileSlotsGroup.SetActive(false);
            menu.profileSlotsList = new MainMenuControl.ProfileSlot[SaveSlots];
            for (var i = 0; i < SaveSlots; i++)
            {
                var empty = ProfileSlot(menu.profileSlotsGroup, "EmptySlot" + i, i);
                empty.GetComponent<Button>().onClick.AddPersistentListener(menu.StartGame, i);
                var save = ProfileSlot(menu.profileSlotsGroup, "SaveSlot" + i, i);
                save.GetComponent<Button>().onClick.AddPersistentListener(menu.ContinueGame, i);
                save.deleteButton = Button(save.gameObject, "Delete");
                save.deleteButton.onClick.AddPersistentListener(menu.DeleteSlot, i);
                save.locationTranslate = Text(save.gameObject, "Location");
                menu.profileSlotsList[i] = new MainMenuControl.ProfileSlot { empty = empty, save = save };
            }
            menu.exitConfirmationPrefab = ExitConfirmation();
            menu.deleteSlotModalPrefab = Dialog<MessageDialogControl>("DeleteSlotDialog");
            menu.creditsScreen = Screen<SimpleScreenControl>("Credits");
            return menu;
        }

        /// <summary>
        /// Creates a button object carrying a MainMenuProfileSlot and records the slot's index on
        /// it.
        /// </summary>
        private static MainMenuProfileSlot ProfileSlot(GameObject parent, string name, int index)
        {
            var slot = Child(parent, name, typeof(Button), typeof(MainMenuProfileSlot)).GetComponent<MainMenuProfileSlot>();
            slot.index = index;
            return slot;
        }

        /// <summary>
        /// The reset and skip buttons are kept as GameObjects so the pause menu can show or hide
        /// them. Resume and the two exit buttons are only wired to their handlers.
        /// </summary>
        private static PauseMenuControl PauseMenu()
        {
            var pause = Screen<PauseMenuControl>("PauseMenu");
            var ui = pause.UI.gameObject;
            Button(ui, "Resume", pause.Resume);
            pause.resetIntermissionBtn = Button(ui, "ResetIntermission", pause.ResetIntermission).gameObject;
            pause.resetHeistBtn = Button(ui, "ResetHeist", pause.ResetHeist).gameObject;
            pause.resetHeistCheckpointBtn = Button(ui, "ResetHeistCheckpoint", pause.ResetHeistCheckpoint).gameObject;
            pause.skipCutsceneBtn = Button(ui, "SkipCutscene", pause.SkipCutscene).gameObject;
            Button(ui, "ExitToMenu", pause.ExitToMenu);
            Button(ui, "ExitToSystem", pause.ExitToSystem);
            pause.exitConfirmationPrefab = ExitConfirmation();
            return pause;
        }

        /// <summary>
        /// Creates three tabs. Each tag gets a content object under UI and a tab object with the
        /// same name and an Animator under "Tabs", and the TabItem pairs the two.
        /// </summary>
        private static SettingsMenuControl SettingsMenu()
        {
            var settings = Screen<SettingsMenuControl>("SettingsMenu");
            var ui = settings.UI.gameObject;
            var tabs = Child(ui, "Tabs", typeof(TabController)).GetComponent<TabController>();
            tabs.tabs = new List<TabController.TabItem>();
            var content = new Dictionary<string, GameObject>();
            foreach (var tag in new[] { "graphics", "audio", "game" })
            {
                content[tag] = Child(ui, tag);
                tabs.tabs.Add(new TabController.TabItem
                {
                    tabTag = tag,
                    tabAnimator = Child(tabs.gameObject, tag, typeof(Animator)).GetComponent<Animator>(),
                    tabContent = (RectTransform)content[tag].transform
                });
            }
            settings.tabController = tabs;
            // Widgets are looked up by tag through the content dictionary, so each tag used here
            // must appear in the loop above.
            settings.resolutionsDropdown = Dropdown(content["graphics"], "Resolution");
            settings.windowModeDropdown = Dropdown(content["graphics"], "WindowMode");
            settings.antialiasingDropdown = Dropdown(content["graphics"], "Antialiasing");
            settings.screenVSyncToggle = Toggle(content["graphics"], "VSync", settings.VSyncChanged);
            settings.audioVolumeMasterSlider = Slider(content["audio"], "Master", settings.VolumeMasterChanged);
            settings.audioVolumeMusicSlider = Slider(content["audio"], "Music", settings.VolumeMusicChanged);
            settings.audioVolumeSfxlider = Slider(content["audio"], "Sfx", settings.VolumeSfxChanged);
            settings.audioVolumeUiSlider = Slider(content["audio"], "Ui", settings.VolumeUiChanged);
            settings.audioVolumeVoiceoverSlider = Slider(content["audio"], "Voiceover", settings.VolumeVoiceoverChanged);
            settings.subtitles = Toggle(content["audio"], "Subtitles", settings.SubtitlesChanged);
            settings.languageDropdown = Dropdown(content["game"], "Language");
            // Fills the dropdown with two fixed options in this order.
            settings.languageDropdown.options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData("English"), new TMP_Dropdown.OptionData("Čeština") };
            settings.gameCameraShakeToggle = Toggle(content["game"], "CameraShake", settings.CameraShakeChanged);
            settings.gameCameraMovementToggle = Toggle(content["game"], "CameraMovement", settings.CameraMovementChanged);
            settings.autoadvanceDialoguesToggle = Toggle(content["game"], "AutoadvanceDialogues", settings.AutoadvanceDialoguesChanged);
            // Range 0 to 100 and no listener, unlike the volume sliders, which keep the default
            // maximum of 1.
            settings.scrollSensitivitySlider = Slider(content["game"], "ScrollSensitivity", null, 100);
            settings.backButton = Button(ui, "Back", settings.Dismiss);
            return settings;
        }

        private static TMP_Dropdown Dropdown(GameObject parent, string name) =>
            Child(parent, name, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();

        /// <summary>
        /// The listener is added unconditionally, so onValueChanged must not be null.
        /// </summary>
        private static Toggle Toggle(GameObject parent, string name, UnityAction<bool> onValueChanged)
        {
            var toggle = Child(parent, name, typeof(Toggle)).GetComponent<Toggle>();
            toggle.onValueChanged.AddPersistentListener(onValueChanged);
            return toggle;
        }

        /// <summary>
        /// Sets maxValue, then adds the listener only when one is given.
        /// </summary>
        private static Slider Slider(GameObject parent, string name, UnityAction<float> onValueChanged, float maxValue = 1)
        {
            var slider = Child(parent, name, typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = maxValue;
            if (onValueChanged != null) slider.onValueChanged.AddPersistentListener(onValueChanged);
            return slider;
        }
    }
}
