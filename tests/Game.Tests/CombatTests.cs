using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.DeckBuilder;
using Agents.UI.ScreenHelpers;
using Agents.UI.ScreenHelpers.CardUpgrade;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.CharacterInspect;
using Agents.HeistEvents.Combat.DeckScreen;
using AlvoNia.Agents.Common;
using Agents.HeistEvents.Combat.EncounterResult;
using Logic.Heist;
using CALRIVAN.Generics;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class CombatTests
    {
        /// <summary>
        /// Starts the dev combat scene and presses its "Init" button, which builds the encounter.
        /// Random is reseeded with 1 on every call, but the opening test still expects repeated
        /// calls to deal differing hands.
        /// </summary>
        private static CombatControl EnterCombat(GameRun run, string scene = "dev-combat")
        {
            UnityEngine.Random.InitState(1);
            var control = (CombatControl)run.Start(scene).activeScreen;
            Click(control.devCombatControl.transform.Find("Init"));
            return control;
        }

        /// <summary>
        /// Returns once the player's side holds TurnControl. The tutorial overlay is dismissed
        /// first because it sits over the table while it is shown.
        /// </summary>
        private static void PlayerTurn(GameRun run, CombatControl combat)
        {
            if (combat.combatTutorialControl.isActiveAndEnabled) Perform(run, "UI/Cancel");
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl && combat.Model.CurrentSideIsPlayer());
        }

        /// <summary>
        /// Plays one card through the UI and drives whatever targeting it opens. Returns false,
        /// without targeting, when the card costs more than the first human character's AP, even if
        /// the card belongs to another character.
        /// </summary>
        private static bool Play(GameRun run, CombatControl combat, CardInstanceControl card)
        {
            var alex = combat.Model.humanCharacters[0];
            // The card is submitted before the cost check, so an unaffordable card still goes
            // through the game's own refusal and its not-enough-AP message.
            Submit(run, card.ObtainView().gameObject);
            if (card.ObtainStats().APCost() > alex.Model.AP) return false;
            // Parks the pointer at mid-width and 60% of the height, where mouse-follow cards land
            // when clicked; on 1920x1080 that is (960, 648).
            Mouse.current.position.value = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height * 0.6f);
            // Waits until a target selector opens, or the card has resolved without one (back in
            // TurnControl with no activated card).
            run.Until(() => combat.Model.PlayerSelector.IsSelecting() || combat.Model.CurrentState() == CardsBaseState.State.TurnControl && combat.Model.ActivatedCard() == null);
            var selector = combat.Model.PlayerSelector;
            // Mouse-follow cards are clicked at the parked pointer; a single target is submitted
            // through its HUD; otherwise the selector's current choice is submitted.
            if (selector.IsSelecting() && card.GetActivationMode() == CALRIVAN.Queue.CardItems.Combat.Targeting.ISelectorItem.ActivationMode.MouseFollow) ClickMouse(run);
            else if (selector.IsSelecting() && selector.SelectablePlayers.Count == 1) Submit(run, selector.SelectablePlayers[0].ObtainView().viewHUD.gameObject);
            else if (selector.IsSelecting()) Perform(run, "UI/Submit");
            // Also stops when a hand-card or AP-cost selector opens; the caller must finish that
            // selector itself.
            run.Until(() => combat.Model.HandCardSelector.IsSelecting() || combat.Model.APCostSelector.IsSelecting() || combat.Model.CurrentState() != CardsBaseState.State.CardQueue && combat.Model.CurrentState() != CardsBaseState.State.CardSelector && combat.Model.ActivatedCard() == null);
            return true;
        }

        /// <summary>
        /// Holds the button until frameCount passes frame + 1, at least two frames later, so the
        /// press and the release fall in separate frames.
        /// </summary>
        private static void ClickMouse(GameRun run)
        {
            Mouse.current.leftButton.isPressed = true;
            var frame = Time.frameCount;
            run.Until(() => Time.frameCount > frame + 1);
            Mouse.current.leftButton.isPressed = false;
        }

        /// <summary>
        /// Reaches combat the way a player does, through the heist map's "combat" node, with the
        /// same seed as the dev entry.
        /// </summary>
        private static CombatControl HeistCombat(GameRun run)
        {
            UnityEngine.Random.InitState(1);
            HeistMapTests.HeistMap(run);
            HeistMapTests.Submit(run, "combat");
            run.Until(() => run.Main.activeScreen is CombatControl { state: ScreenControl.State.Resumed });
            return (CombatControl)run.Main.activeScreen;
        }

        private static void EndTurn(GameRun run, CombatControl combat)
        {
            Click(combat.combatTableControl.endTurnBtn);
            // Also stops on GameOver, because a turn that ends the fight never hands control to
            // the enemy.
            run.Until(() => !combat.Model.CurrentSideIsPlayer() || combat.Model.CurrentState() == CardsBaseState.State.GameOver);
        }

        [Fact]
        public void WinningAppliesTheLootUpgradesACardOpensTheDeckBuilderAndContinueCarriesOnTheMapLosingRollsTheRunBack()
        {
            using var run = new GameRun();
            var combat = HeistCombat(run);
            var alex = combat.Model.humanCharacters.Single();
            while (run.Helper<CombatSuccessScreen>() == null)
            {
                PlayerTurn(run, combat);
                // OrderBy puts ids starting with "strike" first, since false sorts before true;
                // the turn ends only when no card is affordable.
                var card = alex.combatCardsControl.Hand().Cards().OrderBy(card => !card.cardId.StartsWith("strike")).FirstOrDefault(card => card.ObtainStats().APCost() <= alex.Model.AP);
                if (card != null) Play(run, combat, card);
                else EndTurn(run, combat);
                // After a killing blow the state sits in GameOver until the success screen
                // appears; waiting here keeps the loop from calling PlayerTurn in between.
                run.Until(() => combat.Model.CurrentState() != CardsBaseState.State.GameOver || run.Helper<CombatSuccessScreen>() != null);
            }
            Assert.Equal(30, run.Main.CurrentProgressScope().GetMoney());
            var success = run.Helper<CombatSuccessScreen>();
            // The last outcome item is the card-upgrade loot.
            Click(success.outcomeListItems.Last().lootItemControl.actionBtn);
            Click(run.Helper<CardUpgradeScreenHelper>().upgradeRightPlaceholder.Find("Pick"));
            run.Until(() => run.Main.activeScreenHelpers.Last() == success);
            Assert.Equal("strike_swift", run.Main.CurrentProgressScope().GetDeckData(Cards.Constants.AlexPrimaryDeckId).ById("strike").upgradedToId);
            Click(success.deckbuilderBtn);
            Click(run.Helper<DeckBuilderControl>().backBtn);
            run.Until(() => run.Main.activeScreenHelpers.Last() == success);
            Click(success.continueBtn);
            run.Until(() => HeistMapTests.Map(run.Main) is { interaction: true });
            Assert.Equal("break_1", run.Main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId);
            // Exits only after the saving overlay hides, so the reload below reads the saved
            // progress.
            run.Until(() => !run.Main.savingScreen.gameObject.activeSelf);
            Perform(run, "UI/Pause");
            Click(run.Helper<Agents.PauseMenu.PauseMenuControl>().UI.transform.Find("ExitToMenu"));
            run.Until(() => run.Main.activeScreen is Agents.MainMenu.MainMenuControl { state: ScreenControl.State.Resumed });
            // Reloading slot 0 must bring back the same node, money and upgrade, which shows they
            // were persisted.
            Click(((Agents.MainMenu.MainMenuControl)run.Start().activeScreen).profileSlotsList[0].save);
            run.Until(() => HeistMapTests.Map(run.Main) is { interaction: true });
            Assert.Equal("break_1", run.Main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId);
            Assert.Equal(30, run.Main.CurrentProgressScope().GetMoney());
            Assert.Equal("strike_swift", run.Main.CurrentProgressScope().GetDeckData(Cards.Constants.AlexPrimaryDeckId).ById("strike").upgradedToId);
            Assert.Empty(Engine.Errors);

            using var lost = new GameRun();
            combat = HeistCombat(lost);
            while (lost.Helper<EventResultControl>() == null)
            {
                PlayerTurn(lost, combat);
                // Only ending turns, so the guard eventually wins.
                EndTurn(lost, combat);
                lost.Until(() => combat.Model.CurrentSideIsPlayer() || lost.Helper<EventResultControl>() != null, 30);
            }
            Click(lost.Helper<EventResultControl>().mainButton);
            lost.Until(() => HeistMapTests.Map(lost.Main) is { interaction: true });
            // A loss puts the team back on "start" instead of the node after the fight.
            Assert.Equal("start", lost.Main.HeistProgress().GetTeamState(HeistTeam.TeamA).lastNodeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheEncounterOpensWithDecksHandsIntentsAndThePlayersTurn()
        {
            using var run = new GameRun();
            var combat = HeistCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            var guard = combat.Model.enemyCharacters.Single();
            Assert.Equal(5, alex.combatCardsControl.Hand().CardsCount());
            // 5 cards in hand with 3 left in the deck.
            Assert.Equal(3, alex.combatCardsControl.Deck().CardsCount());
            Assert.Equal(2, guard.combatCardsControl.Hand().CardsCount());
            Assert.Equal(2, guard.ObtainView().viewHUD.indicatorsGroup.GetComponentsInChildren<AlvoNia.Agents.Common.Cards.IntentControl>().Length);
            Assert.Equal(3, alex.Model.AP);
            Assert.Equal(40, alex.Model.HP);
            Assert.Equal(18, guard.Model.HP);
            Assert.Empty(Engine.Errors);
            // Four fresh dev combats; at least two of their hands must differ.
            var hands = Enumerable.Range(0, 4).Select(_ =>
            {
                var dev = EnterCombat(run);
                PlayerTurn(run, dev);
                return string.Join(",", dev.Model.humanCharacters[0].combatCardsControl.Hand().Cards().Select(card => card.cardId));
            }).ToList();
            Assert.NotEqual(1, hands.Distinct().Count());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACardPlayedOnAnEnemyPaysDamagesAndIsDiscardedAndAnUnpayableCardIsRefused()
        {
            using var run = new GameRun();
            var combat = HeistCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            var guard = combat.Model.enemyCharacters.Single();
            while (alex.combatCardsControl.Hand().Cards().All(card => card.cardId != "strike")) Play(run, combat, alex.combatCardsControl.Hand().Cards().First(card => card.cardId == "dash"));
            var strike = alex.combatCardsControl.Hand().Cards().First(card => card.cardId == "strike");
            Assert.True(Play(run, combat, strike));
            // The guard starts at 18 HP, so this is 18 - 6.
            Assert.Equal(12, guard.Model.HP);
            Assert.Equal(2, alex.Model.AP);
            Assert.Contains(strike, alex.combatCardsControl.Garbage().Cards());
            CardInstanceControl refused = null;
            while (refused == null)
            {
                // Sorting on cardId == "strike" leaves strikes for last. Cards are played until
                // one is refused, which is then checked to still be in the hand.
                var card = alex.combatCardsControl.Hand().Cards().OrderBy(card => card.cardId == "strike").First();
                if (!Play(run, combat, card)) refused = card;
            }
            Assert.Contains(refused, alex.combatCardsControl.Hand().Cards());
            Assert.True(combat.combatTableControl.View.messageNotEnoughAP.state == UnityEngine.Playables.PlayState.Playing);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void EndTurnLetsTheEnemyPlayItsIntentsThenThePlayersNextTurnBegins()
        {
            using var run = new GameRun();
            var combat = HeistCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            Click(combat.combatTableControl.endTurnBtn);
            run.Until(() => !combat.Model.CurrentSideIsPlayer());
            PlayerTurn(run, combat);
            // 40 - 34: the guard's intents landed for 6 in total, and both of its cards went to
            // the discard pile.
            Assert.Equal(34, alex.Model.HP);
            Assert.Equal(2, combat.Model.enemyCharacters[0].combatCardsControl.Garbage().CardsCount());
            Assert.Equal(3, alex.Model.AP);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ShieldStunDrawDiscardCostSelectorAndClassItemsActAcrossTurns()
        {
            using var run = new GameRun();
            var combat = EnterCombat(run);
            PlayerTurn(run, combat);
            var (alex, guard, panel) = (combat.Model.humanCharacters.Single(), combat.Model.enemyCharacters.Single(), combat.devCombatControl);
            Click(panel.transform.Find("ClearHand"));
            foreach (var id in new[] { "stim", "old_faithful", "bullet", "holster", "dash", "dash", "overclock", "taser" })
            {
                // The trailing space keeps an id from matching a longer id that begins with it.
                panel.cardsSelector.value = panel.cardsSelector.options.FindIndex(option => option.text.StartsWith(id + " "));
                Click(panel.transform.Find("AddCard"));
            }
            CardInstanceControl Card(string id) => alex.combatCardsControl.Hand().Cards().First(card => card.cardId == id);
            Play(run, combat, Card("stim"));
            Play(run, combat, Card("old_faithful"));
            Assert.Equal(("old_faithful", 38, 3), (alex.combatCardsControl.Equipment().Cards().Single().cardId, alex.Model.HP, alex.Model.AP));
            Play(run, combat, Card("bullet"));
            // bullet opens a hand selector; the dash chosen here ends in the discard pile.
            run.Until(() => combat.Model.HandCardSelector.IsSelecting());
            Submit(run, Card("dash").ObtainView().gameObject);
            Click(combat.Model.HandCardSelector.confirmButton);
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl);
            Assert.Equal((14, 36, 4, 5), (guard.Model.HP, alex.Model.HP, alex.Model.AP, alex.combatCardsControl.Hand().CardsCount()));
            Assert.Contains(alex.combatCardsControl.Garbage().Cards(), card => card.cardId == "dash");
            Play(run, combat, Card("holster"));
            Assert.Equal((0, 32, 5), (alex.combatCardsControl.Equipment().CardsCount(), alex.Model.HP, alex.Model.AP));
            Play(run, combat, Card("dash"));
            Assert.Equal((4, 30, 6), (alex.combatCardsControl.Hand().CardsCount(), alex.Model.HP, alex.Model.AP));
            Play(run, combat, Card("overclock"));
            var cost = combat.Model.APCostSelector;
            // Two increases before confirming raise the amount overclock pays.
            Click(cost.increaseBtn);
            Click(cost.increaseBtn);
            Click(cost.confirmBtn);
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl);
            Assert.Equal((6, 5, 28), (alex.Model.Shield, alex.Model.AP, alex.Model.HP));
            EndTurn(run, combat);
            PlayerTurn(run, combat);
            // At the next turn the shield is gone, AP is refilled to 3, and the stim effect has
            // expired.
            Assert.Equal((0, 3, 28), (alex.Model.Shield, alex.Model.AP, alex.Model.HP));
            Assert.Empty(alex.Model.Effects().OfType<CombatStimDefinition>());
            Play(run, combat, Card("taser"));
            Assert.Single(guard.Model.Effects().OfType<StunDefinition>());
            EndTurn(run, combat);
            PlayerTurn(run, combat);
            // HP is still 28 after the stunned guard's turn even though it discarded its 2 cards;
            // the stun has then expired.
            Assert.Equal((28, 2), (alex.Model.HP, guard.combatCardsControl.Garbage().CardsCount()));
            Assert.Empty(guard.Model.Effects());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheFirstCombatShowsTheTutorialStepsAndTheNextCombatSkipsThem()
        {
            using var run = new GameRun();
            var combat = HeistCombat(run);
            var tutorial = combat.combatTutorialControl;
            // The steps must appear in this order; each is waited for before its button is
            // pressed.
            foreach (var step in new[] { tutorial.step1, tutorial.step2, tutorial.step3, tutorial.step4, tutorial.step5, tutorial.step6 })
            {
                run.Until(() => step.isActiveAndEnabled);
                Click(step.primaryBtn);
            }
            Assert.True(run.Main.GlobalProgress().ContainsTag(combat.tutorialTag));
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl);
            Perform(run, "UI/Pause");
            // Resetting the checkpoint returns to the map. The stored tutorial tag should keep the
            // re-entered combat from showing the tutorial.
            Click(run.Helper<Agents.PauseMenu.PauseMenuControl>().UI.transform.Find("ResetHeistCheckpoint"));
            run.Until(() => HeistMapTests.Map(run.Main) is { interaction: true });
            HeistMapTests.Submit(run, "combat");
            run.Until(() => run.Main.activeScreen is CombatControl { state: ScreenControl.State.Resumed } next && next.Model.CurrentState() == CardsBaseState.State.TurnControl);
            Assert.False(((CombatControl)run.Main.activeScreen).combatTutorialControl.isActiveAndEnabled);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void InspectOpensTheDeckAndGarbageACardAnEnemyAndWernersGun()
        {
            using var run = new GameRun();
            var combat = EnterCombat(run, "dev-combat-team");
            PlayerTurn(run, combat);
            var card = combat.Model.humanCharacters[0].combatCardsControl.Hand().Cards()[0];
            Perform(run, "Cards/GarbageInspect");
            run.Until(() => run.Helper<DeckScreenControl>() is { state: ScreenControl.State.Resumed });
            var screen = run.Helper<DeckScreenControl>();
            // The team scene opens on the Garbage tab with 3 cards in the deck and 0 discarded.
            Assert.Equal(("3", "0", "Garbage"), (screen.View.deckCount.text, screen.View.garbageCount.text, screen.tabController.SelectedTab.tabTag));
            Perform(run, "Cards/DeckInspect");
            screen.View.deckGrid.GetComponentInChildren<CardSlotControl>().OnRightClick.Invoke();
            Assert.NotNull(run.Helper<DialogScreenHelper>().GetDialog<CardInspectControl>());
            run.Main.DismissHelperScreen();
            Click(screen.closingX);
            run.Until(() => combat.state == ScreenControl.State.Resumed);
            EventSystem.current.SetSelectedGameObject(card.ObtainView().gameObject);
            Perform(run, "UI/Inspect");
            Assert.NotNull(run.Helper<DialogScreenHelper>().GetDialog<CardInspectControl>());
            run.Main.DismissHelperScreen();
            run.Until(() => combat.state == ScreenControl.State.Resumed);
            EventSystem.current.SetSelectedGameObject(combat.Model.enemyCharacters[0].ObtainView().viewHUD.gameObject);
            Perform(run, "UI/Inspect");
            Assert.Equal("18/18", run.Helper<EnemyInspectControl>().characterHealthState.text);
            run.Main.DismissHelperScreen();
            var werner = combat.Model.humanCharacters[1];
            Click(combat.combatTableControl.endTurnBtn);
            // In the team scene, ending the first character's turn hands control to Werner.
            run.Until(() => combat.Model.currentCombatPlayerControl == werner && combat.Model.CurrentState() == CardsBaseState.State.TurnControl);
            Play(run, combat, werner.combatCardsControl.Hand().Cards().First(card => card.cardId == "old_faithful"));
            // A gamepad device must exist before the scheme can switch to "Gamepad".
            Gamepad.current = new Gamepad();
            run.Main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            var tooltip = combat.combatTableControl.View.CurrentBottomPanel().equipmentGunTooltipControl.TooltipAnimator;
            // The tooltip counts as hovered only while the action is held; Reset releases it.
            run.Main.InputActions().FindAction("Cards/AbilityInspect").Perform(null, true);
            Assert.True(tooltip.GetBool("Hovered"));
            run.Main.InputActions().FindAction("Cards/AbilityInspect").Reset();
            Assert.False(tooltip.GetBool("Hovered"));
            Assert.Empty(Engine.Errors);
        }
    }
}
