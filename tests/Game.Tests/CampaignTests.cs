/*
 * Drives the campaign end to end through a GameRun. Each test starts from a fresh game, clicks
 * buttons and performs input actions as a player would, and waits frame by frame for the expected
 * screen. It then checks progress states, objectives and saves, and asserts that the engine logged
 * no errors. The shared helpers build on each other in order: PlayEvent plays a hub event's
 * dialogue. EndFirstHeist chains a new game, the contact event, a hacking capture and the exit.
 * StartIntermission2 continues from there through the debrief. HeistMapTests and HackingTests
 * supply the heist and hacking steps.
 */
using System.Linq;
using Agents.BlackMarket;
using Agents.DeckBuilder;
using Agents.HeistEvents.Dialogue;
using Agents.HeistMap;
using Agents.Hub;
using Agents.MainMenu;
using Agents.Masterplan;
using Agents.PauseMenu;
using Agents.WorldMap;
using Agents.WorldMap.MissionModal;
using AlvoNia.Agents.CharacterScreen;
using AlvoNia.Agents.Riviera;
using CALRIVAN.Generics;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class CampaignTests
    {
        /// <summary>
        /// Waits until the active screen is a T in the Resumed state. When a name is given, the
        /// screen must also be named that name plus the "(Clone)" suffix. This way a screen that is
        /// still opening, or another screen of the same type, is not returned. Until fails the test
        /// if this never happens within its time limit.
        /// </summary>
        private static T Open<T>(GameRun run, string name = null) where T : ScreenControl
        {
            run.Until(() => run.Main.activeScreen is T screen && screen.state == ScreenControl.State.Resumed && (name == null || screen.name == name + "(Clone)"));
            return (T)run.Main.activeScreen;
        }

        /// <summary>
        /// Clicking Play is what shows the profile slots. The first slot is the one NewGame starts
        /// in, so its save entry reflects the progress stored by these tests.
        /// </summary>
        private static MainMenuProfileSlot SavedSlot(MainMenuControl menu)
        {
            Click(menu.menuButtonsGroup.transform.Find("Play"));
            return menu.profileSlotsList[0].save;
        }

        /// <summary>
        /// Find takes a child path under the scroll view's content, so event and heist entries are
        /// looked up by their object names.
        /// </summary>
        private static GameObject Content(ScrollRect scrollView, string name) => scrollView.content.Find(name).gameObject;

        private static T PlayEvent<T>(GameRun run, HubControl hub, string eventName) where T : ScreenControl
        {
            // Events are activated by pointer: the mouse is placed over the entry's position and
            // UI/Click is performed.
            Mouse.current.position.value = Content(hub.scrollView, eventName).transform.position;
            Perform(run, "UI/Click");
            // The debrief opens a simple screen that is closed with Finish. Any other event name
            // is expected to open the contact's two-line dialogue, so passing a different event
            // here fails the dialogue asserts.
            if (eventName == "debrief")
                Click(Open<SimpleScreenControl>(run), "Finish");
            else
            {
                var dialogue = Open<DialogueControl>(run);
                var lines = dialogue.GetComponent<DialogueView>().textContent.transform;
                // Compares the speaker and the first line as one tuple, so a mismatch reports
                // both. Passing true to GetComponentInChildren includes inactive text objects.
                Assert.Equal(("Contact", "We have a job. A bank, a vault and no questions."), (dialogue.rightActorTitleText.text, lines.GetChild(0).GetComponentInChildren<TMP_Text>(true).text));
                // Each UI/Submit advances the dialogue. The first reveals the reply checked below,
                // and the second ends the dialogue and hands over to the next screen.
                Perform(run, "UI/Submit");
                Assert.Equal("Count me in. I'll look at the map.", lines.GetChild(1).GetComponentInChildren<TMP_Text>(true).text);
                Perform(run, "UI/Submit");
            }
            return Open<T>(run);
        }

        private static void ExitHeist(GameRun run)
        {
            // Works for whichever heist the team is in: it waits until the map reports interaction
            // is on, then submits the node named exit through HeistMapTests.
            run.Until(() => HeistMapTests.Map(run.Main) is { interaction: true });
            HeistMapTests.Submit(run, "exit");
        }

        /// <summary>
        /// Plays the whole first heist. The contact event unlocks heist_1, capturing the end node
        /// completes its objective, and the dialog's primary button leaves the hacking. Exiting
        /// then commits the heist, after which the world map comes back.
        /// </summary>
        private static WorldMapControl EndFirstHeist(GameRun run)
        {
            PlayEvent<WorldMapControl>(run, run.NewGame(), "contact");
            HeistMapTests.EnterHeist(run);
            HackingTests.Play(run, HackingTests.Hack(run), "capture", "end");
            Click(HackingTests.Dialog(run, "Objectives complete").primaryBtn);
            ExitHeist(run);
            return Open<WorldMapControl>(run);
        }

        private static void StartIntermission2(GameRun run)
        {
            // Back leads from the returned world map to the hub, where the now-enabled debrief
            // ends intermission 1. The next intermission opens straight into the heist map rather
            // than the hub.
            Click(EndFirstHeist(run), "Back");
            PlayEvent<HeistMapControl>(run, Open<HubControl>(run), "debrief");
        }

        [Fact]
        public void NewGameRunsTheFirstIntermissionToTheHubWithItsObjectivesAndAchievement()
        {
            // The using declaration disposes the run at the end of the test, which resets the
            // engine and deletes its save folder.
            using var run = new GameRun();
            var hub = run.NewGame();
            var main = run.Main;
            // A fresh game has already run the first intermission's opening steps: the market is
            // at initial, and both the intro variable and the character_state node are done.
            Assert.Equal("initial", main.CurrentProgressScope().GetCurrentMarketStateId());
            Assert.Equal("done", main.ProgressState("VARIABLE::intro"));
            Assert.Equal("done", main.ProgressState("NODE::character_state"));
            // Starting a new game alone must unlock the i_know_a_guy achievement.
            SteamUserStats.GetAchievement("i_know_a_guy", out var unlocked);
            Assert.True(unlocked);
            // Single fails if the hub lists anything besides the contact objective. Its Active
            // animator flag marks it as the current objective.
            var item = hub.objectivesList.items.Single();
            Assert.Equal("contact", item.Key);
            Assert.Equal("Meet the contact", item.Value.title.text.text);
            Assert.True(item.Value.GetComponent<Animator>().GetBool("Active"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHubButtonsOpenTheirScreensItsObjectivesToggleAndItsEnabledEventPlaysToTheWorldMap()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            // Each hub button must open exactly one helper screen of the listed type. Dismissing
            // it before the next click keeps activeScreenHelpers at a single entry.
            foreach (var (button, screen) in new[] { ("DeckBuilder", typeof(DeckBuilderControl)), ("CharacterScreen", typeof(CharacterScreenControl)), ("BlackMarket", typeof(BlackMarketControl)) })
            {
                Click(hub, "Buttons/" + button);
                Assert.IsType(screen, run.Main.activeScreenHelpers.Single());
                run.Main.DismissHelperScreen();
            }
            Perform(run, "Hub/ToggleObjectives");
            Assert.True(hub.objectivesList.animator.GetBool("Collapsed"));
            // Only the enabled contact event shows a marker. Debrief is listed but not yet
            // enabled, so its marker stays hidden.
            Assert.True(Content(hub.scrollView, "contact").transform.Find("Marker").gameObject.activeSelf);
            Assert.False(Content(hub.scrollView, "debrief").transform.Find("Marker").gameObject.activeSelf);
            var map = PlayEvent<WorldMapControl>(run, hub, "contact");
            // Playing contact marks it done and enables heist_1. heist_1 then joins the world
            // map's objectives after contact, and contact is no longer Active.
            Assert.Equal("done", run.Main.ProgressState("EVENT::contact"));
            Assert.Equal("enabled", run.Main.ProgressState("HEIST::heist_1"));
            Assert.Equal(new[] { "contact", "heist_1" }, map.objectivesList.items.Keys);
            Assert.False(map.objectivesList.items["contact"].GetComponent<Animator>().GetBool("Active"));
            // Back returns to the hub, and the hub's WorldMap button must reopen a world map
            // screen.
            Click(map, "Back");
            Click(Open<HubControl>(run), "Buttons/WorldMap");
            Open<WorldMapControl>(run);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheWorldMapFocusesOpensRivieraAndItsMissionModalStartsTheHeist()
        {
            using var run = new GameRun();
            Click(run.NewGame(), "Buttons/WorldMap");
            var map = Open<WorldMapControl>(run);
            // The world map opens scrolled a quarter of the way along both axes. The Focus action
            // then selects the heist_1 entry.
            Assert.Equal(new Vector2(0.25f, 0.25f), map.scrollView.normalizedPosition);
            Perform(run, "WorldMap/Focus");
            Assert.Equal("heist_1", EventSystem.current.currentSelectedGameObject.name);
            Perform(run, "WorldMap/ToggleObjectives");
            Assert.True(map.objectivesList.animator.GetBool("Collapsed"));
            // Riviera opens its own screen, and Back must return to a resumed world map. The map
            // is looked up again because Open returns whatever instance is now active.
            Click(map, "Riviera");
            Click(Open<RivieraControl>(run), "Back");
            map = Open<WorldMapControl>(run);
            // Clicking heist_1 opens the mission modal as a helper. Its closing X must dismiss it
            // without starting the heist; HeistMapTests.EnterHeist then starts the heist.
            Click(Content(map.scrollView, "heist_1").transform);
            Click(run.Helper<MissionModalControl>().dialog.closingX);
            Assert.Empty(run.Main.activeScreenHelpers);
            HeistMapTests.EnterHeist(run);
            // A started heist records its id and places the first team at the start node.
            Assert.Equal("heist_1", run.Main.HeistProgress().heistId);
            Assert.Equal("start", run.Main.HeistProgress().teamStates[0].lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CommittingTheHeistMergesItAndRunsItsOutNodesBackToTheWorldMap()
        {
            using var run = new GameRun();
            // EndFirstHeist already waits for the world map, so the committed heist can be checked
            // at once: no heist is active, the heist and its objective are done, and the debrief
            // event is enabled.
            EndFirstHeist(run);
            var main = run.Main;
            Assert.False(main.currentProgress.activeHeist);
            Assert.Equal("done", main.ProgressState("HEIST::heist_1"));
            Assert.Equal("done", main.ProgressState("OBJECTIVE::heist_1"));
            Assert.Equal("enabled", main.ProgressState("EVENT::debrief"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheDebriefEndsTheIntermissionAndTheNextOneForcesItsHeist()
        {
            using var run = new GameRun();
            StartIntermission2(run);
            var main = run.Main;
            // After the debrief the campaign moves to intermission_2, closes intermission_1 and
            // starts heist_2 right away. A wait node stays active meanwhile, and escape is the
            // only objective.
            Assert.Equal("intermission_2", main.currentProgress.currentIntermissionId);
            Assert.Equal("done", main.ProgressState("NODE::intermission_1"));
            Assert.Equal("heist_2", main.HeistProgress().heistId);
            Assert.Equal("active", main.ProgressState("NODE::wait_heist_2"));
            Assert.Equal(new[] { "escape" }, main.ProgressObjectives());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheLastHeistFinishesTheGameAndTheFinishedSlotOpensTheCredits()
        {
            using var run = new GameRun();
            StartIntermission2(run);
            // heist_2 is the last heist. Exiting it from the start node ends the game, clears the
            // current progress and marks save slot 0 finished.
            Assert.Equal("start", run.Main.HeistProgress().GetActiveTeam().lastNodeId);
            ExitHeist(run);
            var menu = Open<MainMenuControl>(run);
            Assert.Null(run.Main.currentProgress);
            Assert.True(run.Main.saveSlots[0].finished);
            // A finished slot shows Game complete as its location, and clicking it opens the
            // Credits helper.
            var slot = SavedSlot(menu);
            Assert.Equal("Game complete", slot.locationTranslate.GetComponent<TextMeshProUGUI>().text);
            Click(slot);
            Assert.Equal("Credits(Clone)", run.Main.activeScreenHelpers.Single().name);
            Assert.Empty(Engine.Errors);
            // Starting again rebuilds the scene and reads the slot back from the same save folder,
            // so the finished label and flag must survive the restart.
            Assert.Equal("Game complete", SavedSlot((MainMenuControl)run.Start().activeScreen).locationTranslate.GetComponent<TextMeshProUGUI>().text);
            Assert.True(run.Main.saveSlots[0].finished);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheMasterplanOpensFromTheHubAndThePauseMenuSwitchesTabsAndCloses()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            // The Masterplan opens as a helper over the hub. Its Database action selects the
            // Characters tab, and UI/Toggle with a value of 1 moves to the Heists tab.
            Click(hub, "Buttons/Masterplan");
            var masterplan = run.Helper<MasterplanControl>();
            Perform(run, "Masterplan/Database");
            Assert.Equal("Characters", masterplan.tabController.SelectedTab.tabTag);
            Perform(run, "UI/Toggle", 1f);
            Assert.Equal("Heists", masterplan.tabController.SelectedTab.tabTag);
            // UI/Cancel closes the helper and must leave the hub Resumed. When the Masterplan is
            // opened from the pause menu instead, Cancel must return to a resumed pause menu.
            Perform(run, "UI/Cancel");
            Assert.Empty(run.Main.activeScreenHelpers);
            Assert.Equal(ScreenControl.State.Resumed, hub.state);
            Perform(run, "UI/Pause");
            Click(run.Helper<PauseMenuControl>(), "Masterplan");
            Assert.NotNull(run.Helper<MasterplanControl>());
            Perform(run, "UI/Cancel");
            Assert.Equal(ScreenControl.State.Resumed, run.Helper<PauseMenuControl>().state);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ContinuingASlotSavedInTheHeistResumesTheHeistWithTheEventStillEnabled()
        {
            using var run = new GameRun();
            // The heist is entered without playing the contact event, so the save taken inside it
            // still has contact enabled. Waiting for the saving screen to hide lets the save
            // finish before the restart.
            run.NewGame();
            HeistMapTests.EnterHeist(run);
            run.Until(() => !run.Main.savingScreen.gameObject.activeSelf);
            var slot = SavedSlot((MainMenuControl)run.Start().activeScreen);
            // The slot's location label names the heist, and continuing from it must reopen the
            // heist map.
            Assert.Equal("The first job", slot.locationTranslate.GetComponent<TextMeshProUGUI>().text);
            Click(slot);
            Open<HeistMapControl>(run);
            Assert.Equal("heist_1", run.Main.HeistProgress().heistId);
            Assert.Equal("enabled", run.Main.ProgressState("EVENT::contact"));
            Assert.Empty(Engine.Errors);
        }
    }
}
