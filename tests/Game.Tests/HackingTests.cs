/*
 * Plays the hacking encounter reached from the heist map's hacking node and checks how its cards,
 * nodes, turns and dialogs behave. Tests open the encounter through Hacking and play a card with
 * Play by selecting it in hand and clicking a node with the mouse. They end turns or answer
 * dialogs, each time waiting until the model is back in TurnControl. Hack, Play and Dialog are
 * shared with CampaignTests. The encounter starts with eleven nodes, a three-card hand and a turn
 * counter at 5 that counts down.
 */
using System.Linq;
using Agents.Common;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Dialog;
using Agents.HeistEvents.Hacking.Nodes;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class HackingTests
    {
        /// <summary>
        /// HeistMapTests.HeistMap brings the run to the heist map first, and Hack then enters the
        /// encounter from there.
        /// </summary>
        private static HackingControl Hacking(GameRun run)
        {
            HeistMapTests.HeistMap(run);
            return Hack(run);
        }

        internal static HackingControl Hack(GameRun run)
        {
            // Submitting the hacking node plays a cutscene, which is skipped. The encounter only
            // counts as ready once the model reaches TurnControl, not merely when the screen
            // appears.
            HeistMapTests.Submit(run, "hacking");
            HeistMapTests.SkipCutscene(run);
            run.Until(() => run.Main.activeScreen is HackingControl hacking && hacking.Model.CurrentState() == CardsBaseState.State.TurnControl);
            return (HackingControl)run.Main.activeScreen;
        }

        internal static void Play(GameRun run, HackingControl hacking, string card, string node, System.Action<HackingNodeControl> hovered = null, bool played = true)
        {
            // Submitting the card's view selects it and starts node selection. First throws if no
            // card in hand has that id.
            Submit(run, hacking.cardsControl.Hand().Cards().First(c => c.cardId == card).ObtainView().gameObject);
            // The mouse is first placed at a fixed point while the node selector activates. It is
            // then moved onto the target, whose hover flag must turn on before the click.
            Mouse.current.position.value = new Vector2(1800, 1000);
            run.Until(() => hacking.Model.nodeSelector.IsSelecting());
            var target = Node(hacking, node);
            Mouse.current.position.value = target.transform.position;
            run.Until(() => target.cursorHover);
            // The hovered callback runs while the node is hovered, so a test can check the node's
            // preview before the card applies.
            hovered?.Invoke(target);
            run.Main.InputActions().FindAction("UI/Click").Perform();
            // A refused play leaves the selector open, so callers pass played as false to skip
            // waiting for the card to resolve.
            if (played) run.Until(() => hacking.Model.ActivatedCard() == null && hacking.Model.CurrentState() == CardsBaseState.State.TurnControl);
        }

        private static HackingNodeControl Node(HackingControl hacking, string name) => hacking.Model.nodes.First(node => node.name == name);

        [Fact]
        public void TheEncounterOpensWithTheInitNodeCapturedItsNeighboursRevealedTheHandDrawnAndTheTurnsShown()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            // The init node starts captured. Its four listed neighbours are interactive, while
            // ravens is still invisible.
            Assert.Equal(11, hacking.Model.nodes.Count);
            Assert.Equal(HackingNodeState.Captured, Node(hacking, "init").CurrentStats().state);
            Assert.All(new[] { "end", "bridge", "relay", "barrier" }, name => Assert.Equal(HackingNodeState.Interactive, Node(hacking, name).CurrentStats().state));
            Assert.Equal(HackingNodeState.Invisible, Node(hacking, "ravens").CurrentStats().state);
            Assert.Equal(3, hacking.cardsControl.Hand().CardsCount());
            Assert.Equal("5", hacking.View.currentTurnIndicatorTMP.text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AHackLowersAStrengthCapturesAtZeroWithItsLootDestroysBelowZeroAndTheTrashDiscardsACard()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            var money = run.Main.CurrentProgressScope().GetMoney();
            // While hovered, bridge previews a capture, since hack takes its strength to zero.
            // Capturing it pays 50 in money, reveals ravens and opens the Loot dialog, which must
            // be closed before the next play.
            Play(run, hacking, "hack", "bridge", bridge => Assert.Equal(bridge.View.previewCapturedIcon, bridge.View.previewIconImage.sprite));
            Assert.Equal(HackingNodeState.Captured, Node(hacking, "bridge").CurrentStats().state);
            Assert.Equal(HackingNodeState.Interactive, Node(hacking, "ravens").CurrentStats().state);
            Assert.Equal(money + 50, run.Main.CurrentProgressScope().GetMoney());
            var dialog = (MessageDialogControl)run.Helper<DialogScreenHelper>().dialog;
            Assert.Equal("Loot", dialog.titleNameplate.text.text);
            dialog.primaryBtn.GetComponent<Button>().onClick.Invoke();
            // After capture is played on trash, both played cards sit in the garbage, hack first
            // and then capture.
            Play(run, hacking, "capture", "trash");
            Assert.Equal(new[] { "hack", "capture" }, hacking.cardsControl.Garbage().Cards().Select(card => card.cardId));
            Assert.Equal(HackingNodeState.Interactive, Node(hacking, "relay").CurrentStats().state);
            // Ending turn 5 moves the counter down to 4 and refills the hand to three cards.
            hacking.tableControl.endTurnBtn.onClick.Invoke();
            run.Until(() => hacking.Model.currentTurn == 4 && hacking.cardsControl.Hand().CardsCount() == 3 && hacking.Model.CurrentState() == CardsBaseState.State.TurnControl);
            // relay is destroyed rather than captured, because hack takes its strength below zero.
            Play(run, hacking, "hack", "relay");
            Assert.Equal(HackingNodeState.Destroyed, Node(hacking, "relay").CurrentStats().state);
            Assert.Empty(Engine.Errors);
        }

        internal static MessageDialogControl Dialog(GameRun run, string title)
        {
            // Waits for a resumed dialog helper and fails the test if its title differs, so the
            // title identifies which dialog the encounter opened.
            run.Until(() => run.Helper<DialogScreenHelper>() is { state: ScreenControl.State.Resumed });
            var dialog = (MessageDialogControl)run.Helper<DialogScreenHelper>().dialog;
            Assert.Equal(title, dialog.titleNameplate.text.text);
            return dialog;
        }

        [Fact]
        public void CapturingThePrimaryObjectiveOpensTheObjectiveCompleteDialogAndJackingOutFinishesTheNode()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            // Capturing the end node meets the objectives and ticks its collapsed checklist item.
            // The dialog's primary button then jacks out, and team A moves on to break_2.
            Play(run, hacking, "capture", "end");
            Assert.True(hacking.Model.objectivesCompleted);
            Assert.Equal("Checked", Node(hacking, "end").objectiveCollapsedItem.checkboxImage.sprite.name);
            Click(Dialog(run, "Objectives complete").primaryBtn);
            run.Until(() => run.Main.activeScreen is Agents.HeistMap.HeistMapControl { interaction: true });
            Assert.Equal("break_2", run.Main.HeistProgress().GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheJackOutButtonAndTheGamepadOpenTheJackOutDialogAndJackingOutWithoutTheObjectivesFails()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            var alertness = run.Main.HeistProgress().CurrentAlertness();
            Click(hacking.jackOutBtn);
            // The secondary button cancels and returns to the resumed hacking screen. The
            // gamepad's Cards/JackOut action opens the same dialog, and confirming without the
            // objectives raises alertness by one and leaves team A at start.
            Click(((JackOutDialogControl)Dialog(run, "Jack out?")).secondaryBtn);
            run.Until(() => run.Main.activeScreen == hacking && hacking.state == ScreenControl.State.Resumed);
            Gamepad.current = new Gamepad();
            run.Main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            run.Main.InputActions().FindAction("Cards/JackOut").Perform();
            Click(Dialog(run, "Jack out?").primaryBtn);
            run.Until(() => run.Main.activeScreen is Agents.HeistMap.HeistMapControl { interaction: true });
            Assert.Equal(alertness + 1, run.Main.HeistProgress().CurrentAlertness());
            Assert.Equal("start", run.Main.HeistProgress().GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        private static void RunOutOfTurns(GameRun run, HackingControl hacking)
        {
            // Five end-turn clicks use up the five turns the encounter starts with. Before each
            // click, the loop waits until the model is back in TurnControl.
            for (var turn = 5; turn > 0; turn--)
            {
                run.Until(() => hacking.Model.CurrentState() == CardsBaseState.State.TurnControl);
                Click(hacking.tableControl.endTurnBtn);
            }
        }

        [Fact]
        public void WhenTheTurnsRunOutTheHackingFailsRollsTheRunBackAndRaisesTheAlertness()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            var alertness = run.Main.HeistProgress().CurrentAlertness();
            // Running out of turns without the objectives opens Hacking failed. Closing it returns
            // to the map with alertness one higher.
            RunOutOfTurns(run, hacking);
            Click(Dialog(run, "Hacking failed").primaryBtn);
            run.Until(() => run.Main.activeScreen is Agents.HeistMap.HeistMapControl { interaction: true });
            Assert.Equal(alertness + 1, run.Main.HeistProgress().CurrentAlertness());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void WhenTheTurnsRunOutWithTheObjectivesMetTheConnectionIsTracedAndTheNodeSucceeds()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            Play(run, hacking, "capture", "end");
            // The secondary button keeps hacking after the objectives are met. Running out of
            // turns then gives Connection traced, yet team A still reaches break_2, as on a
            // success.
            Click(((ObjectiveCompleteDialogControl)Dialog(run, "Objectives complete")).secondaryBtn);
            RunOutOfTurns(run, hacking);
            Click(Dialog(run, "Connection traced").primaryBtn);
            run.Until(() => run.Main.activeScreen is Agents.HeistMap.HeistMapControl { interaction: true });
            Assert.Equal("break_2", run.Main.HeistProgress().GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        private static void EndTurn(GameRun run, HackingControl hacking, int turn)
        {
            Click(hacking.tableControl.endTurnBtn);
            // Waits for the given turn number, a refilled three-card hand and TurnControl, so the
            // next play starts from a settled turn.
            run.Until(() => hacking.Model.currentTurn == turn && hacking.cardsControl.Hand().CardsCount() == 3 && hacking.Model.CurrentState() == CardsBaseState.State.TurnControl);
        }

        [Fact]
        public void TheNodeKindsActAsTheirClassesSay()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            // heimdall, barrier and jormungandr all start at strength 4. Capturing tracer adds a
            // turn, so the indicator shows 6. Installing vukodlak on ravens then leaves a single
            // noise card in hand and garmr captured.
            Assert.All(new[] { "heimdall", "barrier", "jormungandr" }, name => Assert.Equal(4, Node(hacking, name).CurrentStats().strength));
            Play(run, hacking, "hack", "bridge");
            Click(Dialog(run, "Loot").primaryBtn);
            Play(run, hacking, "capture", "tracer");
            Assert.Equal("6", hacking.View.currentTurnIndicatorTMP.text);
            Play(run, hacking, "install_vukodlak", "ravens");
            Assert.Equal("noise", hacking.cardsControl.Hand().Cards().Single().cardId);
            Assert.Equal(HackingNodeState.Captured, Node(hacking, "garmr").CurrentStats().state);
            // Moving from turn 6 to turn 5 raises jormungandr's strength from 4 to 7.
            EndTurn(run, hacking, 5);
            Assert.Equal(7, Node(hacking, "jormungandr").CurrentStats().strength);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AnInstalledVirusActsAtEachTurnStartAndANodeHoldingOneRefusesAnother()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            // Installing vukodlak stores its id on barrier and switches barrier's virus icon,
            // while bridge keeps the empty icon. At the start of turn 4, the virus lowers
            // barrier's strength from 4 to 3.
            Play(run, hacking, "install_vukodlak", "barrier");
            Assert.Equal("vukodlak", Node(hacking, "barrier").CurrentStats().virusId);
            Assert.Equal(("VirusInstalled", "VirusEmpty"), (Node(hacking, "barrier").View.virusImage.sprite.name, Node(hacking, "bridge").View.virusImage.sprite.name));
            EndTurn(run, hacking, 4);
            Assert.Equal(3, Node(hacking, "barrier").CurrentStats().strength);
            // A second install on the same node is refused. The play is not waited for, the
            // already-has-virus message timeline plays and the selector stays open.
            Play(run, hacking, "install_vukodlak", "barrier", played: false);
            run.Until(() => hacking.tableControl.View.messageNodeAlreadyHasVirus.state == UnityEngine.Playables.PlayState.Playing);
            Assert.True(hacking.Model.nodeSelector.IsSelecting());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheDeckButtonAndTheGarbageInspectActionOpenTheDeckScreen()
        {
            using var run = new GameRun();
            var hacking = Hacking(run);
            // After one hack, the deck button opens the deck screen on the Deck tab. It counts 0
            // cards in the deck and 1 in the garbage, the played hack.
            Play(run, hacking, "hack", "barrier");
            Click(hacking.tableControl.deckBtn);
            run.Until(() => run.Helper<DeckScreenControl>() is { state: ScreenControl.State.Resumed });
            var screen = run.Helper<DeckScreenControl>();
            Assert.Equal(("0", "1"), (screen.View.deckCount.text, screen.View.garbageCount.text));
            Assert.Equal("Deck", screen.tabController.SelectedTab.tabTag);
            Click(screen.closingX);
            run.Until(() => hacking.state == ScreenControl.State.Resumed);
            // Cards/GarbageInspect opens the same screen on the Garbage tab, with one card slot in
            // its grid.
            run.Main.InputActions().FindAction("Cards/GarbageInspect").Perform();
            run.Until(() => run.Helper<DeckScreenControl>() is { state: ScreenControl.State.Resumed });
            Assert.Equal("Garbage", run.Helper<DeckScreenControl>().tabController.SelectedTab.tabTag);
            Assert.Single(run.Helper<DeckScreenControl>().View.garbageGrid.GetComponentsInChildren<AlvoNia.Agents.Common.CardSlotControl>());
            Assert.Empty(Engine.Errors);
        }
    }
}
