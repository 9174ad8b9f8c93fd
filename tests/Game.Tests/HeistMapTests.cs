/*
 * End-to-end tests drive a GameRun through a heist map by starting a new game, entering a heist,
 * skipping the intro cutscene, then picking nodes by submit or mouse click and finishing or
 * failing the event each opens. The static helpers chain: HeistMap calls NewGame and then
 * EnterHeist, Event and the map checks poll with run.Until, and Run finishes a node and returns to
 * an interactive map. Each test then checks heist progress, map widgets, save slots or the next
 * screen, and ends by asserting that Engine.Errors stayed empty.
 */
using System.Linq;
using Agents.HeistEvents;
using Agents.HeistEvents.Exit;
using Agents.HeistMap;
using Agents.HeistMap.Nodes;
using Agents.Hub;
using Agents.Main;
using Agents.MainMenu;
using Agents.PauseMenu;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HeistMapTests
    {
        /// <summary>
        /// Starts a fresh game before entering, so the returned MainControl is run.Main with no
        /// earlier heist progress.
        /// </summary>
        internal static MainControl HeistMap(GameRun run)
        {
            run.NewGame();
            return EnterHeist(run);
        }

        /// <summary>
        /// Starting a heist first opens the Cutscene event, so it has to be skipped before the map
        /// appears. The wait is on interaction rather than on the map existing, because the map can
        /// be active yet still locked.
        /// </summary>
        internal static MainControl EnterHeist(GameRun run)
        {
            run.StartHeist();
            SkipCutscene(run);
            run.Until(() => Map(run.Main) is { interaction: true });
            return run.Main;
        }

        /// <summary>
        /// Yields null when another screen is active, so a pattern such as `is { interaction: true
        /// }` simply fails and Until keeps polling.
        /// </summary>
        internal static HeistMapControl Map(MainControl main) => main.activeScreen as HeistMapControl;

        /// <summary>
        /// Searches the nodes of every stage by GameObject name; First throws when no node matches,
        /// so a wrong name fails the test at once.
        /// </summary>
        internal static NodeItemControl Node(MainControl main, string name) =>
            Map(main).stages.Values.SelectMany(stage => stage.nodes).First(node => node.name == name);

        internal static HeistEventScreenControl<Model, View> Event(GameRun run, string name)
        {
            // Instantiated prefabs carry a "(Clone)" suffix, so "Combat" matches "Combat(Clone)".
            // Waiting for Resumed ensures the screen has finished opening; the cast below gives
            // null if the screen is not that generic type.
            run.Until(() => run.Main.activeScreen is { state: ScreenControl.State.Resumed } screen && screen.name == name + "(Clone)");
            return run.Main.activeScreen as HeistEventScreenControl<Model, View>;
        }

        /// <summary>
        /// Order matters: the skip button belongs to the pause menu helper, which exists only after
        /// the pause action is performed during the cutscene.
        /// </summary>
        internal static void SkipCutscene(GameRun run)
        {
            Event(run, "Cutscene");
            GameRun.Perform(run, "UI/Pause");
            GameRun.Click(run.Helper<PauseMenuControl>().skipCutsceneBtn.transform);
        }

        internal static void Submit(GameRun run, string node) => GameRun.Submit(run, Node(run.Main, node).gameObject);

        /// <summary>
        /// Takes a node through the normal finish path and waits until the map is interactive
        /// again, leaving the team at the node that follows.
        /// </summary>
        private static void Run(GameRun run, string node, string screen)
        {
            Submit(run, node);
            Event(run, screen);
            run.Main.FinishActiveNode();
            run.Until(() => Map(run.Main) is { interaction: true });
        }

        /// <summary>
        /// Finds the pause-menu button by child name and invokes its click directly. The wait
        /// accepts any resumed screen except a map that is still locked, so a replayed cutscene
        /// after ResetHeist passes at once while a map passes only once it is interactive.
        /// </summary>
        private static void Pause(GameRun run, string button)
        {
            run.Main.InputActions().FindAction("UI/Pause").Perform();
            run.Helper<PauseMenuControl>().UI.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            run.Until(() => run.Main.activeScreen is { state: ScreenControl.State.Resumed } and not HeistMapControl { interaction: false });
        }

        /// <summary>
        /// Waits for the saving indicator to hide so the save has completed before the game
        /// restarts. run.Start returns a new MainControl, so callers must replace their old
        /// reference, as the continue test does.
        /// </summary>
        private static MainControl Continue(GameRun run)
        {
            run.Until(() => !run.Main.savingScreen.gameObject.activeSelf);
            var main = run.Start();
            ((MainMenuControl)main.activeScreen).profileSlotsList[0].save.GetComponent<Button>().onClick.Invoke();
            return main;
        }

        /// <summary>
        /// Reads where TeamA currently stands on the map.
        /// </summary>
        private static string TeamNode(MainControl main) => main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId;

        [Fact]
        public void StartingAHeistRunsToTheFirstBreakAndOpensTheMap()
        {
            // The using declaration disposes the GameRun when the test ends.
            using var run = new GameRun();
            var main = HeistMap(run);
            var map = Map(main);
            var progress = main.HeistProgress();
            Assert.True(progress.initRunFinished);
            Assert.True(progress.HasCheckpoint());
            Assert.Equal("start", progress.GetTeamState(HeistTeam.TeamA).lastNodeId);
            Assert.True(Node(main, "combat").activable);
            Assert.True(Node(main, "hacking").activable);
            // The choice node stays hidden until a later stage is unlocked; the afterevent test
            // checks that it becomes visible.
            Assert.False(Node(main, "choice").visible);
            Assert.Equal(2, map.teamPointerControls.Count);
            Assert.Equal("1/10", map.alertnessDisplayControl.alertCount.text);
            Assert.Equal("Deal with the guards", map.objectivesList.objectiveListItems.Single().title.text.text);
            Assert.True(map.assetsEmptyList.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AClickOnASelectableNodeMovesTheTeamAlongItsWaypointsAndOpensTheEvent()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            var pointer = Map(main).teamPointerControls[0].transform;
            var combat = Node(main, "combat");
            // The Click action uses the current mouse position, so placing it on the node's world
            // position makes the click land on that node.
            Mouse.current.position.value = combat.transform.position;
            main.InputActions().FindAction("UI/Click").Perform();
            var seen = new System.Collections.Generic.List<Vector3>();
            // Samples the pointer on every poll until the map is left, so the checks below can see
            // the path: one sample must pass a waypoint at y 800 with x above 400, and the last
            // sample must lie within 20 units of the combat node.
            run.Until(() =>
            {
                seen.Add(pointer.localPosition);
                return main.activeScreen is not HeistMapControl;
            });
            Assert.Contains(seen, p => p.y == 800 && p.x > 400);
            Assert.True(Vector3.Distance(combat.transform.localPosition, seen[^1]) < 20);
            Event(run, "Combat");
            Assert.Equal("combat", main.HeistProgress().GetActiveTeam().activeDataNode.name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AfterAnEventTheMapPlaysItsEventsUnlocksTheZoneChangesStageRaisesTheAlertAndSaves()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            Submit(run, "combat");
            Event(run, "Combat");
            // Alertness and the keycard asset change during the event, so returning to the map has
            // an alert state and an asset to show.
            main.CurrentProgressScope().IncreaseAlertness(8);
            main.CurrentProgressScope().AddAsset("keycard");
            main.FinishActiveNode();
            run.Until(() => Map(main) != null);
            var map = Map(main);
            // The map comes back locked while it plays its queued events; interaction opens only
            // after they are processed, which the next wait depends on.
            Assert.False(map.interaction);
            run.Until(() => map.interaction);
            Assert.All(main.HeistProgress().GetMapEvents(), e => Assert.True(e.processed));
            Assert.True(map.objectivesList.objectiveListItems.Single().objective.finished);
            Assert.Equal(HeistNodeState.State.Depleted, Node(main, "vault_lock").state.value);
            Assert.Equal(new[] { "Init", "Vault" }, main.HeistProgress().currentStages);
            Assert.True(Node(main, "choice").visible);
            Assert.True(map.alertnessDisplayControl.alertTextAlert.gameObject.activeSelf);
            Assert.Equal("Keycard", map.assetsList.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            // Reloading the slots checks the stored save, not the in-memory progress.
            main.LoadSaves();
            Assert.True(main.saveSlots[0].heistProgress.IsAlerted());
            Assert.All(main.saveSlots[0].heistProgress.GetMapEvents(), e => Assert.True(e.processed));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// The alertness given here decides the fork after the hack: 0 leads to route "1", and
        /// HeistProgress.MaxAlertness leads to route "2", as the two tests below assert.
        /// </summary>
        private static MainControl PastHacking(GameRun run, int alertness)
        {
            var main = HeistMap(run);
            main.HeistProgress().IncreaseAlertness(alertness);
            HackingTests.Hack(run).FinalizeNode();
            run.Until(() => Map(main) is { interaction: true });
            return main;
        }

        [Fact]
        public void TheRunTakesTheNormalBranchWritesAndSwitchesByAValueChangesTheCharacterStateAndUnlocksAnAchievement()
        {
            using var run = new GameRun();
            var main = PastHacking(run, 0);
            Assert.Equal("1", main.ProgressState("VARIABLE::route"));
            Assert.Equal("heist_1", main.CurrentProgressScope().GetCurrentCharacterStateId());
            Assert.Same(main.characterStateRegistry.states["heist_1"], main.CharacterState());
            // Queries the Steamworks achievement by its API name.
            Steamworks.SteamUserStats.GetAchievement("all_part_of_a_plan", out var achieved);
            Assert.True(achieved);
            Assert.Equal("break_2", main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AtFullAlertnessTheForkTakesItsAlertBranch()
        {
            using var run = new GameRun();
            var main = PastHacking(run, HeistProgress.MaxAlertness);
            Assert.Equal("2", main.ProgressState("VARIABLE::route"));
            Assert.Equal("break_2", main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TeamsSwitchByToggleAndByAClickOnTheirStatsAndThePanelsToggle()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            var map = Map(main);
            // Performing Toggle with 1f switches the active team to TeamB; combat stops being
            // activable because availability follows the active team.
            main.InputActions().FindAction("UI/Toggle").Perform(1f);
            Assert.Equal(HeistTeam.TeamB, main.HeistProgress().GetActiveTeam().teamType);
            Assert.True(map.teamPointerControls[1].GetComponent<Animator>().GetBool("active"));
            Assert.False(Node(main, "combat").activable);
            Mouse.current.position.value = map.teamStatsControls[0].transform.position;
            main.InputActions().FindAction("UI/Click").Perform();
            Assert.Equal(HeistTeam.TeamA, main.HeistProgress().GetActiveTeam().teamType);
            Assert.True(map.teamStatsControls[0].GetComponent<Animator>().GetBool("active"));
            Assert.True(Node(main, "combat").activable);
            // One toggle of each panel is expected to leave it expanded.
            main.InputActions().FindAction("HeistMap/ObjectivesToggle").Perform();
            main.InputActions().FindAction("HeistMap/AssetsToggle").Perform();
            Assert.False(map.objectivesAnimator.GetBool("Collapsed"));
            Assert.False(map.assetsAnimator.GetBool("Collapsed"));
            main.InputActions().FindAction("HeistMap/TeamDeckbuilder").Perform();
            Assert.IsType<Agents.DeckBuilder.DeckBuilderControl>(main.activeScreenHelpers.Single());
            // The deckbuilder is dismissed first so that Single finds only the character screen.
            main.DismissHelperScreen();
            main.InputActions().FindAction("HeistMap/TeamCharacterScreen").Perform();
            Assert.IsType<AlvoNia.Agents.CharacterScreen.CharacterScreenControl>(main.activeScreenHelpers.Single());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AFailedEventRollsBackAndThePauseMenuResetsToTheCheckpointOrTheHeistStart()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            Submit(run, "combat");
            Event(run, "Combat");
            // The run is rolled back before the node fails, so the team returns to "start" and no
            // run is left active.
            main.HeistProgress().RollbackRun();
            main.FailActiveNode();
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal("start", TeamNode(main));
            Assert.False(main.HeistProgress().activeRun);
            Run(run, "combat", "Combat");
            Submit(run, "dialogue");
            Event(run, "Dialogue");
            // The checkpoint is break_1, reached by the Run above, while ResetHeist goes back to
            // the start and replays the cutscene, which is why it is skipped again.
            Pause(run, "ResetHeistCheckpoint");
            Assert.Equal("break_1", TeamNode(main));
            Assert.False(main.HeistProgress().activeRun);
            Pause(run, "ResetHeist");
            SkipCutscene(run);
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal("start", TeamNode(main));
            Assert.Empty(main.HeistProgress().GetMapEvents());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AnExitEndsTheHeistAndTheIntermissionCarriesOnAndTheDemoExitOpensItsScreen()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            Run(run, "combat", "Combat");
            Submit(run, "exit");
            // A normal exit returns to the hub and marks both the heist and its hub node "done".
            run.Until(() => main.activeScreen is HubControl { state: ScreenControl.State.Resumed });
            Assert.False(main.currentProgress.activeHeist);
            Assert.Equal("done", main.ProgressState("HEIST::heist_1"));
            Assert.Equal("done", main.ProgressState("NODE::heist_1"));
            // Re-entering from the hub needs no NewGame; the same game continues.
            EnterHeist(run);
            Run(run, "combat", "Combat");
            Submit(run, "exit_demo");
            run.Until(() => main.activeScreen is ExitControl { state: ScreenControl.State.Resumed });
            Assert.False(main.currentProgress.activeHeist);
            // Clicks the exit screen's button found by the name "MainMenu".
            GameRun.Click(main.activeScreen, "MainMenu");
            run.Until(() => main.activeScreen is MainMenuControl { state: ScreenControl.State.Resumed });
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ContinuingASaveMadeDuringTheIntroOrOnTheMapResumesTheHeist()
        {
            using var run = new GameRun();
            // No cutscene is skipped here, so the save made during the intro resumes into the
            // cutscene, and SkipCutscene runs after Continue.
            run.NewGame();
            run.StartHeist();
            Event(run, "Cutscene");
            var main = Continue(run);
            SkipCutscene(run);
            run.Until(() => Map(main) is { interaction: true });
            Run(run, "combat", "Combat");
            main = Continue(run);
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal("break_1", TeamNode(main));
            Assert.True(Node(main, "dialogue").activable);
            Assert.True(Node(main, "choice").visible);
            Assert.Empty(Engine.Errors);
        }
    }
}
