/*
 * Plays story events on the heist map: dialogue, dialogue decisions, multiple choice and
 * cutscenes. PastCombat uses the HeistMapTests helpers to reach the map, enter the combat node and
 * finish it, leaving the map interactive. Open clicks a map node by placing the mouse over its
 * transform, then waits until a screen of the requested type is active and resumed. Text reads the
 * first TMP_Text under a component, including inactive ones.
 */
using System.Linq;
using Agents.HeistEvents.Choice;
using Agents.HeistEvents.Combat.EncounterResult;
using Agents.HeistEvents.Cutscene;
using Agents.HeistEvents.Dialogue;
using Agents.Main;
using Agents.PauseMenu;
using Agents.SettingsMenu;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;
using static Game.Tests.HeistMapTests;

namespace Game.Tests
{
    public class StoryTests
    {
        private static MainControl PastCombat(GameRun run)
        {
            var main = HeistMap(run);
            Submit(run, "combat");
            Event(run, "Combat");
            // The combat node is finished directly instead of being played, and the map must
            // accept input again before returning.
            main.FinishActiveNode();
            run.Until(() => Map(main) is { interaction: true });
            return main;
        }

        private static T Open<T>(GameRun run, string node) where T : ScreenControl
        {
            // The mouse is moved onto the node first, so that the following UI/Click lands on it.
            Mouse.current.position.value = Node(run.Main, node).transform.position;
            run.Main.InputActions().FindAction("UI/Click").Perform();
            run.Until(() => run.Main.activeScreen is T { state: ScreenControl.State.Resumed });
            return (T)run.Main.activeScreen;
        }

        private static string Text(Component component) => component.GetComponentInChildren<TMP_Text>(true).text;

        [Fact]
        public void DialogueLinesShowOnTheSpeakersSideAndAdvanceOnSubmitOnClickAndByThemselves()
        {
            using var run = new GameRun();
            var main = PastCombat(run);
            main.OpenSettingsScreen();
            // Auto-advance is enabled before the dialogue opens, so after the click the dialogue
            // reaches its three choices with no further input.
            run.Helper<SettingsMenuControl>().autoadvanceDialoguesToggle.isOn = true;
            run.Helper<SettingsMenuControl>().backButton.onClick.Invoke();
            var dialogue = Open<DialogueControl>(run, "dialogue");
            var lines = dialogue.GetComponent<DialogueView>().textContent.transform;
            // The guard is on the right, so his lines use the right bubble, while Alex's reply
            // uses the left one.
            Assert.Equal(("Guard", "Alex"), (dialogue.rightActorTitleText.text, dialogue.leftActorTitleText.text));
            Assert.Equal(("TextBubbleRight(Clone)", "Hey! Nobody's allowed past this gate."), (lines.GetChild(0).name, Text(lines.GetChild(0))));
            // Submit advances to the second line, and a click inside the ClickArea advances to the
            // third.
            Perform(run, "UI/Submit");
            Assert.Equal(("TextBubbleLeft(Clone)", "Move aside, I'm in a hurry."), (lines.GetChild(1).name, Text(lines.GetChild(1))));
            Mouse.current.position.value = dialogue.UI.transform.Find("ClickArea").position + new Vector3(900, -500);
            Perform(run, "UI/Click");
            Assert.Equal("Watch your tone, or I call the others.", Text(lines.GetChild(2)));
            run.Until(() => dialogue.currentChoices.Count == 3);
            Assert.Equal("2", main.ProgressState("VARIABLE::guard_mood"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void DialogueDecisionShowsItsOptionsAppliesTheLootAndItsNamedExitTakesTheMatchingWay()
        {
            using var run = new GameRun();
            var main = PastCombat(run);
            var dialogue = Open<DialogueControl>(run, "dialogue");
            // Three submits step through the lines up to the choices.
            for (var i = 0; i < 3; i++) Perform(run, "UI/Submit");
            var options = dialogue.currentChoices.ToArray();
            Assert.Equal(new[] { "Ask where the vault is", "Show him the keycard", "Hand over the keys. Now." }, options.Select(o => Text(o.choiceTextTranslate)));
            // The keycard option is not interactable and shows its missing prerequisite, while the
            // third option is the special choice leading to Combat.
            Assert.Equal((false, "Keycard"), (options[1].button.interactable, options[1].prerequisiteNameplate.text.text));
            Assert.Equal(("DialogueSpecialChoice(Clone)", "Combat"), (options[2].name, options[2].outcomeEventNameplate.text.text));
            var money = main.CurrentProgressScope().GetMoney();
            Submit(run, options[2].gameObject);
            // Taking that option adds 100 money. Back on the map, guard_alerted is set and the
            // team's last node is break_2.
            Assert.Equal(money + 100, main.CurrentProgressScope().GetMoney());
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal("1", main.ProgressState("VARIABLE::guard_alerted"));
            Assert.Equal("break_2", main.HeistProgress().GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void MultipleChoiceDrawsItsTextShowsItsOptionsFailsOnTheLastHPAndExitsWithItsLoot()
        {
            using var run = new GameRun();
            var main = PastCombat(run);
            // A toggle is performed on the map, and the map must accept input again before the
            // choice node is opened.
            Perform(run, "UI/Toggle");
            run.Until(() => Map(main) is { interaction: true });
            var choice = Open<ChoiceControl>(run, "choice");
            var view = choice.GetComponent<ChoiceView>();
            Assert.Equal("The vault", Text(view.assignmentTitleTranslate));
            Perform(run, "UI/Submit");
            Assert.Equal("The vault door stands ajar. Guards are closing in.", Text(view.assignmentTextDrawer));
            run.Until(() => view.choicesGroup.alpha == 1);
            // The second option is locked and shows Hacking, while the image, the guards animation
            // and the first actor's idle pose are checked together.
            Assert.Equal((false, "Hacking"), (view.choiceButtons[1].button.interactable, view.choiceButtons[1].outcomeEventNameplate.text.text));
            Assert.Equal(("Vault", PlayState.Playing, "ready"), (choice.currentImage.name, choice.animations["guards"].state, choice.actors[0].skeletonAnimation.AnimationName));
            var hp = main.CurrentProgressScope().GetCharacter("Alex").HP;
            // The third option is taken and closed through the result screen, and Alex's HP must
            // be the same as before.
            view.choiceButtons[2].button.onClick.Invoke();
            run.Helper<EventResultControl>().mainButton.onClick.Invoke();
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal(hp, main.CurrentProgressScope().GetCharacter("Alex").HP);

            // The node is opened a second time. The first option lists a single loot item, Gold
            // bars, and sets vault_looted.
            choice = Open<ChoiceControl>(run, "choice");
            Perform(run, "UI/Submit");
            run.Until(() => choice.GetComponent<ChoiceView>().choicesGroup.alpha == 1);
            choice.GetComponent<ChoiceView>().choiceButtons[0].button.onClick.Invoke();
            Assert.Equal("Gold bars", Text(choice.outcomeListItems.Single().lootItemControl));
            run.Until(() => Map(main) is { interaction: true });
            Assert.Equal("1", main.ProgressState("VARIABLE::vault_looted"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACutscenePlaysToItsEndShowsSubtitlesAndEscapeOpensItsOwnPauseWhichSkipsItToTheNextEvent()
        {
            using var run = new GameRun();
            run.NewGame();
            run.StartHeist();
            var main = run.Main;
            Event(run, "Cutscene");
            // The opening time is recorded so that the map must not return before the full
            // CutsceneDuration.
            var opened = Time.time;
            run.Until(() => Map(main) is { interaction: true });
            Assert.True(Time.time - opened >= Start.StoryPrefabs.CutsceneDuration);
            // After the opening cutscene, the team still stands on the start node.
            Assert.Equal("start", main.HeistProgress().GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Submit(run, "hacking");
            // Entering the hacking node plays a cutscene, and the test waits until its subtitles
            // show non-empty text.
            run.Until(() => main.activeScreen is CutsceneControl cutscene && Text(cutscene.subtitles.transform) != "");
            var subtitles = ((CutsceneControl)main.activeScreen).subtitles;
            Assert.Equal("The vault is on the other side of this wall.", Text(subtitles.transform));
            // Cancel during a cutscene opens its own pause helper rather than the main pause menu.
            // Its Skip must reach the Hacking event more than a second before the full duration.
            Perform(run, "UI/Cancel");
            Assert.IsType<CutscenePauseControl>(main.activeScreenHelpers.Single());
            var skipped = Time.time;
            main.activeScreenHelpers[0].UI.transform.Find("Skip").GetComponent<Button>().onClick.Invoke();
            Event(run, "Hacking");
            Assert.True(Time.time - skipped < Start.StoryPrefabs.CutsceneDuration - 1);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ThePauseMenuSkipsACutsceneAtOnce()
        {
            using var run = new GameRun();
            run.NewGame();
            run.StartHeist();
            var main = run.Main;
            Event(run, "Cutscene");
            Perform(run, "UI/Pause");
            // The main pause menu opened over a cutscene shows its skip button, which must end the
            // cutscene with the same one-second margin.
            var (skip, skipped) = (run.Helper<PauseMenuControl>().skipCutsceneBtn, Time.time);
            Assert.True(skip.activeSelf);
            skip.GetComponent<Button>().onClick.Invoke();
            run.Until(() => Map(main) is { interaction: true });
            Assert.True(Time.time - skipped < Start.StoryPrefabs.CutsceneDuration - 1);
            Assert.Empty(Engine.Errors);
        }
    }
}
