/*
 * Exercises the hub's helper screens in a new game: the character screen, the deck builder, card
 * upgrades and the black market. Input goes either through Select, which sets the EventSystem
 * selection, followed by Perform on a named input action, or through Click on a control. Results
 * are read both from UI text and from the current progress scope. Slot, Count and Stat look up a
 * card's grid slot, a card's count in the primary deck and a stat row's text.
 */
using System.Linq;
using Agents.BlackMarket;
using Agents.DeckBuilder;
using Agents.DeckBuilder.CardSlot;
using Agents.DeckBuilder.ConfirmDialog;
using Agents.HeistEvents.Combat;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Agents.UI.ScreenHelpers.CardUpgrade;
using AlvoNia.Agents.CharacterScreen;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class ScreenTests
    {
        private static void Select(Component component) => EventSystem.current.SetSelectedGameObject(component.gameObject);

        /// <summary>
        /// Inactive slots are included, so a card replaced by an upgrade is still found but reports
        /// itself inactive. Single throws if a card id has no slot or several.
        /// </summary>
        private static DeckBuilderCardSlot Slot(DeckBuilderControl builder, string cardId) => builder.cardsGrid.content
            .GetComponentsInChildren<DeckBuilderCardSlot>(true).Single(slot => slot.record.cardDefinition.cardPrefab.cardId == cardId);

        /// <summary>
        /// Reads the deck from the current progress rather than from the builder, so edits only
        /// show here once they are confirmed, and discarded edits never do.
        /// </summary>
        private static int Count(GameRun run, string cardId) =>
            run.Main.CurrentProgressScope().GetDeckData(Cards.Constants.AlexPrimaryDeckId).ById(cardId).count;

        /// <summary>
        /// Expects exactly one row of the given stat type.
        /// </summary>
        private static string Stat(CharacterStatsControl stats, StatsRowControl.Type type) =>
            stats.statRows.Single(row => row.statType == type).valueText.text;

        [Fact]
        public void CharacterScreenInstallsCyberwareTogglesCharactersAndBackOffersTheDeckBuilderWhileTheDeckIsInvalid()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            hub.OpenCharacterScreen();
            var screen = run.Helper<CharacterScreenControl>();
            var stats = screen.characterStatsControl;
            Assert.Equal("40/40", Stat(stats, StatsRowControl.Type.Health));
            // Installing the first cyberware is expected to raise health from 40/40 to 45/45 and
            // set the deck size to 9. It also flags the deck configuration as invalid and records
            // the chippin_in achievement state.
            Click(stats.cyberwareRowControls.First().installBtn);
            Assert.Equal("45/45", Stat(stats, StatsRowControl.Type.Health));
            Assert.Equal("9", Stat(stats, StatsRowControl.Type.DeckSize));
            Assert.True(stats.invalidDeckConfigGameObject.activeSelf);
            Assert.Equal("true", run.Main.ProgressState("TRACK_ACHIEVEMENT::chippin_in"));
            // A toggle of 1 switches to Werner Krauss, who lists no cyberware rows. The second
            // toggle switches back, so the later First() row belongs to the first character again.
            Perform(run, "UI/Toggle", 1f);
            Assert.Equal(("Werner Krauss", 0), (stats.characterNameTranslate.GetComponent<TMPro.TMP_Text>().text, stats.cyberwareRowControls.Count));
            Perform(run, "UI/Toggle", 1f);
            // While the deck is invalid, Back raises a dialog whose primary button opens the deck
            // builder. The builder's own Back returns to the character screen.
            Click(screen.backBtn);
            Click(run.Helper<DialogScreenHelper>().GetDialog<MessageDialogControl>().primaryBtn);
            Click(run.Helper<DeckBuilderControl>().backBtn);
            Click(stats.cyberwareRowControls.First().uninstallBtn);
            Assert.Equal("40/40", Stat(stats, StatsRowControl.Type.Health));
            // After uninstalling, health is back to 40/40 and Back closes the screen with no
            // dialog.
            Click(screen.backBtn);
            Assert.Empty(run.Main.activeScreenHelpers);
            Assert.Empty(Engine.Errors);
        }
    
        [Fact]
        public void DeckBuilderAddsAndRemovesCardsSavesAValidDeckOnSwitchingCharacterAndBackLeavesWithoutSaving()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            hub.OpenDeckBuilder();
            var builder = run.Helper<DeckBuilderControl>();
            // The starting deck fills all 8 places, and the card list holds 4 distinct entries.
            Assert.Equal("8 / 8", builder.currentCountTMP.text);
            Assert.Equal(4, builder.cardsList.content.GetComponentsInChildren<Agents.DeckBuilder.CardsList.CardListItemControl>().Length);
            // A removal acts on the card's list entry, while an addition selects the card's grid
            // slot and submits it.
            Select(Slot(builder, "block").record.listItemControl);
            Perform(run, "DeckBuilder/RemoveCard");
            Assert.Equal("7 / 8", builder.currentCountTMP.text);
            // Save stays disabled while the count is below the limit, and becomes enabled again at
            // 8 / 8.
            Assert.False(builder.saveBtn.interactable);
            Select(Slot(builder, "dash").slot);
            Perform(run, "UI/Submit");
            Assert.Equal("8 / 8", builder.currentCountTMP.text);
            Assert.True(builder.saveBtn.interactable);
            // Switching character with unsaved edits opens a confirm dialog. Confirming commits
            // the edit, which Count shows as 1 block and 3 dash.
            Perform(run, "UI/Toggle", 1f);
            Click(run.Helper<DialogScreenHelper>().GetDialog<DeckBuilderConfirmDialogControl>().confirmBtn);
            Assert.Equal(1, Count(run, "block"));
            Assert.Equal(3, Count(run, "dash"));
            // The builder stays the top helper, and the selected tab is now Werner's.
            Assert.Equal((builder, "Werner"), (run.Main.activeScreenHelpers.Last(), builder.tabController.SelectedTab.tabTag));

            // Toggling returns to the first character. A dash is removed, then discarded through
            // the Back dialog, so the committed dash count stays 3.
            Perform(run, "UI/Toggle", 1f);
            Select(Slot(builder, "dash").record.listItemControl);
            Perform(run, "DeckBuilder/RemoveCard");
            Click(builder.backBtn);
            Click(run.Helper<DialogScreenHelper>().GetDialog<DeckBuilderConfirmDialogControl>().discardBtn);
            Assert.Empty(run.Main.activeScreenHelpers);
            Assert.Equal(3, Count(run, "dash"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AnUpgradeLootLetsTheDeckBuilderReplaceACardByTheUpgradePickedAndADowngradeRevertsIt()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            // An upgrade loot naming strike in the primary deck gives only strike slots an upgrade
            // button; block has none.
            run.Main.CurrentProgressScope().AddLootItem(new LootItemCardUpgrade(Cards.Constants.AlexPrimaryDeckId, "strike"));
            hub.OpenDeckBuilder();
            var builder = run.Helper<DeckBuilderControl>();
            Assert.True(Slot(builder, "strike").upgradeButton.gameObject.activeSelf);
            Assert.False(Slot(builder, "block").upgradeButton.gameObject.activeSelf);
            Select(Slot(builder, "strike").slot);
            // SlotAction on an upgradable slot opens the upgrade picker, whose right card is
            // strike_swift. Picking the left option swaps strike for strike_heavy, keeps the count
            // of 3, hides the strike slot and counts one upgrade.
            Perform(run, "DeckBuilder/SlotAction");
            var upgrade = run.Helper<CardUpgradeScreenHelper>();
            Assert.Equal("strike_swift", upgrade.rightCard.cardId);
            Click(upgrade.upgradeLeftPlaceholder.Find("Pick"));
            run.Until(() => run.Main.activeScreenHelpers.Last() == builder);
            var heavy = Slot(builder, "strike_heavy");
            Assert.Equal(3, heavy.record.cardDefinition.Count);
            Assert.False(Slot(builder, "strike").gameObject.activeSelf);
            Assert.Equal("1", run.Main.ProgressState("TRACK_STAT::stats_cards_upgrade_count"));
            // SlotAction on the upgraded slot reverts it, restoring strike with its count of 3 and
            // hiding strike_heavy.
            Select(heavy.slot);
            Perform(run, "DeckBuilder/SlotAction");
            Assert.Equal(3, Slot(builder, "strike").record.cardDefinition.Count);
            Assert.False(heavy.gameObject.activeSelf);

            // The upgrade is applied again and then discarded through the character-switch dialog.
            // Toggling back must show strike and not strike_heavy, so an unconfirmed upgrade is
            // not kept.
            var strike = Slot(builder, "strike");
            Select(strike.slot);
            Perform(run, "DeckBuilder/SlotAction");
            Click(run.Helper<CardUpgradeScreenHelper>().upgradeLeftPlaceholder.Find("Pick"));
            run.Until(() => run.Main.activeScreenHelpers.Last() == builder);
            Perform(run, "UI/Toggle", 1f);
            Click(run.Helper<DialogScreenHelper>().GetDialog<DeckBuilderConfirmDialogControl>().discardBtn);
            Perform(run, "UI/Toggle", 1f);
            Assert.True(strike.gameObject.activeSelf);
            Assert.False(heavy.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BlackMarketRefusesWithoutMoneySellsACardAndCyberwareInspectsAndSwitchesTabsAndFourInstalledCyberwareEarnHardwired()
        {
            using var run = new GameRun();
            var hub = run.NewGame();
            hub.OpenBlackMarket();
            var market = run.Helper<BlackMarketControl>();
            var card = market.tabController.GetTab("Cards").tabScrollContent.GetComponentInChildren<BlackMarketCardSlot>();
            var cyberware = market.tabController.GetTab("Cyberware").tabScrollContent.GetComponentInChildren<MarketCyberwareSlotControl>();
            // The card costs 50 and the cyberware 40, and neither starts checked as bought.
            Assert.Equal("50", card.priceTag.text.text);
            Assert.Equal("40", cyberware.priceTag.text.text);
            Assert.False(card.checkmark.activeSelf || cyberware.priceCheckmark.gameObject.activeSelf);
            Select(card);
            // With no money, submitting plays the not-enough-money timeline. After 100 credits are
            // added, the same submit buys the card, leaving 100 - 50 = 50, shown with the money
            // sprite.
            Perform(run, "UI/Submit");
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, market.notEnoughMoneyTimeline.state);
            market.AddCredits(100);
            Perform(run, "UI/Submit");
            Assert.Equal(50, run.Main.CurrentProgressScope().GetMoney());
            Assert.Equal("50 <sprite=10>", market.statsPanel.moneyTMP.text);
            // Inspect opens a card inspect dialog, which is dismissed before the toggle moves to
            // the Cyberware tab.
            Perform(run, "UI/Inspect");
            Assert.NotNull(run.Helper<DialogScreenHelper>().GetDialog<CardInspectControl>());
            run.Main.DismissHelperScreen();
            Perform(run, "UI/Toggle", 1f);
            Assert.Equal("Cyberware", market.tabController.SelectedTab.tabTag);
            Select(cyberware);
            Perform(run, "UI/Submit");
            // Buying the cyberware takes 50 - 40 = 10 and checks its price tag.
            Assert.Equal(10, run.Main.CurrentProgressScope().GetMoney());
            Assert.True(cyberware.priceCheckmark.gameObject.activeSelf);
            Click(market.backButton.transform);
            Assert.Empty(run.Main.activeScreenHelpers);
            // After the market closes, the primary deck's overclock limit is 1.
            Assert.Equal(1, run.Main.CurrentProgressScope().GetDeckData(Cards.Constants.AlexPrimaryDeckId).ById("overclock").limit);
            hub.OpenCharacterScreen();
            var rows = run.Helper<CharacterScreenControl>().characterStatsControl.cyberwareRowControls;
            // Four cyberware rows are listed, and installing every one of them earns the hardwired
            // Steam achievement.
            Assert.Equal(4, rows.Count);
            rows.ForEach(row => Click(row.installBtn));
            Assert.True(Steamworks.SteamUserStats.GetAchievement("hardwired", out var hardwired) && hardwired);
            Assert.Empty(Engine.Errors);
        }
    }
}
