/*
 * Checks the developer scenes and tools by starting the game in a named scene through GameRun and
 * driving it with buttons, keys and input actions. The helper-testing scene covers its dialog, the
 * Steam achievements panel, the FPS counter with its Ctrl+Shift+Q toggle, and the virtual cursor
 * under control scheme switches. The dev-heist-map and dev-combat scenes cover a prebuilt heist
 * with its gamepad bar and the combat debug panel. Each test ends by asserting the engine logged
 * no errors.
 */
using System.Linq;
using Agents.Common.Utils;
using Agents.MainMenu;
using Agents.Common;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using Agents.HeistMap;
using UnityEngine.EventSystems;
using AlvoNia;
using AlvoNia.Utilities.Steam;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using CALRIVAN.Generics;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DevToolsTests
    {
        [Fact]
        public void TheHelperTestingSceneOpensItsDialogAndTheSteamPanelWhichTracksAnAchievementAndAnUnknownSceneEndsTheStartWith1()
        {
            using var run = new GameRun();
            var main = run.Start("helper-testing");
            run.Until(() => Time.frameCount > 3);
            GameRun.Click(main.activeScreen.UI.transform.Find("Dialog"));
            run.Until(() => run.Helper<DialogScreenHelper>() is { state: ScreenControl.State.Resumed });
            var dialog = (MessageDialogControl)run.Helper<DialogScreenHelper>().dialog;
            // The dialog opens as a DialogScreenHelper, and its title, message and button label
            // are compared together. Its primary button must then close it, leaving no helpers
            // open.
            Assert.Equal(("Test dialog", "A dialog opened from the helper testing screen.", "Close"), (dialog.titleNameplate.text.text, dialog.messageTranslate.GetComponent<TextMeshProUGUI>().text, dialog.primaryBtn.GetComponentInChildren<TMP_Text>().text));
            GameRun.Click(dialog.primaryBtn);
            Assert.Empty(main.activeScreenHelpers);
            // The panel's buttons are invoked directly through onClick. Tracking an achievement by
            // id both unlocks it in Steam and records TRACK_ACHIEVEMENT::<id> as true in the
            // progress state.
            main.activeScreen.UI.transform.Find("SteamAchievements").GetComponent<Button>().onClick.Invoke();
            var panel = run.Helper<SteamAchievements>();
            panel.achievementIdText.text = "hardwired";
            panel.UI.transform.Find("TrackAchievement").GetComponent<Button>().onClick.Invoke();
            Assert.True(SteamUserStats.GetAchievement("hardwired", out var achieved) && achieved);
            Assert.Equal("true", main.GetProgressState("TRACK_ACHIEVEMENT::hardwired", ""));
            // Program.Main is the game's entry point, and an unknown scene name must make it
            // return exit code 1.
            Assert.Equal(1, Start.Program.Main(new[] { "no-such-scene" }));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CtrlShiftQTogglesTheDevToolsWithTheirFpsCounterInADevSceneAndAReleaseStartHidesThem()
        {
            using var run = new GameRun();
            run.Start("helper-testing");
            var fps = Object.FindObjectOfType<DisplayFPS>();
            // Waits until the counter reports 60 frames per second, then holds Ctrl, Shift and Q
            // together. The dev tools must then hide, which takes the counter out of the active
            // hierarchy.
            run.Until(() => fps.GetComponent<TextMeshProUGUI>().text == "FPS: 60");
            Keyboard.current.ctrlKey.isPressed = Keyboard.current.shiftKey.isPressed = Keyboard.current.qKey.isPressed = true;
            run.Until(() => !fps.gameObject.activeInHierarchy);

            // Start with no scene is the release start through the main menu, and there no
            // DevTools object may exist at all.
            run.Start();
            Assert.Empty(Object.FindObjectsOfType<DevTools>());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SwitchingToTheGamepadSchemeHidesTheVirtualCursorAndSwitchingBackShowsIt()
        {
            using var run = new GameRun();
            var main = run.Start("helper-testing");
            // Passing true to FindObjectsOfType includes inactive objects, so the cursor is found
            // even while it is hidden.
            var cursor = Object.FindObjectsOfType<RectTransform>(true).First(t => t.name == "VirtualCursor").gameObject;
            // A gamepad device is made current before switching schemes. The cursor hides on
            // Gamepad and shows again on Keyboard&Mouse.
            Gamepad.current = new Gamepad();
            main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            Assert.False(cursor.activeSelf);
            main.MainPlayerInput().SwitchCurrentControlScheme("Keyboard&Mouse");
            Assert.True(cursor.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheDevHeistMapSceneBuildsTheTeamsAndOpensTheMapAndLeavesThePlayersSavesAlone()
        {
            using var run = new GameRun();
            // Slot 0 is saved as a started game first. This shows that the dev heist map scene,
            // which builds its own two teams at start and init_b, leaves that slot in place once
            // its own saving finishes.
            MainMenuTests.SaveStartedSlot(0);
            var main = run.Start("dev-heist-map");
            Assert.IsType<HeistMapControl>(main.activeScreen);
            Assert.Equal(new[] { "start", "init_b" }, main.HeistProgress().teamStates.Select(team => team.lastNodeId));
            run.Until(() => !main.savingScreen.gameObject.activeSelf);
            Assert.True(((MainMenuControl)run.Start().activeScreen).profileSlotsList[0].save.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHeistMapGamepadBarShowsTheBindingIconsOnTheGamepadSchemeAndHidesThemOnKeyboard()
        {
            using var run = new GameRun();
            var map = run.Start("dev-heist-map").activeScreen;
            var bar = map.gamepadLayout;
            // The bar's common_select icon is hidden under keyboard and mouse. After the switch to
            // Gamepad, the bar grows to its layout height, the icon shows the south face button
            // sprite and an object is selected.
            var select = bar.CurrentState().ById("common_select").iconControl.icon;
            Assert.False(select.gameObject.activeSelf);
            Gamepad.current = new Gamepad();
            run.Main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            run.Until(() => bar.barLayoutElement.preferredHeight == bar.layoutHeight);
            Assert.Equal("xbox_buttonSouth", select.sprite.name);
            Assert.True(select.gameObject.activeSelf);
            Assert.NotNull(EventSystem.current.currentSelectedGameObject);
            var scroll = ((HeistMapControl)map).scrollView;
            var pan = run.Main.InputActions().FindAction("UI/PanView");
            var start = scroll.normalizedPosition;
            // Holding PanView to the right must scroll the map. After Reset the position must stay
            // the same over ten more frames, so panning stops once the action is released.
            pan.Perform(new Vector2(1, 0), true);
            run.Until(() => scroll.normalizedPosition != start);
            pan.Reset();
            var released = scroll.normalizedPosition;
            for (var i = 0; i < 10; i++) Engine.RunFrame();
            Assert.Equal(released, scroll.normalizedPosition);
            // Switching back collapses the bar to zero height, hides the icon and clears the
            // selection.
            run.Main.MainPlayerInput().SwitchCurrentControlScheme("Keyboard&Mouse");
            run.Until(() => bar.barLayoutElement.preferredHeight == 0);
            Assert.False(select.gameObject.activeSelf);
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheDevCombatPanelSetsAPlayersHpAddsACardToTheHandAndAddsAndRemovesAnEffect()
        {
            using var run = new GameRun();
            var combat = (CombatControl)run.Start("dev-combat").activeScreen;
            var panel = combat.devCombatControl;
            // Init sets up the combat. After UI/Cancel, the test waits for a player-side
            // TurnControl turn before using the panel on the first human character.
            GameRun.Click(panel.gameObject, "Init");
            run.Main.InputActions().FindAction("UI/Cancel").Perform();
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl && combat.Model.CurrentSideIsPlayer());
            var alex = combat.Model.humanCharacters[0];
            // SetHP reads the number typed into the panel's input field.
            panel.hpInput.text = "12";
            GameRun.Click(panel.gameObject, "SetHP");
            Assert.Equal(12, alex.Model.HP);
            var hand = alex.combatCardsControl.Hand().CardsCount();
            // The card is picked by the index of the first option whose text starts with taser.
            // FindIndex gives -1 if no option does.
            panel.cardsSelector.value = panel.cardsSelector.options.FindIndex(option => option.text.StartsWith("taser"));
            GameRun.Click(panel.gameObject, "AddCard");
            Assert.Equal(hand + 1, alex.combatCardsControl.Hand().CardsCount());
            Assert.Equal("taser", alex.combatCardsControl.Hand().Cards().Last().cardId);
            // AddHaste must add exactly one Haste effect to the character's stats, and RemoveHaste
            // must take it off again.
            GameRun.Click(panel.gameObject, "AddHaste");
            Assert.Single(alex.GetComponent<CombatPlayerStats>().Effects().OfType<HasteDefinition>());
            GameRun.Click(panel.gameObject, "RemoveHaste");
            Assert.Empty(alex.GetComponent<CombatPlayerStats>().Effects().OfType<HasteDefinition>());
            Assert.Empty(Engine.Errors);
        }
    }
}
