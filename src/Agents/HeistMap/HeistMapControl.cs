/*
 * Runs the heist map screen. InitMap first gathers node widgets from every stage and sets up
 * connections, team pointers, alertness, objectives and assets, then turns interaction off and
 * works through pending map events one at a time. Each event is handed this control, and the
 * director stopped handlers call ProcessMapEvents again, so events run in priority order; once
 * none remain, interaction is enabled, progress is saved and a selection is made. Input handlers
 * are subscribed in OnResume and removed in OnPause. The map mode decides the active team, which
 * nodes can be selected, and which gamepad bar entries show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.HeistMap.Alertness;
using Agents.HeistMap.Connections;
using Agents.HeistMap.Nodes;
using Agents.HeistMap.ObjectivesList;
using Agents.HeistMap.Team;
using Agents.Misc;
using Agents.UI.Components;
using Animation;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using static AlvoNia.GamepadLayout;
using Logic.Graph;
using Logic.Graph.Nodes.Map;
using Logic.Heist;
using static Logic.Loot;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Agents.HeistMap
{
    public class HeistMapControl : ScreenControl<Model, HeistMapView>
    {
        /// <summary>
        /// Hash of the animator parameter shared by the assets and objectives panels, computed
        /// once. Both toggles set it to the opposite of their open flag.
        /// </summary>
        private static readonly int Collapsed = Animator.StringToHash("Collapsed");

        /// <summary>
        /// Mouse leaves selection to the pointer. GamepadNormal keeps an active team and selects
        /// among activable, visible nodes. GamepadInspect clears the active team and lets the
        /// selection rest on any visible node.
        /// </summary>
        public enum MapMode
        {
            Mouse = 1,
            GamepadNormal = 2,
            GamepadInspect = 3
        }

        /// <summary>
        /// True only after ProcessMapEvents finds no pending events. The input handlers, MoveToNode
        /// and GetInitSelection return early while it is false. Change it through AllowInteraction,
        /// which also updates every node, pointer and stats control.
        /// </summary>
        public bool interaction;
        /// <summary>
        /// Every node widget from all stages, each listed once, collected in InitMap. Lookups by
        /// node name search this list.
        /// </summary>
        private List<NodeItemControl> _uiNodes = new List<NodeItemControl>();
        /// <summary>
        /// Set when a move starts and cleared by EnterScreenNode after the run begins, so a second
        /// MoveToNode during the move animation returns without queuing anything.
        /// </summary>
        private bool _movingToEvent;
        /// <summary>
        /// Widgets belonging to the stages named in HeistProgress.currentStages, rebuilt by
        /// SetCurrentUINodes. It stays null until then, and UpdateNodesNavigation and
        /// GetInitSelection read it.
        /// </summary>
        private NodeItemControl[] _currentNodes;
        private NodeItemControl _currentlySelectedNode;
        /// <summary>
        /// Keyed by the same names stored in HeistProgress.currentStages. SetCurrentUINodes,
        /// EventStageChanged and PlayCurrentStageMusic index it directly, so a stage name with no
        /// entry here throws KeyNotFoundException.
        /// </summary>
        public GenericDictionary<string, HeistMapStage> stages;

        public ObjectivesListControl objectivesList;
        /// <summary>
        /// Filled by InitTeams with one instantiated pointer per team state. PointerForTeam matches
        /// entries by team state reference.
        /// </summary>
        public List<TeamPointerControl> teamPointerControls = new List<TeamPointerControl>();
        /// <summary>
        /// Matched by team type in StatsForTeam. Callers use the result without a null check, so
        /// each team type in play needs an entry.
        /// </summary>
        public List<TeamStatsControl> teamStatsControls = new List<TeamStatsControl>();

        private List<HeistNodeConnectionControl> _connections = new List<HeistNodeConnectionControl>();
        public TeamPointerControl teamPointerPrefab;
        /// <summary>
        /// Built and sorted by order in InitObjectives. OnObjectivesNavigate wraps around its
        /// indices.
        /// </summary>
        private List<HeistObjective> _objectives = new List<HeistObjective>();
        public AlertnessControl alertnessDisplayControl;
        /// <summary>
        /// Each director plays one event animation. The stopped handler wired in InitDirectors
        /// refreshes the matching display and then continues event processing.
        /// </summary>
        public PlayableDirector eventObjectiveCompleteDirector;
        public PlayableDirector eventZoneUnlockedDirector;
        public PlayableDirector eventAlertTriggeredDirector;
        public PlayableDirector eventAlertnessIncreasedDirector;

        // When scroll view is smaller than content, it could be scrollable 
        public ScrollRect scrollView;
        public float scrollSpeed;
        private InputAction _scrollAction;
        /// <summary>
        /// The pan stick value times ten, written by OnPanView and applied every frame by Update.
        /// It is reset to zero on pause and when the mouse takes over, so scrolling does not resume
        /// by itself.
        /// </summary>
        private Vector2 _lastMoveVector = Vector2.zero;
        /// <summary>
        /// Stays Mouse until InitMapMode or PlayerInputInit picks a mode from the control scheme.
        /// </summary>
        private MapMode _mapMode = MapMode.Mouse;

        /// <summary>
        /// Created in InitGamepadBar at the start of OnOpen. Every Update*GamepadBarIcons method
        /// looks entries up in it, including the one that SetActiveTeam calls during InitMap, so it
        /// must exist first.
        /// </summary>
        private GamepadBarState _gamepadBarState;
        /// <summary>
        /// The last non-null team chosen in SetActiveTeam. It survives inspect mode clearing the
        /// active team, so SetMapMode can restore that team and GetInitSelection can start at its
        /// node.
        /// </summary>
        private HeistTeamState _lastTeamState;
        
        /// <summary>
        /// Text in these fields is read by DevTriggerStageChangeMajor, DevTriggerStageChangeMinor
        /// and DevMoveTeam.
        /// </summary>
        public TMP_InputField devStageMajorInput;
        public TMP_InputField devStageMinorInput;
        public TMP_InputField devMoveTeamInput;
        
        /// <summary>
        /// True while the assets panel is open. AssetsToggle flips it and sets the animator's
        /// Collapsed flag to its opposite.
        /// </summary>
        public bool assetsState;
        public Animator assetsAnimator;
        public Transform assetsList;
        public GameObject assetsEmptyList;
        public LootItemList lootItemList;

        public bool objectivesState;
        public Animator objectivesAnimator;

        /// <summary>
        /// The smooth scroll that is currently running, if any. A new focus request or gamepad
        /// panning in Update stops it.
        /// </summary>
        private Coroutine _focusCoroutine;
        /// <summary>
        /// Refreshed from the current progress scope on every OnResume.
        /// </summary>
        public TMP_Text moneyText;


        public override void Awake()
        {
            base.Awake();
            _scrollAction = InputActions().FindAction("HeistMap/Scroll");
        }

        /// <summary>
        /// Builds enough heist state to open this screen on its own. It loads the graph and creates
        /// one team per HeistInit node. It makes the primary init's team active, then walks from
        /// that init until it reaches a HeistBreak and records the break as the team's last node.
        /// base.DebugPreload runs only once PreloadHeist reports completion.
        /// </summary>
        public override void DebugPreload(ScreenControl.DebugPreloadCallback callback)
        {
            var heistDefinition = MainControl.GetCurrentHeistDefinition();
            var graphData = GraphData.Load(MainControl.GetCurrentHeistDefinition().heistGraph, MainControl);
            MainControl.HeistProgress().heistGraph = graphData;

            var teams = MainControl.HeistProgress().teamStates;
            // The list is cleared first, so calling this again rebuilds the teams instead of
            // appending duplicates.
            teams.Clear();

            var initNodes = graphData.Nodes.OfType<HeistInit>();

            foreach (var initNode in initNodes)
            {
                var newTeam = new HeistTeamState
                {
                    lastNodeId = initNode.id,
                    lastDataNode = initNode,
                    positionNodeId = initNode.id,
                    teamType = initNode.team,
                    teamDefinition = heistDefinition.teams[initNode.team]
                };
                teams.Add(newTeam);
            }

            // First throws InvalidOperationException when no HeistInit is marked primary.
            var mainInitNode = initNodes.First(initNode => initNode.primary);
            var firstBreakTeams = MainControl.HeistProgress().teamStates;
            var mainTeam = firstBreakTeams.First(team => team.teamType == mainInitNode.team);
            MainControl.HeistProgress().SetActiveTeam(mainTeam);
            
            HeistMapNode endNode = mainInitNode;
            while (!(endNode is HeistBreak))
            {
                // Only the first connection of the first out point is followed. A node that lacks
                // one throws here. If the cast to HeistMapNode gives null, the next check fails
                // and the following access throws.
                endNode = endNode.OutPoints[0].connections[0].inNode as HeistMapNode;
            }

            // Only lastDataNode and lastNodeId move to the break. positionNodeId keeps the init
            // id, while activable nodes are later worked out from the break.
            mainTeam.lastDataNode = endNode;
            mainTeam.lastNodeId = endNode.id;
            
            MainControl.PreloadHeist(MainControl.GetCurrentHeistDefinition().heistId, new Animation.Callback(new Callback.CallbackEvent(() =>
            {
                base.DebugPreload(callback);
            })));
        }


        /// <summary>
        /// Order matters. The gamepad bar must exist before InitMap, because InitTeams calls
        /// SetActiveTeam, which updates bar icons. The map mode is set after the map, so SetMapMode
        /// finds teams and nodes. The saved scroll position is applied only if OnPause has stored
        /// one.
        /// </summary>
        public override void OnOpen()
        {
            InitGamepadBar();
            InitMap();
            InitMapMode();

            if (MainControl.HeistProgress().lastMapPositionSet)
            {
                scrollView.normalizedPosition = MainControl.HeistProgress().lastMapPosition;
            }
        }

        public override void OnResume(ScreenResult result = null)
        {
            // Every subscription added below is removed in OnPause, so each pause and resume pair
            // leaves one handler per action.
            base.OnResume(result);
            UpdateCursor();

            InputActions().FindAction("UI/PanView").Enable();
            // Both performed and canceled go to OnPanView. Releasing the stick therefore delivers
            // a zero vector and stops panning.
            InputActions().FindAction("UI/PanView").performed += OnPanView;
            InputActions().FindAction("UI/PanView").canceled += OnPanView;

            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += OnTeamToggle;

            InputActions().FindAction("HeistMap/Inspect").performed += OnInspectMode;
            InputActions().FindAction("HeistMap/TeamDeckbuilder").performed += OnTeamDeckbuilder;
            InputActions().FindAction("HeistMap/TeamCharacterScreen").performed += OnTeamCharacterScreen;
            InputActions().FindAction("HeistMap/ObjectivesToggle").performed += OnObjectivesToggle;
            InputActions().FindAction("HeistMap/ObjectivesNavigate").performed += OnObjectivesNavigate;
            InputActions().FindAction("HeistMap/AssetsToggle").performed += OnAssetsToggle;
            
            // The whole HeistMap action map is enabled after its handlers are attached.
            InputActions().FindActionMap("HeistMap").Enable();

            moneyText.text = MainControl.CurrentProgressScope().GetMoney().ToString();
            
            // Music follows the last stage in currentStages and is set again on each resume.
            PlayCurrentStageMusic();
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.UnsetCursorType();

            // The scroll position is saved with a flag, so OnOpen can restore it.
            MainControl.HeistProgress().lastMapPositionSet = true;
            MainControl.HeistProgress().lastMapPosition = scrollView.normalizedPosition;

            InputActions().FindAction("UI/PanView").Disable();
            InputActions().FindAction("UI/PanView").performed -= OnPanView;
            InputActions().FindAction("UI/PanView").canceled -= OnPanView;

            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Toggle").performed -= OnTeamToggle;

            InputActions().FindAction("HeistMap/Inspect").performed -= OnInspectMode;
            InputActions().FindAction("HeistMap/TeamDeckbuilder").performed -= OnTeamDeckbuilder;
            InputActions().FindAction("HeistMap/TeamCharacterScreen").performed -= OnTeamCharacterScreen;
            InputActions().FindAction("HeistMap/ObjectivesToggle").performed -= OnObjectivesToggle;
            InputActions().FindAction("HeistMap/ObjectivesNavigate").performed -= OnObjectivesNavigate;
            InputActions().FindAction("HeistMap/AssetsToggle").performed -= OnAssetsToggle;
            
            InputActions().FindActionMap("HeistMap").Disable();
            // The pan vector is cleared so Update does not keep scrolling from stale stick input
            // after the screen resumes.
            _lastMoveVector = Vector2.zero;
        }

        private void OnInspectMode(InputAction.CallbackContext obj)
        {
            // Normal goes to Inspect. Inspect and Mouse both go to GamepadNormal.
            SetMapMode(
                _mapMode == MapMode.GamepadNormal
                    ? MapMode.GamepadInspect
                    : MapMode.GamepadNormal
            );

            // SetMapMode changes the active team and the mode, so the team entries and inspect
            // entries are refreshed afterwards.
            UpdateInspectGamepadBarIcons();
            UpdateTeamGamepadBarIcons();
        }

        /// <summary>
        /// Cycles the active team through teamStates with wrap-around. A positive value moves to
        /// the next team, and zero or negative moves to the previous one. With three teams and the
        /// last one active, next wraps to index 0. With no active team, IndexOf gives -1, so next
        /// picks index 0 and previous gives -2, which wraps to the last team.
        /// </summary>
        private void OnTeamToggle(InputAction.CallbackContext ctx)
        {
            if (_mapMode == MapMode.GamepadInspect)
                return;

            if (!interaction)
                return;

            var dir = ctx.ReadValue<float>();
            var teams = MainControl.HeistProgress().teamStates;
            var team = MainControl.HeistProgress().GetActiveTeam();


            var index = teams.IndexOf(team);
            index += dir > 0 ? 1 : -1;
            if (index < 0)
                index = teams.Count - 1;

            if (index == teams.Count)
                index = 0;

            var nextTeam = teams[index];
            SetActiveTeam(nextTeam.teamType);
        }

        /// <summary>
        /// Sends a submit event to the active team's deck builder button through the EventSystem,
        /// the same handler a click reaches. Nothing happens without interaction, an active team or
        /// a button.
        /// </summary>
        private void OnTeamDeckbuilder(InputAction.CallbackContext obj)
        {
            if (!interaction)
                return;

            var currentTeam = MainControl.HeistProgress().GetActiveTeam();
            if (currentTeam == null)
                return;

            var currentStats = teamStatsControls.Find(teamStat => teamStat.team == currentTeam.teamType);
            if (currentStats.deckBuilderBtn == null)
                return;

            ExecuteEvents.Execute(currentStats.deckBuilderBtn.gameObject,
                new BaseEventData(EventSystem.current),
                ExecuteEvents.submitHandler);
        }

        /// <summary>
        /// Same as OnTeamDeckbuilder, but for the character screen button, found through
        /// StatsForTeam.
        /// </summary>
        private void OnTeamCharacterScreen(InputAction.CallbackContext obj)
        {
            if (!interaction)
                return;

            var currentTeam = MainControl.HeistProgress().GetActiveTeam();
            if (currentTeam == null)
                return;

            var currentStats = StatsForTeam(currentTeam);
            if (currentStats.characterScreenBtn == null)
                return;

            ExecuteEvents.Execute(currentStats.characterScreenBtn.gameObject,
                new BaseEventData(EventSystem.current),
                ExecuteEvents.submitHandler);
        }
        
        private void OnAssetsToggle(InputAction.CallbackContext obj)
        {
            AssetsToggle();
        }

        /// <summary>
        /// The open and close bar entries are swapped to match the new state.
        /// </summary>
        public void AssetsToggle()
        {
            assetsState = !assetsState;
            assetsAnimator.SetBool(Collapsed, !assetsState);
            UpdateAssetsGamepadBarIcons();
        }

        private void OnObjectivesToggle(InputAction.CallbackContext obj)
        {
            ObjectivesToggle();
        }

        /// <summary>
        /// Opens the objectives panel first if it is closed, which in gamepad normal mode also
        /// switches to inspect mode. It then selects the neighbouring objective with wrap-around.
        /// After opening, it stops if there are no objectives.
        /// </summary>
        private void OnObjectivesNavigate(InputAction.CallbackContext ctx)
        {
            if (!objectivesState)
            {
                ObjectivesToggle();
            }
            
            if (_objectives.Count == 0)
            {
                return;
            }
            
            var dir = ctx.ReadValue<float>();
            var next = 0;
            var activeIndex = _objectives.FindIndex(
                (objective) => objective.listItem.Active());
            // The sign is reversed: a negative value moves forward. With four objectives and none
            // active, FindIndex gives -1, so a negative value picks index 0 and a positive one
            // gives -2, which wraps to index 3.
            next = activeIndex + (dir < 0 ? 1 : -1);

            if (next < 0)
            {
                next = _objectives.Count - 1;
            }

            if (next == _objectives.Count)
            {
                next = 0;
            }
        
            var nextObjective = _objectives[next];

            // If the objective's node widget exists and is shown in the hierarchy, it is selected
            // and smoothly scrolled into view. Otherwise only the list entry is selected.
            if (nextObjective.node != null
                && nextObjective.node.gameObject.activeInHierarchy)
            {
                SetSelected(nextObjective.node.gameObject);
                ScrollRectFocusOnTransform(nextObjective.node.gameObject.transform as RectTransform, false);
            }
            else
            {
                SetSelected(nextObjective.listItem.gameObject);
            }
        }
        
        /// <summary>
        /// Opening the panel in gamepad normal mode switches to inspect mode so the selection can
        /// reach any node. Closing it from inspect mode goes back to normal. Mouse mode is left
        /// alone.
        /// </summary>
        public void ObjectivesToggle()
        {
            objectivesState = !objectivesState;
            objectivesAnimator.SetBool(Collapsed, !objectivesState);

            if (objectivesState && _mapMode == MapMode.GamepadNormal)
            {
                SetMapMode(MapMode.GamepadInspect);
            }

            if (!objectivesState && _mapMode == MapMode.GamepadInspect)
            {
                SetMapMode(MapMode.GamepadNormal);
            }

            UpdateObjectivesGamepadBarIcons();
        }

        /// <summary>
        /// Stores the stick value times ten for Update to apply. A canceled callback reads zero.
        /// </summary>
        public void OnPanView(InputAction.CallbackContext ctx)
        {
            var val = ctx.ReadValue<Vector2>();
            _lastMoveVector = val * 10;
        }

        /// <summary>
        /// Applies gamepad panning only. The pan vector is divided by the scrollable extent, which
        /// is content size minus viewport size, scaled by deltaTime times 50, added to the
        /// normalized position and clamped to 0..1. For example, content 3000 wide, viewport 1000
        /// and full stick (x = 10) give 10/2000 = 0.005. At deltaTime 0.016 that moves 0.005 ×
        /// 0.016 × 50 = 0.004 per frame.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (MainControl.IsGamepadOn())
            {
                // Panning stops any running focus coroutine, so the two do not both write
                // normalizedPosition.
                if (_lastMoveVector.magnitude > 0 && (_focusCoroutine != null))
                {
                    StopCoroutine(_focusCoroutine);
                }
                
                var scrollViewSize = ((RectTransform) scrollView.transform).rect;
                var contentSize = scrollView.content.rect;


                var isWidthEqual = Mathf.Approximately(contentSize.width, scrollViewSize.width);
                // When content and viewport are the same size the delta is zero, which avoids
                // dividing by zero on an axis that cannot scroll.
                var deltaWidth = isWidthEqual ? 0 : _lastMoveVector.x / (contentSize.width - scrollViewSize.width);

                var isHeightEqual = Mathf.Approximately(contentSize.height, scrollViewSize.height);
                var deltaHeight = isHeightEqual ? 0 : _lastMoveVector.y / (contentSize.height - scrollViewSize.height);

                var scrollVector = scrollView.normalizedPosition + new Vector2(deltaWidth, deltaHeight) * Time.deltaTime * 50;
                scrollView.normalizedPosition = new Vector2(
                    Mathf.Clamp01(scrollVector.x),
                    Mathf.Clamp01(scrollVector.y)
                );
            }
        }

        /// <summary>
        /// Sets the cursor mode by input device. On mouse it also clears the pan vector, so
        /// switching back to gamepad does not continue an old pan.
        /// </summary>
        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false );
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
                _lastMoveVector = Vector2.zero;
            }
        }

        private void InitMapMode()
        {
            // Only the scheme name "Gamepad" selects a gamepad mode. Any other scheme falls back
            // to Mouse.
            if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad")
            {
                SetMapMode(MapMode.GamepadNormal);
            }
            else
            {
                SetMapMode(MapMode.Mouse);
            }
        }

        /// <summary>
        /// Shows the empty-list placeholder when there are no assets. Otherwise it instantiates one
        /// asset item per entry under assetsList, using the Asset prefab from lootItemList.
        /// </summary>
        private void InitAssets()
        {
            var assets = MainControl.CurrentProgressScope().GetAssets();

            assetsEmptyList.SetActive(assets.Count == 0);

            var lootAssetItem = lootItemList.Get(LootType.Asset, true);
            foreach (var asset in assets)
            {
                Instantiate(lootAssetItem, assetsList).SetValue(LootType.Asset, asset);
            }
        }

        /// <summary>
        /// Registers every bar entry with its action and side. Inspect, objectives and assets each
        /// have an open and close pair on the same action. The four Update calls then show the
        /// right member of each pair for the current state.
        /// </summary>
        private void InitGamepadBar()
        {
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/PanView", "common_pan", Side.Left);
            _gamepadBarState.Add("HeistMap/Inspect", "heist_map_inspect_enable", Side.Left);
            _gamepadBarState.Add("HeistMap/Inspect", "heist_map_inspect_disable", Side.Left);
            _gamepadBarState.Add("HeistMap/ObjectivesToggle", "heist_map_objectives_open", Side.Left);
            _gamepadBarState.Add("HeistMap/ObjectivesToggle", "heist_map_objectives_close", Side.Left);
            _gamepadBarState.Add("HeistMap/ObjectivesNavigate", "heist_map_objectives_navigate", Side.Left);
            _gamepadBarState.Add("HeistMap/AssetsToggle", "heist_map_assets_open", Side.Left);
            _gamepadBarState.Add("HeistMap/AssetsToggle", "heist_map_assets_close", Side.Left);
            _gamepadBarState.Add("HeistMap/TeamCharacterScreen", "heist_map_team_character_screen", Side.Right);
            _gamepadBarState.Add("HeistMap/TeamDeckbuilder", "heist_map_team_deckbuilder", Side.Right);
            _gamepadBarState.Add("UI/Toggle", "heist_map_team_toggle", Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right);
            _gamepadBarState.Add("UI/Submit", "common_select", Side.Right);
            gamepadLayout.AddState(_gamepadBarState);

            UpdateAssetsGamepadBarIcons();
            UpdateObjectivesGamepadBarIcons();
            UpdateTeamGamepadBarIcons();
            UpdateInspectGamepadBarIcons();
        }

        /// <summary>
        /// Sets the flag and the interactable state of every node selectable, team pointer and
        /// stats control together, so the UI matches the flag.
        /// </summary>
        private void AllowInteraction(bool interaction)
        {
            this.interaction = interaction;
            foreach (var uiNode in _uiNodes)
            {
                uiNode.selectableComponent.interactable = interaction;
            }

            foreach (var teamPointerControl in teamPointerControls)
            {
                teamPointerControl.interactable = interaction;
            }

            foreach (var teamStatsControl in teamStatsControls)
            {
                teamStatsControl.interactable = interaction;
            }
        }

        /// <summary>
        /// Collects widgets from all stages without duplicates, since a node may belong to several
        /// stages. Setup then runs in a fixed order: current nodes, connections, teams, alertness,
        /// objectives, assets and directors. The stopped handlers are therefore in place before
        /// ProcessMapEvents starts, and interaction stays off until the pending events are drained.
        /// </summary>
        public void InitMap()
        {
            HeistProgress progress = MainControl.HeistProgress();
            View.DebugInfo(progress);
            foreach (var kvp in stages)
            {
                foreach (var node in kvp.Value.nodes)
                {
                    if (!_uiNodes.Contains(node))
                    {
                        _uiNodes.Add(node);
                    }
                }
            }

            SetCurrentUINodes();
            InitConnections();
            InitTeams();
            InitAlertness();
            InitObjectives();
            InitAssets();
            InitDirectors();

            AllowInteraction(false);
            ProcessMapEvents();
        }

        /// <summary>
        /// Shows the alert state when processed alertness is at or above
        /// HeistProgress.MaxAlertness. Otherwise it shows the level as a number.
        /// </summary>
        private void InitAlertness()
        {
            var alertness = MainControl.HeistProgress().ProcessedAlertness();
            if (alertness >= HeistProgress.MaxAlertness)
            {
                alertnessDisplayControl.SetAlertOn();
                return;
            }

            alertnessDisplayControl.SetAlertLevel(alertness);
        }

        /// <summary>
        /// Each director's stopped handler refreshes the part its event changed, then calls
        /// MapEventProcessingFinished to move to the next event. Both alertness directors refresh
        /// the same display. Stage timelines, where set, go straight to MapEventProcessingFinished.
        /// </summary>
        private void InitDirectors()
        {
            eventObjectiveCompleteDirector.stopped += (director) =>
            {
                UpdateObjectives();
                MapEventProcessingFinished(director);
            };
            
            eventZoneUnlockedDirector.stopped += (director) =>
            {
                UpdateCurrentNodes();
                MapEventProcessingFinished(director);
            };

            eventAlertTriggeredDirector.stopped += (director) =>
            {
                UpdateAlertnessDisplay();
                MapEventProcessingFinished(director);
            };

            eventAlertnessIncreasedDirector.stopped += (director) =>
            {
                UpdateAlertnessDisplay();
                MapEventProcessingFinished(director);
            };

            foreach (var kvp in stages)
            {
                if (kvp.Value.timeline != null)
                {
                    kvp.Value.timeline.stopped += MapEventProcessingFinished;
                }
            }
        }

        /// <summary>
        /// Stops the director, then looks for the next pending event. When none is left,
        /// interaction returns.
        /// </summary>
        private void MapEventProcessingFinished(PlayableDirector director)
        {
            director.Stop();
            ProcessMapEvents();
        }

        /// <summary>
        /// Appends a stage name without refreshing anything. SetCurrentUINodes has to run before
        /// the widgets reflect it.
        /// </summary>
        public void AddStage(string stageName) =>
            MainControl.HeistProgress().currentStages.Add(stageName);

        /// <summary>
        /// Replaces all current stages with one stage name. As with AddStage, the widgets change
        /// only after SetCurrentUINodes.
        /// </summary>
        public void SetStage(string stageName) =>
            MainControl.HeistProgress().currentStages = new List<string> { stageName };

        /// <summary>
        /// Builds the union of widgets from the current stages in stage order, keeping the first
        /// occurrence of each widget, then refreshes their state.
        /// </summary>
        public void SetCurrentUINodes()
        {
            var currentNodes = new List<NodeItemControl>();
            foreach (var stageName in MainControl.HeistProgress().currentStages)
            {
                foreach (var node in stages[stageName].nodes)
                {
                    if (!currentNodes.Contains(node))
                    {
                        currentNodes.Add(node);
                    }
                }
            }

            _currentNodes = currentNodes.ToArray();
            UpdateCurrentNodes();
        }

        public void UpdateCurrentNodes()
        {
            // Each HeistInit recomputes node states over the data nodes of the current widgets,
            // matched by name. A data node that is not a HeistMapNode becomes null in this array.
            var heistInitNodes = MainControl.HeistProgress().GetGraphData().Nodes
                .OfType<HeistInit>();
            var dataNodes = _currentNodes.Select(node => MainControl.HeistProgress().NodeByName(node.NodeName())
                    as HeistMapNode)
                .ToArray();

            foreach (var heistInit in heistInitNodes)
            {
                heistInit.UpdateNodeStates(MainControl.HeistProgress(), dataNodes, true, true);
            }

            // All widgets are refreshed, not only current ones, so nodes from inactive stages also
            // show their latest state. A widget whose name has no data node logs an error and
            // pauses the editor with Debug.Break.
            foreach (var uiNode in _uiNodes)
            {
                var dataNode = MainControl.HeistProgress().NodeByName(uiNode.NodeName());
                if (dataNode == null)
                {
                    Debug.LogError("data node for node name " + uiNode.NodeName() + " not found!");
                    Debug.Break();
                }
                else
                {
                    uiNode.UpdateState(dataNode);
                }
            }

            UpdateConnections();
            UpdateNodesNavigation();
        }

        public void Save()
        {
            MainControl.SaveProgress();
        }

        /// <summary>
        /// Finds the team state of the given type. HeistTeam.None, or a type with no state, gives
        /// null, which is still passed to HeistProgress.SetActiveTeam. Inspect mode relies on this
        /// call with HeistTeam.None.
        /// </summary>
        public void SetActiveTeam(HeistTeam team)
        {
            var newActiveTeamState = MainControl.HeistProgress().teamStates
                .Find(teamState => teamState.teamType == team);

            if (newActiveTeamState != null)
            {
                // Only a non-null team is remembered, so the choice survives inspect mode.
                _lastTeamState = newActiveTeamState;
            }

            MainControl.HeistProgress().SetActiveTeam(newActiveTeamState);

            // For each team, the pointer, the stats control and the nodes it can reach follow that
            // team's isActive. A node reachable by two teams ends with the flag of the later team
            // in teamStates, because MarkActivableNodes overwrites it.
            foreach (var teamState in MainControl.HeistProgress().teamStates)
            {
                var pointer = PointerForTeam(teamState);
                pointer.SetActive(teamState.isActive);

                var stat = StatsForTeam(teamState);
                stat.SetActive(teamState.isActive);

                MarkActivableNodes(teamState, teamState.isActive);
            }

            // On gamepad, normal mode always picks the first activable, visible node. Inspect mode
            // keeps a selected node widget, or falls back to the first visible one. The view
            // scrolls to that node, or to the new team's pointer when there is no node. The
            // EventSystem selection changes only when it differs.
            if (MainControl.IsGamepadOn() && interaction)
            {
                var eventSystemSelected = EventSystem.current.currentSelectedGameObject;
                var currentSelected = eventSystemSelected != null
                    ? eventSystemSelected.GetComponent<NodeItemControl>()
                    : null;

                if (_mapMode == MapMode.GamepadNormal)
                {
                    // normal mode selection doesn't depend on currently selected object
                    currentSelected = _uiNodes.FirstOrDefault(
                        node => node.activable && node.visible
                    );
                }
                else
                {
                    if (currentSelected == null)
                    {
                        currentSelected = _uiNodes.FirstOrDefault(
                            node => node.visible
                        );
                    }
                }

                if (currentSelected != null)
                {
                    ScrollRectFocusOnTransform(currentSelected.transform as RectTransform, false);
                }
                else if (newActiveTeamState != null)
                {
                    ScrollRectFocusOnTransform(PointerForTeam(newActiveTeamState).transform as RectTransform, false);
                }

                if (currentSelected?.gameObject != eventSystemSelected)
                {
                    EventSystem.current.SetSelectedGameObject(currentSelected?.gameObject);
                }
            }

            UpdateNodesNavigation();
            UpdateTeamGamepadBarIcons();
        }

        /// <summary>
        /// Refused without interaction. It turns interaction off, then uses _movingToEvent, checked
        /// and set inside a lock on this control, to ignore repeat requests. The target is marked
        /// not activable and the selection is cleared. The data node is found by the widget's name.
        /// </summary>
        public void MoveToNode(NodeItemControl screenNode)
        {
            if (!interaction)
                return;

            AllowInteraction(false);
            lock (this)
            {
                if (_movingToEvent)
                    return;

                _movingToEvent = true;
            }

            screenNode.activable = false;
            SetSelected(null);
            var activeTeam = MainControl.HeistProgress().GetActiveTeam();
            var activeTeamNode = UiNodeForId(activeTeam.positionNodeId);
            var dataNodeScreen = MainControl.HeistProgress().GetGraphData().Nodes
                .Find(dataNode => dataNode.name == screenNode.NodeName());
            // The pointer animation is queued before EnterScreenNode, so the run starts only after
            // the team has visibly moved.
            ActionQueue.Enqueue(View.MoveTeamToNode(activeTeamNode, screenNode, PointerForTeam(activeTeam)));
            ActionQueue.Enqueue(EnterScreenNode(dataNodeScreen, activeTeam));
        }


        /// <summary>
        /// Gathers every connection component in the scene. Each widget registers as the start of
        /// its outgoing connections and the end of its incoming ones, then all connections redraw.
        /// A null incoming entry logs and pauses the editor.
        /// </summary>
        public void InitConnections()
        {
            _connections = FindObjectsOfType<HeistNodeConnectionControl>().ToList();

            foreach (var uiNode in _uiNodes)
            {
                foreach (var outCon in uiNode.connectionsOut)
                {
                    outCon.AddStartNode(uiNode);
                }

                foreach (var inCon in uiNode.connectionsIn)
                {
                    if (inCon == null)
                    {
                        Debug.Log("!!");
                        Debug.Break();
                    }

                    inCon.AddEndNode(uiNode);
                }
            }

            UpdateConnections();
        }

        public void UpdateConnections()
        {
            foreach (var connection in _connections)
            {
                connection.UpdateConnection();
            }
        }

        /// <summary>
        /// Initialises each team state from its definition and its last data node, then creates one
        /// pointer per team and lets the view place pointers and stats. The active team is the
        /// first one whose definition name equals lastActiveTeam, or the first team when none is
        /// stored, and the view jumps to its pointer at once. If the stored name matches no team,
        /// no team is activated here.
        /// </summary>
        private void InitTeams()
        {
            var heistDefinition = MainControl.GetCurrentHeistDefinition();
            var teamStates = MainControl.HeistProgress().teamStates;

            foreach (var teamState in teamStates)
            {
                teamState.Init(heistDefinition.teams[teamState.teamType],
                    DataNodeForId(teamState.lastNodeId));
            }

            foreach (var teamState in teamStates)
            {
                var pointerControl = Instantiate(teamPointerPrefab, transform);
                pointerControl.SetTeamState(teamState);
                teamPointerControls.Add(pointerControl);
            }

            View.PositionTeamControls(_uiNodes, teamStatsControls, teamPointerControls, teamStates);

            var lastTeam = MainControl.HeistProgress().lastActiveTeam;

            foreach (var teamState in MainControl.HeistProgress().teamStates)
            {
                if (lastTeam is null || lastTeam == "" || teamState.teamDefinition.name == lastTeam)
                {
                    SetActiveTeam(teamState.teamType);
                    ScrollRectFocusOnTransform(PointerForTeam(teamState).transform as RectTransform, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Creates one objective for each HeistEvent whose kind is not None. An objective counts as
        /// finished when a processed HeistMapObjectiveCompleted event with the same node name
        /// exists. The objective is linked to its widget by name and then sorted by order
        /// ascending, so orders 3, 1, 2 become 1, 2, 3.
        /// </summary>
        private void InitObjectives()
        {
            _objectives = new List<HeistObjective>();
            var progressEvents = MainControl.HeistProgress().GetMapEvents();
            
            foreach (var heistEvent in MainControl.HeistProgress().GetGraphData().Nodes.OfType<HeistEvent>())
            {
                if (heistEvent.ObjectiveKind == HeistObjectiveKind.None)
                {
                    continue;
                }

                var objective = new HeistObjective();
                objective.kind = heistEvent.ObjectiveKind;
                objective.nodeName = heistEvent.name;
                objective.heistId = MainControl.HeistProgress().heistId;
                objective.order = heistEvent.ObjectiveOrder;
                objective.finished = progressEvents.Exists(mapEvent => 
                    mapEvent is HeistMapObjectiveCompleted heistMapObjectiveCompleted 
                        && heistMapObjectiveCompleted.processed 
                        && heistMapObjectiveCompleted.nodeName == heistEvent.name);
                _objectives.Add(objective);
                
                Debug.Log("objective " + objective.nodeName + " " + objective.kind);

                var nodeItemControl = _uiNodes.FirstOrDefault(n => n.NodeName() == heistEvent.name);
                
                objective.node = nodeItemControl;
                
                if (nodeItemControl != null)
                {
                    nodeItemControl.UpdateObjective(objective);
                    // Each handler captures its own loop objective, since a C# foreach variable is
                    // fresh per iteration. listItem is read when the widget is selected or
                    // deselected, not when the handler is added, and is skipped while null.
                    nodeItemControl.onSelect += () =>
                    {
                        if (objective.listItem != null)
                        {
                            objective.listItem.nodeSelected = true;
                            objective.listItem.UpdateObjective();
                        }
                    };
                    nodeItemControl.onDeselect += () =>
                    {
                        if (objective.listItem != null)
                        {
                            objective.listItem.nodeSelected = false;
                            objective.listItem.UpdateObjective();
                        }
                    };
                }
            }
            
            _objectives.Sort((a, b) => a.order - b.order);
            objectivesList.InitObjectives(_objectives);
        }

        /// <summary>
        /// Recomputes finished with the same rule as InitObjectives, then redraws the list. An
        /// objective shows as complete only after its completion event is marked processed.
        /// </summary>
        public void UpdateObjectives()
        {
            var progressEvents = MainControl.HeistProgress().GetMapEvents();
            foreach (var objective in _objectives)
            {
                objective.finished = progressEvents.Exists(mapEvent =>
                    mapEvent is HeistMapObjectiveCompleted heistMapObjectiveCompleted
                        && heistMapObjectiveCompleted.processed
                        && heistMapObjectiveCompleted.nodeName == objective.nodeName);
            }
            objectivesList.UpdateObjectives();
        }

        /// <summary>
        /// Works out which nodes the team can reach from its lastDataNode and marks the widget at
        /// positionNodeId as the last position. Each reachable widget gets the flag. Only
        /// connections running directly from the position widget into a reachable widget are
        /// marked. Nodes reached through a passable node get no connection mark.
        /// </summary>
        private void MarkActivableNodes(HeistTeamState teamState, bool activable)
        {
            var activableNodes = GetActivableNodes(teamState.lastDataNode);
            var lastPosition = UiNodeForId(teamState.positionNodeId);
            // Uses Unity's object truth test, which is false for a missing or destroyed widget.
            if (lastPosition) lastPosition.LastPosition();
            foreach (var activableNode in activableNodes)
            {
                var visualNode = _uiNodes.FirstOrDefault(visualNode =>
                    visualNode.NodeName() == activableNode.name);

                if (visualNode is null)
                {
                    continue;
                }

                visualNode.SetActivable(activable);
                if (lastPosition)
                {
                    foreach (var outConnection in lastPosition.connectionsOut.Where(outConnection =>
                        visualNode.connectionsIn.Contains(outConnection)))
                    {
                        outConnection.MarkActivable(activable);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk. Selectable children are added, and passable children are expanded
        /// recursively. A node that is both is added and its descendants are added too. For
        /// example, parent to A (passable only) to B (selectable) gives [B]. A node reachable along
        /// two paths appears twice.
        /// </summary>
        private List<HeistMapNode> GetActivableNodes(HeistMapNode parentNode)
        {
            var heistProgress = MainControl.HeistProgress();
            var parentSelectable = parentNode.ListSelectableNodes(heistProgress);
            var result = new List<HeistMapNode>();
            foreach (var node in parentSelectable)
            {
                if (node.IsSelectable(heistProgress))
                {
                    result.Add(node);
                }

                if (node.IsPassable(heistProgress))
                {
                    result.AddRange(GetActivableNodes(node));
                }
            }

            return result;
        }

        /// <summary>
        /// Enqueued after the pointer move. It waits one frame, accepts only HeistEvent,
        /// HeistExitDemo or HeistExit, then starts the run for the active team and enters the node.
        /// _movingToEvent is cleared only on the path that does not throw.
        /// </summary>
        private IEnumerator EnterScreenNode(Node dataNode, HeistTeamState activeTeam)
        {
            yield return null;
            if (!(dataNode is HeistEvent) &&
                !(dataNode is HeistExitDemo) &&
                !(dataNode is HeistExit))
            {
                throw new Exception("Selected wrong node type");
            }

            MainControl.currentProgress.InitRun(dataNode, activeTeam);
            MainControl.EnterActiveNode();
            _movingToEvent = false;
        }

        private Node DataNodeForName(string nodeName)
        {
            return MainControl.HeistProgress().NodeByName(nodeName);
        }

        private HeistMapNode DataNodeForId(string id)
        {
            return MainControl.HeistProgress().NodeById(id) as HeistMapNode;
        }

        /// <summary>
        /// Resolves the id to a data node and then to the widget with the same name. It returns
        /// null when no widget matches and throws if the id resolves to no map node while widgets
        /// exist.
        /// </summary>
        public NodeItemControl UiNodeForId(string id)
        {
            var dataNode = DataNodeForId(id);

            return _uiNodes.Find(uiNode => uiNode.NodeName() == dataNode.name);
        }

        /// <summary>
        /// Matches by team state reference, so it returns null for a state that InitTeams did not
        /// create a pointer for.
        /// </summary>
        public TeamPointerControl PointerForTeam(HeistTeamState teamState)
        {
            return teamPointerControls.Find(control => control.teamState == teamState);
        }

        /// <summary>
        /// Matches by team type, not reference.
        /// </summary>
        public TeamStatsControl StatsForTeam(HeistTeamState teamState)
        {
            return teamStatsControls.Find(control => control.team == teamState.teamType);
        }

        /// <summary>
        /// Processes only the unprocessed event with the lowest Priority value. OrderBy is stable,
        /// so equal priorities keep their list order. The next event is handled when this method
        /// runs again, which the director and stage stopped handlers do. With none pending,
        /// interaction is enabled, progress is saved and the initial selection is applied.
        /// </summary>
        public void ProcessMapEvents()
        {
            var notProcessed = MainControl.HeistProgress()
                .GetMapEvents()
                .Where(mapEvent => !mapEvent.processed)
                .OrderBy(mapEvent => mapEvent.Priority()).ToArray();

            if (notProcessed.Length > 0)
            {
                notProcessed.First().ProcessEvent(MainControl, this);
            }
            else
            {
                AllowInteraction(true);
                MainControl.SaveProgress();
                SetSelected(GetInitSelection());
            }
        }

        /// <summary>
        /// Unlike InitAlertness, this uses IsAlerted and CurrentAlertness.
        /// </summary>
        public void UpdateAlertnessDisplay()
        {
            var progress = MainControl.HeistProgress();
            if (progress.IsAlerted())
            {
                alertnessDisplayControl.SetAlertOn();
            }
            else
            {
                alertnessDisplayControl.SetAlertLevel(progress.CurrentAlertness());
            }
        }

        /// <summary>
        /// Plays the objective animation and makes its CanvasGroup visible. When the director
        /// stops, objectives are recomputed and processing continues.
        /// </summary>
        public void EventObjectiveComplete(string dataNodeId)
        {
            Debug.Log("objective complete");
            eventObjectiveCompleteDirector.Play();
            eventObjectiveCompleteDirector.GetComponent<CanvasGroup>().alpha = 1;
        }

        public void EventZoneUnlocked(string lockNodeId)
        {
            Debug.Log("zone unlocked");
            // The lock node is set to Depleted before the animation. UpdateCurrentNodes, called
            // when the director stops, then shows the opened zone.
            MainControl.HeistProgress().states[lockNodeId].value = HeistNodeState.State.Depleted;
            eventZoneUnlockedDirector.Play();
            eventZoneUnlockedDirector.GetComponent<CanvasGroup>().alpha = 1;
        }

        /// <summary>
        /// Makes the CanvasGroup visible before the alertness increase animation plays. When the
        /// director stops, the display is refreshed and processing continues.
        /// </summary>
        public void EventAlertnessIncreased()
        {
            Debug.Log("alertness increased");
            eventAlertnessIncreasedDirector.Play();
            eventAlertnessIncreasedDirector.GetComponent<CanvasGroup>().alpha = 1;
        }

        public void EventAlertTriggered()
        {
            Debug.Log("alert triggered");
            eventAlertTriggeredDirector.Play();
            eventAlertTriggeredDirector.GetComponent<CanvasGroup>().alpha = 1;
        }

        /// <summary>
        /// Activates the named stage with its major flag. Processing continues when that stage's
        /// timeline stops, if the stage has one.
        /// </summary>
        public void EventStageChanged(string name, bool major)
        {
            Debug.Log("stage change " + name);
            stages[name].Activate(name, major);
        }

        /// <summary>
        /// Queues a zone unlocked event for the first HeistLock in the graph, then marks the first
        /// HeistUnlock and the named node Depleted. The event plays the next time ProcessMapEvents
        /// runs.
        /// </summary>
        public void DevTriggerZoneUnlocked(string nodeName)
        {
            var lockId = MainControl.HeistProgress().GetGraphData().Nodes.OfType<HeistLock>().First().id;
            MainControl.CurrentProgressScope().AddMapEvent(new HeistMapZoneUnlockedEvent(lockId));
            var unlockId = MainControl.HeistProgress().GetGraphData().Nodes.OfType<HeistUnlock>().First().id;
            MainControl.HeistProgress().states[unlockId].value = HeistNodeState.State.Depleted;
            MainControl.HeistProgress().states[MainControl.HeistProgress().NodeByName(nodeName).id].value =
                HeistNodeState.State.Depleted;
        }

        /// <summary>
        /// Queues a major stage change to the typed stage name. It plays when ProcessMapEvents next
        /// runs.
        /// </summary>
        public void DevTriggerStageChangeMajor()
        {
            MainControl.CurrentProgressScope().AddMapEvent(
                new HeistMapStageChangeEvent(devStageMajorInput.text, true)
            );
        }

        public void DevTriggerStageChangeMinor()
        {
            MainControl.CurrentProgressScope().AddMapEvent(
                new HeistMapStageChangeEvent(devStageMinorInput.text, false)
            );
        }

        public void DevTriggerIncreaseAlertness()
        {
            MainControl.CurrentProgressScope().IncreaseAlertness(1);
        }

        /// <summary>
        /// Marks the node Depleted and refreshes widgets before queuing the completion event, so
        /// the node's state is already updated when the event plays.
        /// </summary>
        public void DevTriggerObjectiveCompleted(string nodeName)
        {
            var nodeId = MainControl.HeistProgress().NodeByName<HeistMapNode>(nodeName).id;
            MainControl.HeistProgress().states[nodeId].value = HeistNodeState.State.Depleted;
            UpdateCurrentNodes();
            MainControl.CurrentProgressScope().AddMapEvent(new HeistMapObjectiveCompleted(nodeName));
        }

        /// <summary>
        /// Inspect mode clears the active team and disables the select and team toggle entries. The
        /// other modes restore a team: the current active team, then _lastTeamState, then the first
        /// team state. The indexer throws if teamStates is empty. Mouse mode also takes the second
        /// branch. Selection and navigation are then recomputed for the new mode.
        /// </summary>
        public void SetMapMode(MapMode newMode)
        {
            _mapMode = newMode;
            if (_mapMode == MapMode.GamepadInspect)
            {
                SetActiveTeam(HeistTeam.None);
                SetInspectGamepadBarState();
            }
            else
            {
                var lastTeamState = MainControl.HeistProgress().GetActiveTeam()
                    ?? _lastTeamState
                    ?? MainControl.HeistProgress().teamStates[0];

                SetActiveTeam(lastTeamState?.teamType ?? HeistTeam.None);
                SetNormalGamepadBarState();
            }

            SetSelected(GetInitSelection());
            UpdateNodesNavigation();
        }

        /// <summary>
        /// Select and team switching are disabled in inspect mode, because there is no active team.
        /// </summary>
        private void SetInspectGamepadBarState()
        {
            _gamepadBarState.ById("common_select").SetEnabled(false);
            _gamepadBarState.ById("heist_map_team_toggle").SetEnabled(false);
        }

        private void SetNormalGamepadBarState()
        {
            _gamepadBarState.ById("common_select").SetEnabled(true);
            _gamepadBarState.ById("heist_map_team_toggle").SetEnabled(true);
        }

        /// <summary>
        /// Exactly one of the open and close entries is enabled, according to assetsState.
        /// </summary>
        private void UpdateAssetsGamepadBarIcons()
        {
            _gamepadBarState.ById("heist_map_assets_open").SetEnabled(!assetsState);
            _gamepadBarState.ById("heist_map_assets_close").SetEnabled(assetsState);
        }

        /// <summary>
        /// While the panel is open, navigate and close show. While it is closed, only open shows.
        /// </summary>
        private void UpdateObjectivesGamepadBarIcons()
        {
            _gamepadBarState.ById("heist_map_objectives_open").SetEnabled(!objectivesState);
            _gamepadBarState.ById("heist_map_objectives_navigate").SetEnabled(objectivesState);
            _gamepadBarState.ById("heist_map_objectives_close").SetEnabled(objectivesState);
        }

        /// <summary>
        /// The deck builder and character screen entries show only when the active team's stats
        /// control has the matching button. With no active team, both are hidden.
        /// </summary>
        private void UpdateTeamGamepadBarIcons()
        {
            var activeTeam = MainControl.HeistProgress().GetActiveTeam();
            if (activeTeam != null)
            {
                var stat = StatsForTeam(activeTeam);
                var deckBuilderAvailable = stat.deckBuilderBtn != null;
                var characterScreenAvailable = stat.characterScreenBtn != null;
                _gamepadBarState.ById("heist_map_team_deckbuilder").SetEnabled(deckBuilderAvailable);
                _gamepadBarState.ById("heist_map_team_character_screen").SetEnabled(characterScreenAvailable);
            }
            else
            {
                _gamepadBarState.ById("heist_map_team_deckbuilder").SetEnabled(false);
                _gamepadBarState.ById("heist_map_team_character_screen").SetEnabled(false);
            }
        }

        /// <summary>
        /// Enable shows outside inspect mode and disable shows inside it.
        /// </summary>
        private void UpdateInspectGamepadBarIcons()
        {
            _gamepadBarState.ById("heist_map_inspect_enable").SetEnabled(_mapMode != MapMode.GamepadInspect);
            _gamepadBarState.ById("heist_map_inspect_disable").SetEnabled(_mapMode == MapMode.GamepadInspect);
        }

        /// <summary>
        /// Widgets outside the current stages get navigation turned off and current ones get it
        /// turned on, both for the current map mode. The off pass runs first, so a widget in both
        /// sets ends up on.
        /// </summary>
        private void UpdateNodesNavigation()
        {
            var activeNodes = _currentNodes.ToList();
            _uiNodes.Except(_currentNodes).ToList().ForEach(
                (node) =>
                {
                    node.UpdateNavigation(_mapMode, false);
                });
            activeNodes.ForEach(
                (node) =>
                {
                    node.UpdateNavigation(_mapMode, true);
                });
        }

        /// <summary>
        /// Runs on control scheme changes. Gamepad enters normal mode and selects the initial node.
        /// Keyboard and mouse enters Mouse mode and clears the selection. Other scheme names only
        /// refresh navigation and the cursor.
        /// </summary>
        protected override void PlayerInputInit(PlayerInput playerInput)
        {
            switch (playerInput.currentControlScheme)
            {
                case "Gamepad":
                    SetMapMode(MapMode.GamepadNormal);
                    var initialSelection = GetInitSelection();
                    if (initialSelection != null)
                    {
                        SetSelected(initialSelection);
                    }

                    break;
                case "Keyboard&Mouse":
                    SetMapMode(MapMode.Mouse);
                    SetSelected(null);
                    break;
            }

            UpdateNodesNavigation();
            UpdateCursor();
        }

        /// <summary>
        /// Returns null while interaction is off. Mouse mode keeps whatever is selected. Normal
        /// mode keeps a selected node that is activable and visible, else the first such widget,
        /// else null.
        /// </summary>
        public override GameObject GetInitSelection()
        {
            if (!interaction)
                return null;
            
            var eventSelected = EventSystem.current.currentSelectedGameObject;
            var uiNodeSelected = eventSelected != null ? eventSelected.GetComponent<NodeItemControl>() : null;
            switch (_mapMode)
            {
                case MapMode.Mouse:
                {
                    return eventSelected;
                }
                case MapMode.GamepadNormal:
                {
                    if (uiNodeSelected != null && uiNodeSelected.activable && uiNodeSelected.visible)
                    {
                        return uiNodeSelected.gameObject;
                    }

                    var uiNode = _uiNodes.FirstOrDefault(node => node.activable && node.visible);
                    if (uiNode != null)
                    {
                        return uiNode.gameObject;
                    }

                    return null;
                }
                // Inspect mode keeps a selected node widget. Otherwise it uses the current widget
                // at the last team's lastNodeId; without a last team, it uses the first widget in
                // Active state. If nothing matches, it falls back to the first current widget, and
                // First throws when there are none.
                case MapMode.GamepadInspect:
                    if (uiNodeSelected != null)
                    {
                        return uiNodeSelected.gameObject;
                    }

                    var currentUiNode = _currentNodes.FirstOrDefault(
                        node => node.state.value == HeistNodeState.State.Active);
                    // When _lastTeamState is set, its lookup replaces the Active-state result even
                    // if it finds nothing. In that case the First fallback below is used.
                    if (_lastTeamState != null)
                    {
                        currentUiNode = _currentNodes.FirstOrDefault(
                            node => node.dataNode.id == _lastTeamState.lastNodeId);
                    }

                    if (currentUiNode is null)
                    {
                        currentUiNode = _currentNodes.First();
                    }

                    return currentUiNode.gameObject;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Moves the active team's last node to the typed node and refreshes widgets.
        /// positionNodeId is left unchanged.
        /// </summary>
        public void DevMoveTeam()
        {
            var nodeName = devMoveTeamInput.text;
            var activeTeam = MainControl.HeistProgress().GetActiveTeam();
            var dataNode = MainControl.HeistProgress().NodeByName(nodeName);
            activeTeam.lastNodeId = dataNode.id;
            activeTeam.lastDataNode = dataNode as HeistMapNode;
            UpdateCurrentNodes();

            // Deactivating and reactivating the team reruns MarkActivableNodes, so the flags from
            // the old node are cleared and new ones come from the new node.
            SetActiveTeam(HeistTeam.None);
            SetActiveTeam(activeTeam.teamType);
        }

        /// <summary>
        /// Commits the heist into progress and saves, the same as SkipHeist.
        /// </summary>
        public void ExitSimulator()
        {
            MainControl.currentProgress.CommitHeist(MainControl);
            MainControl.SaveProgress();
        }

        public void PlayCurrentStageMusic()
        {
            // The last entry of currentStages chooses the music. Last throws when the list is
            // empty.
            var stageKey = MainControl.HeistProgress().currentStages.Last();
            var stage = stages[stageKey];
            MainControl.SetCurrentMusic(stage.soundEventName);
        }
        
        public void SkipHeist()
        {
            MainControl.currentProgress.CommitHeist(MainControl);
            MainControl.SaveProgress();
        }

        /// <summary>
        /// Converts the item's rect centre into the content's local space, then adds the content
        /// size scaled by its pivot. The point is then measured from the content's bottom-left
        /// corner. For example, content 2000×1000 with pivot (0.5, 0.5) and the item at (200, -100)
        /// gives (1200, 400).
        /// </summary>
        public void ScrollRectFocusOnTransform(RectTransform itemTransform, bool instant)
        {
            var localPoint = (Vector2) scrollView.content.InverseTransformPoint(
                itemTransform.transform.TransformPoint(itemTransform.rect.center));
            var pivotAdjustment = scrollView.content.rect.size;
            pivotAdjustment.Scale(scrollView.content.pivot);
            var requestedPoint = localPoint + pivotAdjustment;
            ScrollRectFocusAtPoint(requestedPoint, instant);
        }

        /// <summary>
        /// Any running focus is stopped first, so only one scroll animation writes the position.
        /// Instant jumps straight there. Otherwise a coroutine moves over one second and is kept so
        /// later requests or panning can stop it.
        /// </summary>
        public void ScrollRectFocusAtPoint(Vector2 point, bool instant)
        {
            if (_focusCoroutine != null)
            {
                StopCoroutine(_focusCoroutine);
                _focusCoroutine = null;
            }

            if (instant)
            {
                ScrollViewFocusFunctions.FocusAtPoint(scrollView, point);
            }
            else
            {
                var duration = 1f;
                _focusCoroutine = StartCoroutine(ScrollViewFocusFunctions.FocusAtPointCoroutine(scrollView, point, duration));
            }
        }
    }
}
