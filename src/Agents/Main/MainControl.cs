/*
 * Runs the game's top-level flow: configuration, save slots, screen changes, helper overlays,
 * loading screens, asset preloading, music, cursors and saving. Awake loads config and saves,
 * builds a state machine whose entry actions request screen changes, and commits a "main" asset
 * batch; the splash screen and that batch must both finish before the first screen opens. A screen
 * change fades an overlay to black, closes the current screen and its helpers, then a fade-in
 * coroutine instantiates the already-loaded addressable prefab and fades back. Loading screens are
 * counted by initiator strings and kept up for a minimum time, while asset batches live in
 * _asyncLoaders under prefixed ids. Saving serializes on the calling thread and writes the file on
 * a background thread while a saving screen shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Agents.Common.Utils;
using Agents.MainMenu;
using Agents.PauseMenu;
using Agents.SettingsMenu;
using Agents.UI.ScreenHelpers;
using Cards;
using Combat;
using FMOD.Studio;
using FMODUnity;
using AlvoNia;
using AlvoNia.ScriptableObjects.Gamepad;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Input;
using Logic.Graph;
using Sentry;
using Stateless;
using Unity.Services.Core.Environments;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VisualMockup;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;


namespace Agents.Main
{
    public class MainControl : CALRIVAN.Generics.Control
    {
        /// <summary>
        /// Passed to SerializationManager to choose how progress is serialized and where save files
        /// are read and written.
        /// </summary>
        public enum Environment
        {
            Development,
            Production,
            Playtest,
            Demo
        }

        /// <summary>
        /// Copied into a new progress by StartGame only when that progress has not been started
        /// yet.
        /// </summary>
        public List<CharacterState> initialCharacterStates = new();
        public Logic.Heist.IntermissionRegistry intermissionRegistry;
        /// <summary>
        /// Intermission that StartGame hands to currentProgress.StartProgress together with
        /// intermissionRegistry.
        /// </summary>
        public string initIntermissionId;
        public Logic.Heist.HeistRegistry heistRegistry;
        public Logic.Heist.CyberwareRegistry cyberwareRegistry;
        public Logic.Heist.MarketStateRegistry marketStateRegistry;
        public Logic.Heist.CharacterStateRegistry characterStateRegistry;

        /// <summary>
        /// Wraps _config; its screenChangeEvent drives camera and screen resolution updates, and
        /// Update calls ProcessScreenSetup on it each frame.
        /// </summary>
        public Config Configuration;
        private ConfigData _config;

        public bool saveSlotsLoaded;
        /// <summary>
        /// The array length set on the component decides how many slots LoadSaves reads, one per
        /// index from 0.
        /// </summary>
        public SaveData[] saveSlots;
        /// <summary>
        /// Dereferenced by most state entries and helpers; ExitToMainMenu sets it to null once the
        /// old screen has closed.
        /// </summary>
        public SaveData currentProgress;

        public ScreenControl savingScreen;
        /// <summary>
        /// Holds the running Saving coroutine so a new SaveProgress call can stop it before
        /// starting another.
        /// </summary>
        private Coroutine savingCoroutine;

        /// <summary>
        /// Loaded by the Awake batch; GetDeckDefinition reads the loaded Asset of these references
        /// directly.
        /// </summary>
        public GenericDictionary<string, AssetReferenceT<DeckDefinition>> defaultDeckRefs;
        public DialogScreenHelper dialogScreenHelperPrefab;
        public SettingsMenuControl settingsMenuControlPrefab;

        /// <summary>
        /// Instance shown during loading; ResolveCurrentLoadingScreen creates it and
        /// ScreenChangeFadeIn destroys it and sets it to null.
        /// </summary>
        public LoadingScreenControl loadingScreenControl;
        /// <summary>
        /// Fallback used when neither the current intermission nor the active heist supplies its
        /// own loading screen prefab.
        /// </summary>
        public LoadingScreenControl defaultLoadingScreenControlPrefab;

        public PauseMenuControl pauseMenuControl;
        public Environment env;
        public bool achievementTracking;
        public bool development;
        public bool haxMode;
        public bool devSaveLoading;
        public bool steam;
        public Camera mainCamera;
        private static readonly Vector3 initMainCameraPosition = new(0, 0, -10);

        /// <summary>
        /// Every entry is added to the Awake batch; "MainMenu" and "Masterplan" are looked up by
        /// key here.
        /// </summary>
        public GenericDictionary<string, AssetReference> screenMap;
        public List<AssetReference> sounds;

        public string currentAudioEventName;
        /// <summary>
        /// Music instance owned by SetCurrentMusic and paired with currentAudioEventName.
        /// </summary>
        public EventInstance currentAudioEventInstance;

        /// <summary>
        /// State the machine is created in; Stateless does not run the entry action of the initial
        /// state, so the first screen comes from AwakeLoadingCompleted.
        /// </summary>
        [SerializeField] private State initialState = State.MainMenu;
        private SteamHandler _steamHandler = new();
        public List<ScreenControl> activeScreenHelpers = new();
        /// <summary>
        /// Asset batches keyed by id ("main", "INTERMISSION::id", "HEIST::id",
        /// "HEIST-EVENT::name"); a present key makes the preload methods skip loading and the
        /// unload methods release it.
        /// </summary>
        private Dictionary<string, AsyncLoader> _asyncLoaders = new();
        /// <summary>
        /// This flag and the next are set by the splash and the Awake batch in either order;
        /// OnInitFinished continues only when both are true.
        /// </summary>
        private bool _awakeSplashFinished;
        private bool _awakeLoadingFinished;
        public ScreenControl splashScreen;
        public ScreenControl activeScreen;
        public Canvas overlayCanvas;
        public Image overlayImage;
        /// <summary>
        /// One-shot action run at the end of CloseActiveScreen and then cleared.
        /// </summary>
        private Action _screenUnloadedCallback;
        /// <summary>
        /// One-shot callback given the newly instantiated screen before it is initialized, then
        /// cleared.
        /// </summary>
        private ScreenLoadedCallback _screenLoadedCallback;
        /// <summary>
        /// _screenAssetToOpen is set before OpenActiveScreen; the fade-in moves it here and clears
        /// it, so this keeps the last opened screen's reference.
        /// </summary>
        private AssetReference _screenAssetReference;
        private AssetReference _screenAssetToOpen;
        /// <summary>
        /// True once the active screen is paused and a fade-out has started, whether from
        /// ScreenChange or ShowLoadingScreen; a later ScreenChange then opens its screen directly
        /// instead of fading out again.
        /// </summary>
        private bool _screenChangeInitiated;
        /// <summary>
        /// True from OpenActiveScreen until the new screen is instantiated; a second ScreenChange
        /// or OpenActiveScreen in that window throws.
        /// </summary>
        private bool _screenChangeSet;

        /// <summary>
        /// Guards the close-and-continue step at the end of ScreenChangeFadeOut.
        /// </summary>
        private readonly object _loadingLock = new();
        /// <summary>
        /// Seconds the loading screen stays up; shown at 12:00:00 with the default 2, the fade-in
        /// waits until 12:00:02 even if loading ended sooner.
        /// </summary>
        public float loadingScreenMinDuration = 2;
        private DateTime _loadingScreenInitiatedAt = DateTime.MinValue;
        private bool _loadingScreen;
        private bool _loadingScreenCanHide;
        /// <summary>
        /// Active initiators; duplicates are allowed and HideLoadingScreen removes one occurrence
        /// at a time.
        /// </summary>
        private List<string> _loadingScreenInitiators = new();
        /// <summary>
        /// When false, ScreenChangeFadeIn skips waiting for the loading screen's minimum time and
        /// release.
        /// </summary>
        private bool _loadingScreenVisible;

        /// <summary>
        /// Wrapper whose event lets callers of ScreenChange receive the new screen before it is
        /// opened and resumed.
        /// </summary>
        public class ScreenLoadedCallback
        {
            public delegate void ScreenLoadedEvent(ScreenControl screen);

            public event ScreenLoadedEvent callback;

            public void Invoke(ScreenControl screenControl)
            {
                callback?.Invoke(screenControl);
            }
        }

        private void InitSteam()
        {
            if (!steam) return;
            _steamHandler.Init();
        }

        /// <summary>
        /// async void, so Awake continues without waiting for service initialization; only
        /// consent-check exceptions are caught and logged.
        /// </summary>
        private async void InitAnalytics()
        {
            try
            {
                var options = new Unity.Services.Core.InitializationOptions();
                options.SetEnvironmentName("demo");
                await Unity.Services.Core.UnityServices.InitializeAsync(options);
            }
            catch (Unity.Services.Analytics.ConsentCheckException e)
            {
                Debug.LogError(e.Message);
            }
        }

        public static readonly string ScreenDictionaryKey = "screen";

        [Serializable]
        public struct CursorStyle
        {
            public Sprite image;
            public Vector2 pivot;
        }

        [Serializable]
        public enum CursorType
        {
            Default,
            PlayerTargetingInactive,
            PlayerTargetingActive,
            Hidden
        }

        /// <summary>
        /// Cursor sprite and pivot looked up by type whenever the virtual cursor is created or
        /// changed.
        /// </summary>
        public GenericDictionary<CursorType, CursorStyle> cursors;

        private bool _loadingNewScreen;

        [SerializeField]
        private PlayerInput _mainPlayerInput;
        private InputManager _inputManager;
        private VirtualCursor _virtualCursor;

        #region FSM

        /// <summary>
        /// Each state's number equals the number of the trigger that enters it (Hub 2 with GoToHub
        /// 2, Masterplan 7 with GoToMasterplan 7).
        /// </summary>
        private enum State
        {
            None,
            MainMenu,
            Hub,
            WorldMap,
            Masterplan = 7,
            Heist = 9,
            Event,
            Screen
        }

        public enum Trigger
        {
            GoToMainMenu = 1,
            GoToHub,
            GoToWorldMap,
            GoToMasterplan = 7,
            GoToHeist = 9,
            GoToEvent,
            GoToScreen
        }

        private StateMachine<State, Trigger> _machine;

        /// <summary>
        /// Builds the allowed transitions; firing a trigger a state does not permit makes Stateless
        /// throw. Masterplan can only be reached from Screen and only leaves to Hub or MainMenu,
        /// and Heist has no reentry.
        /// </summary>
        private void InitMachine()
        {
            _machine = new StateMachine<State, Trigger>(initialState);
            _machine
                .Configure(State.MainMenu)
                .OnEntry(EntryMainMenu)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToHeist, State.Heist)
                .Permit(Trigger.GoToWorldMap, State.WorldMap)
                .Permit(Trigger.GoToScreen, State.Screen)
                .Permit(Trigger.GoToEvent, State.Event);
            _machine
                .Configure(State.Hub)
                .OnEntry(EntryHub)
                .Permit(Trigger.GoToHeist, State.Heist)
                .Permit(Trigger.GoToWorldMap, State.WorldMap)
                .Permit(Trigger.GoToEvent, State.Event)
                .Permit(Trigger.GoToMainMenu, State.MainMenu)
                .Permit(Trigger.GoToScreen, State.Screen)
                .PermitReentry(Trigger.GoToHub);
            _machine
                .Configure(State.WorldMap)
                .OnEntry(EntryWorldMap)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToHeist, State.Heist)
                .Permit(Trigger.GoToEvent, State.Event)
                .Permit(Trigger.GoToMainMenu, State.MainMenu)
                .Permit(Trigger.GoToScreen, State.Screen)
                .PermitReentry(Trigger.GoToWorldMap);
            _machine
                .Configure(State.Masterplan)
                .OnEntry(EntryMasterplan)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToMainMenu, State.MainMenu);
            _machine
                .Configure(State.Screen)
                .OnEntry(EntryScreen)
                .Permit(Trigger.GoToEvent, State.Event)
                .Permit(Trigger.GoToMainMenu, State.MainMenu)
                .Permit(Trigger.GoToHeist, State.Heist)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToWorldMap, State.WorldMap)
                .Permit(Trigger.GoToMasterplan, State.Masterplan)
                .PermitReentry(Trigger.GoToScreen);
            // Event has no entry action; StartIntermissionEvent performs its screen change after
            // firing the trigger.
            _machine
                .Configure(State.Event)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToWorldMap, State.WorldMap)
                .Permit(Trigger.GoToMainMenu, State.MainMenu)
                .Permit(Trigger.GoToHeist, State.Heist)
                .Permit(Trigger.GoToScreen, State.Screen)
                .PermitReentry(Trigger.GoToEvent);
            // Heist entry only records a breadcrumb; the heist screen is opened by EnterActiveNode
            // or FailActiveNode.
            _machine
                .Configure(State.Heist)
                .OnEntry(EntryHeist)
                .Permit(Trigger.GoToHub, State.Hub)
                .Permit(Trigger.GoToWorldMap, State.WorldMap)
                .Permit(Trigger.GoToEvent, State.Event)
                .Permit(Trigger.GoToScreen, State.Screen)
                .Permit(Trigger.GoToMainMenu, State.MainMenu);
        }

        private void EntryMainMenu()
        {
            SentrySdk.AddBreadcrumb("Open Main menu", "main-state");
            ScreenChange(screenMap["MainMenu"]);
        }

        /// <summary>
        /// An empty or null hubScreenId falls back to "Hub", which is looked up in the current
        /// intermission's references.
        /// </summary>
        public void EntryHub()
        {
            SentrySdk.AddBreadcrumb("Open Hub", "main-state");
            var key = currentProgress.hubScreenId;
            if (key is not { Length: > 0 }) key = "Hub";
            ScreenChange(currentProgress.currentIntermissionDefinition.references[key]);
        }

        private void EntryWorldMap()
        {
            SentrySdk.AddBreadcrumb("Open World Map", "main-state");
            var key = currentProgress.worldMapScreenId;
            // Same fallback as the hub: an empty worldMapScreenId opens the "WorldMap" reference.
            if (key is not { Length: > 0 }) key = "WorldMap";
            ScreenChange(currentProgress.currentIntermissionDefinition.references[key]);
        }

        private void EntryMasterplan()
        {
            SentrySdk.AddBreadcrumb("Open Masterplan", "main-state");
            ScreenChange(screenMap["Masterplan"]);
        }

        private void EntryScreen()
        {
            SentrySdk.AddBreadcrumb("Open Screen", "main-state");
            // customScreenId must be set to a key of the current intermission's references before
            // GoToScreen is fired.
            var screen = currentProgress.currentIntermissionDefinition.references[currentProgress.customScreenId];
            ScreenChange(screen);
        }

        private void EntryHeist()
        {
            // Requires an active heist, since the id is read from the definition returned here.
            SentrySdk.AddBreadcrumb($"Open Heist {GetCurrentHeistDefinition().heistId}", "main-state");
        }

        #endregion

        /// <summary>
        /// Order matters: config and saves load before the machine and controls, and the batch is
        /// registered in _asyncLoaders before Commit so its completion finds it. In development the
        /// scene already holds activeScreen and the splash is treated as finished at once.
        /// </summary>
        public void Awake()
        {
            base.Awake();
            // Every screen prefab, common sound and default deck is added to this batch;
            // OnAwakeLoadingFinished runs when it completes.
            var batch = new AsyncLoader("main", OnAwakeLoadingFinished);
            LoadConfiguration();
            LoadSaves();
            InitMachine();
            InitSteam();
            InitAnalytics();
            InitControls();
            InitScreens(batch);
            InitAudio(batch);
            InitDecks(batch);
            _uiInputModule = GetComponent<InputSystemUIInputModule>();
            _inputManager = GetComponent<InputManager>();
            _virtualCursor = GetComponent<VirtualCursor>();
            _currentCursorType = CursorType.Default;
            if (development)
            {
                _virtualCursor.InitCursor(activeScreen.UI, cursors[CursorType.Default]);
                // Development runs may start inside an intermission, so its definition and graph
                // are restored from the saved id here.
                if (currentProgress.currentIntermissionId is { Length: > 0 })
                {
                    currentProgress.currentIntermissionDefinition =
                        intermissionRegistry.ById(currentProgress.currentIntermissionId);
                    currentProgress.currentIntermissionGraph = GraphData.Load(
                        currentProgress.currentIntermissionDefinition.intermissionGraph,
                        MainControl
                    );
                }
            }

            // Both flags are reset here, after the development block, so only the development
            // branch below can mark the splash finished during Awake.
            _awakeLoadingFinished = false;
            _awakeSplashFinished = false;
            if (development)
            {
                _awakeSplashFinished = true;
                OnInitFinished();
            }

            // Hidden overlay starts fully opaque black, ready for the first fade.
            overlayCanvas.gameObject.SetActive(false);
            overlayImage.color = new Color(0, 0, 0, 1);
            _asyncLoaders.Add(batch.id, batch);
            batch.Commit();
        }

        /// <summary>
        /// Called from OnEnable, which Unity runs after Awake, whenever the splash has not
        /// finished; the splash becomes activeScreen and is opened and resumed directly.
        /// </summary>
        private void AwakeScreenLoad()
        {
            var instantiateScreen = Instantiate(splashScreen);
            activeScreen = instantiateScreen.GetComponent<ScreenControl>();
            _virtualCursor.InitCursor(activeScreen.UI, cursors[CursorType.Default]);
            activeScreen.OnOpen();
            activeScreen.OnResume();
        }

        /// <summary>
        /// Pauses and closes the splash, then lets OnInitFinished decide whether loading is still
        /// pending.
        /// </summary>
        public void OnSplashScreenFinished()
        {
            lock (this)
            {
                _awakeSplashFinished = true;
                activeScreen.OnPause();
                CloseActiveScreen();
                OnInitFinished();
            }
        }

        public void OnAwakeLoadingFinished()
        {
            lock (this)
            {
                _awakeLoadingFinished = true;
                OnInitFinished();
            }
        }

        /// <summary>
        /// Runs once per finished signal; only the second one continues. If the splash ends first,
        /// the scene's loading screen is shown with its flags set directly and the later batch
        /// completion calls AwakeLoadingCompleted.
        /// </summary>
        public void OnInitFinished()
        {
            if (!_awakeSplashFinished) return;
            if (!_awakeLoadingFinished)
            {
                // Set directly, without ShowLoadingScreen, because the splash is already closed
                // and no fade-out or initiator is needed.
                _loadingScreen = true;
                _loadingScreenCanHide = false;
                _loadingScreenInitiatedAt = DateTime.Now;
                _loadingScreenVisible = true;
                loadingScreenControl.gameObject.SetActive(true);
                return;
            }

            AwakeLoadingCompleted();
        }

        private void OnEnable()
        {
            _steamHandler.OnEnable();
            if (!_awakeSplashFinished)
            {
                AwakeScreenLoad();
            }
        }

        /// <summary>
        /// Normal path: the splash is gone, so the main menu opens through OpenActiveScreen,
        /// bypassing the machine, which already sits in initialState. HideLoadingScreen("init")
        /// finds no initiators, so it only allows hiding. Development path: scene screens preload
        /// their own assets and are initialized when that finishes.
        /// </summary>
        private void AwakeLoadingCompleted()
        {
            Resources.UnloadUnusedAssets();
            Configuration.InitAudio();
            if (activeScreen == null)
            {
                _screenAssetToOpen = screenMap["MainMenu"];
                OpenActiveScreen();
                HideLoadingScreen("init");
            }
            else
            {
                if (activeScreen)
                {
                    activeScreen.DebugPreload(() =>
                    {
                        HideLoadingScreen("init");
                        loadingScreenControl.gameObject.SetActive(false);
                        _loadingScreen = false;
                        InitializeNewScreen(activeScreen);
                    });
                }

                if (activeScreenHelpers.Count > 0)
                {
                    foreach (var activeScreenHelper in activeScreenHelpers)
                    {
                        activeScreenHelper.DebugPreload(() =>
                        {
                            InitializeNewScreen(activeScreenHelper);
                            HideLoadingScreen("init");
                        });
                    }
                }
            }

            // Pause and cancel handlers are bound only here, so neither works during the splash or
            // initial loading.
            InputActions().FindAction("UI/Cancel").performed += KeyboardPauseMenu;
            InputActions().FindAction("UI/Pause").performed += OpenPauseMenu;
        }

        private void InitScreens(AsyncLoader batch)
        {
            foreach (var reference in screenMap)
            {
                batch.AddReference<GameObject>(reference.Value);
            }
        }

        private void InitAudio(AsyncLoader batch)
        {
            batch.AddSounds(sounds);
        }

        private void InitDecks(AsyncLoader batch)
        {
            batch.AddReferences<DeckDefinition>(defaultDeckRefs.Values);
        }

        private void Start()
        {
            Configuration.InitStart();
        }

        /// <summary>
        /// Cancel opens the pause menu only when the keyboard scheme is used, the key went down
        /// this frame, the top screen is resumed, the base is not the main menu, no pause menu is
        /// open and the top screen does not claim Escape.
        /// </summary>
        private void KeyboardPauseMenu(InputAction.CallbackContext callbackContext)
        {
            if (IsGamepadOn()) return;
            if (!callbackContext.action.WasPressedThisFrame()) return;
            var screen = ActiveScreenControl();
            if (screen == null) return;
            if (screen.state != ScreenControl.State.Resumed) return;
            if (activeScreen is MainMenuControl) return;
            if (activeScreenHelpers.Any(helper => helper is PauseMenuControl)) return;
            if (screen.OverrideEscape) return;
            // Resets the action before opening the menu so the same press is not handled again.
            callbackContext.action.Reset();
            SetHelperScreen(pauseMenuControl);
        }

        private void OpenPauseMenu(InputAction.CallbackContext callbackContext)
        {
            OpenPauseMenu();
        }

        /// <summary>
        /// Same guards as the keyboard path except for the scheme, press and OverrideEscape checks.
        /// </summary>
        public void OpenPauseMenu()
        {
            var screen = ActiveScreenControl();
            if (screen == null) return;
            if (screen.state != ScreenControl.State.Resumed) return;
            if (activeScreen is MainMenuControl) return;
            if (activeScreenHelpers.Any(helper => helper is PauseMenuControl)) return;
            SetHelperScreen(pauseMenuControl);
        }

        private void OnDisable()
        {
            if (activeScreen != null) activeScreen.gameObject.SetActive(false);
            foreach (var activeScreenHelper in activeScreenHelpers)
            {
                if (activeScreenHelper != null) activeScreenHelper.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Ctrl+Shift+Q in development toggles every DevTools object, inactive ones included;
        /// Shift+A opens the folder holding the console log.
        /// </summary>
        private void Update()
        {
            if (Configuration != null)
                Configuration.ProcessScreenSetup();
            if (Keyboard.current != null)
            {
                var shift = Keyboard.current.shiftKey.isPressed;
                var ctrl = Keyboard.current.ctrlKey.isPressed;
                var cPressed = Keyboard.current.qKey.wasPressedThisFrame;
                var aPressed = Keyboard.current.aKey.wasPressedThisFrame;
                if (MainControl.development && shift && ctrl && cPressed)
                {
                    var rootObjects = new List<GameObject>();
                    SceneManager.GetActiveScene().GetRootGameObjects(rootObjects);
                    foreach (var root in rootObjects)
                    {
                        var tools = root.GetComponentsInChildren<DevTools>(true);
                        foreach (var tool in tools)
                        {
                            tool.gameObject.SetActive(!tool.gameObject.activeSelf);
                        }
                    }
                }

                if (shift && aPressed)
                {
                    Application.OpenURL(Path.GetDirectoryName(Application.consoleLogPath));
                }
            }

            _steamHandler.OnUpdate();
        }

        /// <summary>
        /// Characters are seeded only on the first start, and started is set before StartProgress
        /// so later calls skip seeding.
        /// </summary>
        public void StartGame()
        {
            SentrySdk.AddBreadcrumb("Start game", "main-state");
            Unity.Services.Analytics.AnalyticsService.Instance.CustomData("playStart",
                new Dictionary<string, object>());
            if (!currentProgress.started)
            {
                foreach (var initialCharacterState in initialCharacterStates)
                {
                    currentProgress.SetCharacter(
                        initialCharacterState.id,
                        initialCharacterState
                    );
                }
            }

            currentProgress.started = true;
            currentProgress.StartProgress(this, initIntermissionId, intermissionRegistry);
        }

        public void ExitToSystem()
        {
            SentrySdk.AddBreadcrumb("Exit to system", "main-state");
            Application.Quit();
        }

        /// <summary>
        /// Serializes now, so the snapshot reflects this moment; an earlier Saving coroutine is
        /// stopped so only the newest one controls the saving screen.
        /// </summary>
        public void SaveProgress()
        {
            lock (this)
            {
                var content = SerializationManager.Serialize(env, currentProgress);
                if (savingCoroutine != null)
                {
                    StopCoroutine(savingCoroutine);
                }

                var path = SerializationManager.SaveDataPath(env, currentProgress.slot);
                savingCoroutine = StartCoroutine(Saving(env, currentProgress.slot, content, path));
            }
        }

        /// <summary>
        /// The screen-change handler is attached before InitAwake, so a change raised during
        /// initialization already reaches the camera and open screens.
        /// </summary>
        public void LoadConfiguration()
        {
            _config = SerializationManager.LoadConfigData();
            Configuration = new Config
            {
                data = _config
            };
            Configuration.screenChangeEvent += () =>
            {
                // Camera viewport and orthographic size follow the config, then each open screen
                // and helper adapts to the new resolution.
                mainCamera.rect = Configuration.screenRect;
                mainCamera.orthographicSize = Configuration.ortoSize;
                if (activeScreen != null)
                    activeScreen.ResolutionModifier();
                foreach (var helper in activeScreenHelpers)
                {
                    helper.ResolutionModifier();
                }
            };
            Configuration.InitAwake(this);
        }

        public void LoadSaves()
        {
            // Fills every slot index with whatever SerializationManager loads from that slot's
            // path.
            for (var i = 0; i < saveSlots.Length; i++)
            {
                var savePath = SerializationManager.SaveDataPath(env, i);
                saveSlots[i] = SerializationManager.LoadSaveData(env, i, savePath);
            }
        }

        /// <summary>
        /// Marks the heist and its node active, builds a fresh heist progress, then adds one team
        /// state per HeistInit node, starting on that node with the heist's team definition for
        /// node.team. initRun false skips the initial run; progress is saved in both cases.
        /// </summary>
        public void SetCurrentHeist(Logic.Heist.HeistDefinition heistDefinition, bool initRun = true)
        {
            SetProgressState($"NODE::{heistDefinition.heistId}", "active");
            SetProgressState($"HEIST::{heistDefinition.heistId}", "active");
            currentProgress.InitHeist(heistDefinition, this);
            var nodes = currentProgress.heistProgress.heistGraph;
            var teamStates = MainControl.HeistProgress().teamStates;
            foreach (var node in nodes.Nodes.OfType<Logic.Graph.Nodes.Map.HeistInit>())
            {
                var state = new HeistTeamState
                {
                    lastNodeId = node.id,
                    lastDataNode = node,
                    positionNodeId = node.id,
                    teamType = node.team,
                    teamDefinition = heistDefinition.teams[node.team]
                };
                teamStates.Add(state);
            }

            if (initRun)
                HeistProgress().StartInitialRun(this);
            SaveProgress();
        }

        public SaveData GlobalProgress()
        {
            return currentProgress;
        }

        public HeistProgress HeistProgress()
        {
            return currentProgress.heistProgress;
        }

        public RunProgress RunProgress()
        {
            return currentProgress.heistProgress.runProgress;
        }

        public Progress CurrentProgressScope()
        {
            return currentProgress.CurrentProgressScope();
        }

        /// <summary>
        /// Returns null when no heist is active; otherwise the registry entry for the progress's
        /// heist id.
        /// </summary>
        public Logic.Heist.HeistDefinition GetCurrentHeistDefinition()
        {
            if (!currentProgress.activeHeist)
                return null;
            var heistId = currentProgress.heistProgress.heistId;
            return heistRegistry.heists[heistId];
        }

        /// <summary>
        /// Marks a change as started and pauses the base screen and all helpers.
        /// </summary>
        private void InitScreenChange()
        {
            _screenChangeInitiated = true;
            PauseActiveScreen();
        }

        /// <summary>
        /// If a change is already under way (for example a loading screen's fade-out), the target
        /// is set and opened at once; otherwise the screen is paused and the fade-out runs the same
        /// callback after closing it. Calling again after a target is set and before it is
        /// instantiated throws.
        /// </summary>
        public void ScreenChange(AssetReference sceneReference, ScreenLoadedCallback screenLoadedCallback = null)
        {
            SentrySdk.AddBreadcrumb(
                $"Screen change {sceneReference.OperationHandle.DebugName}",
                "screen"
            );
            lock (this)
            {
                if (_screenChangeSet)
                {
                    throw new Exception("Wrong screen change order");
                }

                var cb = new Animation.Callback((() =>
                {
                    _screenAssetToOpen = sceneReference;
                    _screenLoadedCallback = screenLoadedCallback;
                    OpenActiveScreen();
                }));
                if (_screenChangeInitiated)
                {
                    cb.Invoke();
                    return;
                }

                InitScreenChange();
                StartCoroutine(ScreenChangeFadeOut(cb));
            }
        }

        /// <summary>
        /// Topmost screen: the last helper if any, else the base screen.
        /// </summary>
        private ScreenControl ActiveScreenControl()
        {
            if (!activeScreenHelpers.Any()) return activeScreen;
            return activeScreenHelpers.Last();
        }

        /// <summary>
        /// Screens already paused are skipped so OnPause is not repeated.
        /// </summary>
        private void PauseActiveScreen()
        {
            foreach (var helper in activeScreenHelpers)
            {
                if (helper.state != ScreenControl.State.Paused)
                {
                    helper.OnPause();
                }
            }

            if (activeScreen != null && activeScreen.state != ScreenControl.State.Paused)
                activeScreen.OnPause();
        }

        /// <summary>
        /// Helpers are dismissed without resuming anything beneath them, then the base screen is
        /// closed, deactivated and destroyed; deactivating first stops it right away, since Unity
        /// destroys at the end of the frame.
        /// </summary>
        private void CloseActiveScreen()
        {
            while (activeScreenHelpers.Count > 0)
            {
                DismissHelperScreen(null, false);
            }

            if (activeScreen != null)
            {
                activeScreen.OnClose();
                activeScreen.gameObject.SetActive(false);
                Destroy(activeScreen.gameObject);
                activeScreen = null;
            }

            _virtualCursor.DestroyCurrentCursor();
            _screenUnloadedCallback?.Invoke();
            _screenUnloadedCallback = null;
        }

        /// <summary>
        /// Claims the pending change, then relies on ScreenChangeFadeIn to wait until the current
        /// screen is gone.
        /// </summary>
        private void OpenActiveScreen(Animation.Callback callback = null)
        {
            SentrySdk.AddBreadcrumb("Open new screen", "main-state");
            lock (this)
            {
                if (_screenChangeSet)
                {
                    throw new Exception("Wrong screen change order");
                }

                _screenChangeSet = true;
            }

            StartCoroutine(ScreenChangeFadeIn(callback));
        }

        /// <summary>
        /// Fades the overlay from alpha 0 to 1 over 0.25 s (0.125 s gives 0.5), then under the lock
        /// clears it, closes the current screen and runs the callback, which opens the next screen
        /// or the loading screen.
        /// </summary>
        private IEnumerator ScreenChangeFadeOut(Animation.Callback callback)
        {
            var duration = 0.25f;
            var timer = 0f;
            overlayCanvas.gameObject.SetActive(true);
            overlayImage.color = new Color(0, 0, 0, 1);
            while (timer <= duration)
            {
                var a = timer / duration;
                overlayImage.color = new Color(0, 0, 0, a);
                yield return null;
                timer += Time.deltaTime;
            }

            lock (_loadingLock)
            {
                overlayImage.color = new Color(0, 0, 0, 0);
                CloseActiveScreen();
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Waits for the old screen to close and, if a loading screen is up and visible, until it
        /// may hide and its minimum time has passed. It then covers with black, destroys the
        /// loading screen, instantiates the loaded prefab, clears the change flags and fades from 1
        /// back to 0 over 0.25 s.
        /// </summary>
        private IEnumerator ScreenChangeFadeIn(Animation.Callback callback)
        {
            while (activeScreen != null)
            {
                yield return null;
            }

            if (_loadingScreen)
            {
                Debug.Log($"Initiate loading screen {_loadingScreenInitiatedAt}");
                // Shown at 10:00:00 with 2 seconds minimum: the loop ends at 10:00:02 at the
                // earliest, or later if an initiator is still registered.
                var minTime = _loadingScreenInitiatedAt.AddSeconds(loadingScreenMinDuration);
                while (_loadingScreenVisible && (!_loadingScreenCanHide || minTime > DateTime.Now))
                {
                    yield return null;
                }

                var at = DateTime.Now;
                Debug.Log($"Hide loading screen at {at}");
                lock (this)
                {
                    _loadingScreen = false;
                    _loadingScreenCanHide = false;
                    _loadingScreenInitiatedAt = DateTime.MinValue;
                    _loadingScreenVisible = false;
                }
            }

            overlayCanvas.gameObject.SetActive(true);
            overlayImage.color = new Color(0, 0, 0, 1);
            if (loadingScreenControl != null)
            {
                loadingScreenControl.gameObject.SetActive(false);
                Destroy(loadingScreenControl.gameObject);
                loadingScreenControl = null;
            }

            _screenAssetReference = _screenAssetToOpen;
            _screenAssetToOpen = null;
            // The asset must already be loaded by a batch; this reads Asset and does not start a
            // load.
            var resource = (GameObject)_screenAssetReference.Asset;
            SentrySdk.AddBreadcrumb($"New screen {resource.name}", "main-state");
            Unity.Services.Analytics.AnalyticsService.Instance.CustomData("screenChange",
                new Dictionary<string, object> { { "itemName", resource.name } });
            var instantiateScreen = Instantiate(resource);
            activeScreen = instantiateScreen.GetComponent<ScreenControl>();
            // The loaded callback runs before InitializeNewScreen, so it can configure the screen
            // before OnOpen.
            _screenLoadedCallback?.Invoke(activeScreen);
            _screenLoadedCallback = null;
            _virtualCursor.InitCursor(activeScreen.UI, cursors[CursorType.Default]);
            InitializeNewScreen(activeScreen);
            lock (this)
            {
                // Cleared before the fade-in finishes, so a new ScreenChange may start while the
                // overlay is still fading.
                _screenChangeInitiated = false;
                _screenChangeSet = false;
            }

            var duration = 0.25f;
            var timer = 0f;
            while (timer <= duration)
            {
                var a = timer / duration;
                var alpha = 1 - a;
                overlayImage.color = new Color(0, 0, 0, alpha);
                yield return null;
                timer += Time.deltaTime;
            }

            overlayCanvas.gameObject.SetActive(false);
            callback?.Invoke();
        }

        /// <summary>
        /// Pauses the base screen on the first helper or the current top helper otherwise, clears
        /// hover on all tooltips, then stacks the new instance. Its z is -15 minus twice the
        /// earlier count (-15, -17, ...) and its sorting order is the new count times 1000 (1000,
        /// 2000, ...), so each helper sorts above the previous. The callback runs before OnOpen.
        /// </summary>
        public T SetHelperScreen<T>(T newControlPrefab, Action<T> callback = null) where T : ScreenControl
        {
            if (activeScreenHelpers.Count() == 0)
            {
                activeScreen.OnPause();
            }

            foreach (var item in activeScreen.GetComponents<TooltipControl>())
            {
                item.OnHover(false);
            }

            foreach (var item in activeScreenHelpers.Select(helper => helper.GetComponents<TooltipControl>()))
            {
                foreach (var item2 in item)
                {
                    item2.OnHover(false);
                }
            }

            if (activeScreenHelpers.Count() > 0)
            {
                activeScreenHelpers.Last().OnPause();
            }

            var myObject = Instantiate(newControlPrefab);
            myObject.transform.position = new Vector3(0, 0, -15 - activeScreenHelpers.Count * 2);
            activeScreenHelpers.Add(myObject);
            if (myObject.UI)
            {
                myObject.UI.overrideSorting = true;
                myObject.UI.sortingOrder = activeScreenHelpers.Count * 1000;
            }


            if (callback != null)
            {
                callback.Invoke(myObject);
            }

            InitializeNewScreen(myObject);
            return myObject;
        }

        /// <summary>
        /// Attaches the canvas to the main camera and scales it from a 1920x1080 reference matched
        /// fully to width, then opens and resumes the screen.
        /// </summary>
        private void InitializeNewScreen(ScreenControl screenControl)
        {
            screenControl.UI.worldCamera = mainCamera;
            screenControl.UI.renderMode = RenderMode.ScreenSpaceCamera;
            screenControl.UI.pixelPerfect = !screenControl.DisablePixelPerfect;
            var scaler = screenControl.UI.GetComponent<CanvasScaler>() ??
                         screenControl.UI.gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0;
            screenControl.OnOpen();
            screenControl.OnResume();
        }

        /// <summary>
        /// Pops and destroys the top helper, then resumes the new top helper with the result or,
        /// with none left, the base screen if paused. With no helpers it only resumes a paused base
        /// screen; CloseActiveScreen passes false so nothing resumes.
        /// </summary>
        public void DismissHelperScreen(ScreenControl.ScreenResult result = null, bool activateUnderlyingScreen = true)
        {
            if (activeScreenHelpers.Count > 0)
            {
                var helper = activeScreenHelpers.Last();
                helper.OnPause();
                helper.OnClose();
                activeScreenHelpers.Remove(helper);
                Destroy(helper.gameObject);
            }

            if (!activateUnderlyingScreen) return;
            if (activeScreenHelpers.Count > 0)
            {
                activeScreenHelpers.Last().OnResume(result);
            }
            else if (activeScreen && activeScreen.state == ScreenControl.State.Paused)
                activeScreen.OnResume(result);
        }

        public bool HasActiveHelper()
        {
            return activeScreenHelpers.Count > 0;
        }

        /// <summary>
        /// Direct cast: throws InvalidCastException when the base screen is not a T.
        /// </summary>
        public T GetActiveScreen<T>() where T : CALRIVAN.Generics.ScreenControl
        {
            return (T)activeScreen;
        }

        public void Transition(Trigger action)
        {
            _machine.Fire(action);
        }

        /// <summary>
        /// With no active data node the heist's own scene opens; otherwise the node handles entry
        /// for the active team.
        /// </summary>
        public void EnterActiveNode()
        {
            var team = currentProgress.heistProgress.GetActiveTeam();
            var heist = heistRegistry.heists[GetCurrentHeistDefinition().heistId];

            if (team.activeDataNode == null)
            {
                ScreenChange(heist.scenePrefab);
                return;
            }

            team.activeDataNode.EnterNode(HeistProgress(), team, this);
        }

        public void FinishActiveNode()
        {
            var team = HeistProgress().GetActiveTeam();
            team.activeDataNode.FinishNode(HeistProgress(), team, this);
        }

        /// <summary>
        /// The trigger fires first because Event has no entry action, then the node and event are
        /// marked active and the event's screen from the current intermission opens.
        /// </summary>
        public void StartIntermissionEvent(string eventId)
        {
            Transition(Trigger.GoToEvent);
            SetProgressState($"NODE::{eventId}", "active");
            SetProgressState($"EVENT::{eventId}", "active");
            var screen = currentProgress.currentIntermissionDefinition.references[eventId];
            ScreenChange(screen);
        }

        public void FinishIntermissionEvent(string eventId)
        {
            SetProgressState($"EVENT::{eventId}", "done");
            currentProgress.TriggerOnEventEnd(this, eventId);
        }

        /// <summary>
        /// Reopens the heist scene for the active heist.
        /// </summary>
        public void FailActiveNode()
        {
            var heist = heistRegistry.heists[GetCurrentHeistDefinition().heistId];
            ScreenChange(heist.scenePrefab);
        }


        /// <summary>
        /// A deck missing from the current scope is seeded from the default definition's data;
        /// either way the returned definition is the default one with the scope's data applied, so
        /// deckId must be a key of defaultDeckRefs even when the scope has it.
        /// </summary>
        public DeckDefinition GetDeckDefinition(string deckId)
        {
            var scope = CurrentProgressScope();
            if (!scope.ContainsDeck(deckId))
            {
                if (!(defaultDeckRefs.ContainsKey(deckId)))
                    throw new Exception($"Deck {deckId} not found in Main/DefaultDeckRefs");
                var defaultDeckData = ((DeckDefinition)defaultDeckRefs[deckId].Asset).ToDeckData();
                scope.SetDeck(deckId, defaultDeckData);
            }

            return ((DeckDefinition)defaultDeckRefs[deckId].Asset).ApplyData(scope.GetDeckData(deckId));
        }

        public DialogScreenHelper InitDialogScreenHelper()
        {
            return SetHelperScreen(dialogScreenHelperPrefab);
        }

        public DialogScreenHelper InitDialogScreenHelper<T>(T dialog) where T : Agents.UI.Components.DialogControl
        {
            var screen = SetHelperScreen(dialogScreenHelperPrefab);
            screen.SetDialog(dialog);
            return screen;
        }

        /// <summary>
        /// Progress is cleared in the unloaded callback, which runs when CloseActiveScreen finishes
        /// during the main menu change, not immediately.
        /// </summary>
        public void ExitToMainMenu()
        {
            _screenUnloadedCallback = () =>
            {
                MainControl.GlobalProgress().ExitToMenu(this);
                MainControl.currentProgress = null;
            };
            MainControl.Transition(Trigger.GoToMainMenu);
        }

        public void OpenSettingsScreen()
        {
            SetHelperScreen(settingsMenuControlPrefab);
        }

        /// <summary>
        /// Picks the gamepad scheme when any gamepad is connected at startup, and enables Pause
        /// before its handler is bound.
        /// </summary>
        private void InitControls()
        {
            if (Gamepad.all.Count > 0)
            {
                _mainPlayerInput.defaultControlScheme = "Gamepad";
            }

            InputActions().FindAction("UI/Pause").Enable();
        }

        /// <summary>
        /// Plays the emitter on the child "CommonAudio/identifier"; a missing child or emitter is
        /// ignored.
        /// </summary>
        public override void PlaySound(string identifier)
        {
            var sound = transform.Find($"CommonAudio/{identifier}");
            if (sound == null) return;
            var eventEmitter = sound.GetComponent<StudioEventEmitter>();
            if (eventEmitter != null)
            {
                eventEmitter.Play();
            }
        }

        public override InputActionAsset InputActions()
        {
            return _mainPlayerInput.actions;
        }

        public PlayerInput MainPlayerInput()
        {
            return this._mainPlayerInput;
        }

        public InputManager InputManager()
        {
            return _inputManager;
        }

        private CursorType _currentCursorType;
        private InputSystemUIInputModule _uiInputModule;

        /// <summary>
        /// SetCursorType remembers the type; TempCursorType changes the sprite without remembering,
        /// so after a temporary PlayerTargetingActive, ResetCursorType restores the remembered
        /// type.
        /// </summary>
        public void UnsetCursorType()
        {
            SetCursorType(CursorType.Default);
        }

        public void SetCursorType(CursorType type)
        {
            _currentCursorType = type;
            _virtualCursor.ChangeCursor(cursors[type]);
        }

        public void TempCursorType(CursorType tmpType)
        {
            _virtualCursor.ChangeCursor(cursors[tmpType]);
        }

        public void ResetCursorType()
        {
            SetCursorType(_currentCursorType);
        }

        public VirtualCursor Cursor()
        {
            return _virtualCursor;
        }

        public GameObject CurrentSelectedGameObject()
        {
            return EventSystem.current.currentSelectedGameObject;
        }

        /// <summary>
        /// A present key makes the callback run at once; otherwise a visible loading screen opens
        /// and the intermission's prefabs and sounds load, with the callback running before the
        /// "intermission" initiator is removed.
        /// </summary>
        public void PreloadCurrentIntermission(Animation.Callback callback)
        {
            var id = $"INTERMISSION::{currentProgress.currentIntermissionId}";
            if (_asyncLoaders.ContainsKey(id))
            {
                callback?.Invoke();
                return;
            }

            ShowLoadingScreen("intermission", true);
            var batch = new AsyncLoader(id, () =>
            {
                callback?.Invoke();
                HideLoadingScreen("intermission");
            });
            batch.AddReferences<GameObject>(currentProgress.currentIntermissionDefinition.references.Values);
            batch.AddSounds(currentProgress.currentIntermissionDefinition.sounds);
            _asyncLoaders.Add(id, batch);
            batch.Commit();
        }

        /// <summary>
        /// Releases the intermission batch if present, then asks Unity to unload unused assets.
        /// </summary>
        public void UnloadIntermission(string intermissionId)
        {
            var key = $"INTERMISSION::{intermissionId}";
            if (_asyncLoaders.ContainsKey(key))
            {
                _asyncLoaders[key].Release();
                _asyncLoaders.Remove(key);
            }

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// The heist batch records one dependency per event and each event loads as its own batch
        /// that reports back by name, so the heist callback waits for the scene and all events. A
        /// second call for the same id before UnloadHeist makes Dictionary.Add throw.
        /// </summary>
        public void PreloadHeist(string heistId, Animation.Callback callback)
        {
            ShowLoadingScreen("heist", true);
            var heistDefinition = heistRegistry.ById(heistId);
            var id = $"HEIST::{heistId}";
            var batch = new AsyncLoader(id, () =>
            {
                callback?.Invoke();
                HideLoadingScreen("heist");
            });
            if (heistDefinition.scenePrefab.RuntimeKeyIsValid())
                batch.AddReference<GameObject>(heistDefinition.scenePrefab);
            foreach (var heistEvent in heistDefinition.events)
            {
                // The dependency is added before preloading because an already-loaded event runs
                // its callback at once and must find it registered.
                batch.AddDependency(heistEvent.eventName);
                PreloadHeistEvent(heistId, heistEvent.eventName, new Animation.Callback(() =>
                {
                    batch.DependencyLoaded(heistEvent.eventName);
                }));
            }

            _asyncLoaders.Add(id, batch);
            batch.Commit();
        }

        /// <summary>
        /// Releases each event batch recorded as a dependency, then the heist batch, then unloads
        /// unused assets.
        /// </summary>
        public void UnloadHeist(string heistId)
        {
            var key = $"HEIST::{heistId}";
            if (_asyncLoaders.ContainsKey(key))
            {
                _asyncLoaders[key].dependencies.ForEach((dependency =>
                {
                    UnloadHeistEvent(dependency);
                }));
                _asyncLoaders[key].Release();
                _asyncLoaders.Remove(key);
            }

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Shows a loading screen without forcing visibility, then loads the first event with this
        /// name (First throws if none) with its scene, sounds and, for combat, each player's prefab
        /// and sound bank plus AI decks. With commit false the batch is registered but not started.
        /// </summary>
        public void PreloadHeistEvent(string heistId, string heistEventName, Animation.Callback callback,
            bool commit = true)
        {
            var id = $"HEIST-EVENT::{heistEventName}";
            if (_asyncLoaders.ContainsKey(id))
            {
                callback?.Invoke();
                return;
            }

            ShowLoadingScreen("heist-event");
            var heistDefinition = heistRegistry.ById(heistId);
            var batch = new AsyncLoader(id, () =>
            {
                callback?.Invoke();
                HideLoadingScreen("heist-event");
            });
            var heistEvent = heistDefinition.events.First(e => e.eventName == heistEventName);
            batch.AddReference<GameObject>(heistEvent.scenePrefab);
            batch.AddSounds(heistEvent.sounds);
            if (heistEvent.combatDefinition)
            {
                foreach (var aiPlayer in heistEvent.combatDefinition.aiPlayers)
                {
                    batch.AddReference<GameObject>(aiPlayer.character.playerPrefab);
                    batch.AddReference<DeckDefinition>(aiPlayer.deckDefinitionRef);
                    batch.AddSound(aiPlayer.character.soundBank);
                }

                foreach (var humanPlayer in heistEvent.combatDefinition.humanPlayers)
                {
                    batch.AddReference<GameObject>(humanPlayer.character.playerPrefab);
                    batch.AddSound(humanPlayer.character.soundBank);
                }
            }


            _asyncLoaders.Add(id, batch);
            if (commit)
            {
                batch.Commit();
            }
        }

        public void UnloadHeistEvent(string heistEventName)
        {
            var key = $"HEIST-EVENT::{heistEventName}";
            if (_asyncLoaders.ContainsKey(key))
            {
                _asyncLoaders[key].Release();
                _asyncLoaders.Remove(key);
            }
        }

        private void ReleaseAsset(AssetReference reference)
        {
            if (!reference.IsValid()) return;
            reference.ReleaseAsset();
        }

        public bool IsGamepadOn()
        {
            return _mainPlayerInput.currentControlScheme == "Gamepad";
        }

        /// <summary>
        /// Reads the current scope's state, returning defaultValue when the id is absent.
        /// </summary>
        public string ProgressState(string id, string defaultValue = "")
        {
            if (!CurrentProgressScope().progressStates.TryGetValue(id, out var value)) return defaultValue;
            return value;
        }

        /// <summary>
        /// Objectives are stored as one semicolon-separated string: "a;b" yields ["a", "b"], an
        /// empty value an empty list.
        /// </summary>
        public List<string> ProgressObjectives()
        {
            var str = MainControl.ProgressState(Constants.StateObjectives, "");
            if (str.Length <= 0) return new List<string>();
            return str.Split(";").ToList();
        }

        /// <summary>
        /// Definitions come from the registries by the ids the current scope reports.
        /// </summary>
        public Logic.Heist.MarketStateDefinition MarketState()
        {
            return marketStateRegistry.states[CurrentProgressScope().GetCurrentMarketStateId()];
        }

        public Logic.Heist.CharacterStateDefinition CharacterState()
        {
            return characterStateRegistry.states[CurrentProgressScope().GetCurrentCharacterStateId()];
        }

        /// <summary>
        /// Each call pauses screens, marks a change as started, stops music and records its
        /// initiator; only the first one while no loading screen is active starts the fade-out that
        /// instantiates the loading screen. Visibility is taken only from that first call.
        /// </summary>
        private void ShowLoadingScreen(string initiator, bool visible = false)
        {
            Debug.Log($"show loading screen - {initiator}");
            lock (this)
            {
                InitScreenChange();
                MainControl.SetCurrentMusic(null);
                _loadingScreenInitiators.Add(initiator);
                if (!_loadingScreen)
                {
                    _loadingScreen = true;
                    _loadingScreenCanHide = false;
                    _loadingScreenInitiatedAt = DateTime.Now;
                    _loadingScreenVisible |= visible;
                    StartCoroutine(ScreenChangeFadeOut(new Animation.Callback((() => { ResolveCurrentLoadingScreen(); }))));
                }
            }
        }

        /// <summary>
        /// Hiding is allowed only when the last initiator leaves: after "heist" and two
        /// "heist-event" shows, it takes three hides.
        /// </summary>
        private void HideLoadingScreen(string initiator)
        {
            Debug.Log($"hide loading screen - {initiator}");
            lock (this)
            {
                _loadingScreenInitiators.Remove(initiator);
                if (_loadingScreenInitiators.Count != 0) return;
                _loadingScreenCanHide = true;
            }
        }

        /// <summary>
        /// Prefab precedence is active heist, then current intermission, then default; the instance
        /// is parented under this object.
        /// </summary>
        private void ResolveCurrentLoadingScreen()
        {
            var prefab = defaultLoadingScreenControlPrefab;
            if (currentProgress.currentIntermissionDefinition != null &&
                currentProgress.currentIntermissionDefinition.loadingScreenPrefab != null)
            {
                prefab = currentProgress.currentIntermissionDefinition.loadingScreenPrefab;
            }

            if (currentProgress.activeHeist &&
                GetCurrentHeistDefinition().loadingScreenPrefab != null)
            {
                prefab = GetCurrentHeistDefinition().loadingScreenPrefab;
            }

            loadingScreenControl = Instantiate(prefab, MainControl.transform);
            loadingScreenControl.gameObject.SetActive(true);
        }


        /// <summary>
        /// Same name keeps the current music; a different name fades out the old event and starts
        /// the new one; null or empty only stops it. "A" then "B" stops A and starts B.
        /// </summary>
        public void SetCurrentMusic(string soundEventName)
        {
            if (currentAudioEventName is { Length: > 0 } && currentAudioEventName != soundEventName)
            {
                currentAudioEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }

            if (soundEventName is { Length: > 0 } && currentAudioEventName != soundEventName)
            {
                currentAudioEventInstance = RuntimeManager.CreateInstance(soundEventName);
                currentAudioEventInstance.start();
            }

            currentAudioEventName = soundEventName;
        }


        public void ResetHeistCheckpoint()
        {
            currentProgress.heistProgress.ResetToCheckpoint(this);
        }

        public void ResetHeist()
        {
            var heistId = currentProgress.heistProgress.heistId;
            MainControl.SetCurrentHeist(MainControl.heistRegistry.heists[heistId]);
        }

        public void ResetIntermission()
        {
            currentProgress.ResetToCheckpoint(this);
        }

        /// <summary>
        /// Nothing happens when tracking is off; otherwise the achievement is marked in progress
        /// states before the handler is told.
        /// </summary>
        public override void TrackAchievement(string achievementId, bool commit = true)
        {
            if (!(achievementTracking)) return;
            SetProgressState($"TRACK_ACHIEVEMENT::{achievementId}", "true");
            _steamHandler.TrackAchievement(achievementId, commit);
        }

        public override void TrackStat(string statId, bool relative, int value, bool commit = true)
        {
            if (!(achievementTracking)) return;
            // Stored "5" with relative and value 3 gives 8; absolute gives 3; a missing entry
            // counts as "0".
            var currentValue = int.Parse(GetProgressState($"TRACK_STAT::{statId}", "0"));
            var newValue = relative ? currentValue + value : value;
            SetProgressState($"TRACK_STAT::{statId}", newValue.ToString());
            _steamHandler.TrackStat(statId, newValue, commit);
        }

        public GamepadSpritesDefinition gamepadSprites;

        /// <summary>
        /// The sprite list is chosen by gamepad family and keyed by the binding's display string or
        /// composite name; an unknown key logs a warning and returns null.
        /// </summary>
        public Sprite GetGamepadSprite(InputAction action)
        {
            if (Gamepad.current == null) return null;
            var item = GetBindingDisplayStringOrCompositeName("Gamepad", action);
            var sprites = Gamepad.current is DualShockGamepad
                ? gamepadSprites.psList
                : gamepadSprites.xboxList;
            if (!sprites.ContainsKey(item))
            {
                Debug.LogWarning(
                    $"Missing gamepad sprite for {action.name} / {item} / {Gamepad.current.displayName}");
                return null;
            }

            var s = sprites[item];
            return s;
        }

        /// <summary>
        /// Scans bindings in order and returns the first plain binding or composite that matches
        /// the scheme, or an empty string if none does.
        /// </summary>
        public static string GetBindingDisplayStringOrCompositeName(string scheme, InputAction action)
        {
            var bindingCount = action.bindings.Count;
            for (var i = 0; i < bindingCount; ++i)
            {
                var binding = action.bindings[i];

                // A plain binding of the scheme returns its display string.
                if (InputBinding.MaskByGroup(scheme).Matches(binding) && !binding.isComposite &&
                    !binding.isPartOfComposite)
                    return action.GetBindingDisplayString(i);

                // A composite returns its name when its first part belongs to the scheme.
                if (i + 1 < bindingCount && binding.isComposite)
                {
                    // A composite's parts follow it directly, so the binding at i + 1 is its first
                    // part.
                    var nextBinding = action.bindings[i + 1];
                    if (InputBinding.MaskByGroup(scheme).Matches(nextBinding))
                        return binding.name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends DoTranslate through the base screen's hierarchy and then each helper's.
        /// </summary>
        public void Translate()
        {
            activeScreen.gameObject.BroadcastMessage("DoTranslate");
            foreach (var helper in activeScreenHelpers)
            {
                helper.gameObject.BroadcastMessage("DoTranslate");
            }
        }

        /// <summary>
        /// Shows the saving screen for at least one second while a background thread writes the
        /// file; the local function captures savingHandle, which the coroutine polls each frame
        /// until the write completes.
        /// </summary>
        private IEnumerator Saving(Environment env, int currentProgressSlot, string serialized, string path)
        {
            savingScreen.gameObject.SetActive(true);
            var savingHandle = true;
            var saving = new Thread(ThreadStart);
            saving.Start();
            yield return new WaitForSeconds(1.0f);
            while (savingHandle)
            {
                yield return null;
            }

            savingScreen.gameObject.SetActive(false);
            savingCoroutine = null;

            void ThreadStart()
            {
                // A background thread does not keep the process alive if the game exits mid-write.
                Thread.CurrentThread.IsBackground = true;
                SerializationManager.Save(env, currentProgressSlot, serialized, path);
                savingHandle = false;
            }
        }
    }
}
