/*
 * Shows a "Trashed" notification on the owner's HUD for each card in the last card selector
 * modifier. The card's translated title replaces the "{card}" placeholder in the localized text.
 */
using System.Linq;
using Agents.Common;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using TMPro;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class Skullcrack : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var modifier = state.QueueHandler().CardModifiers<CardsSelectorModifier>().Last();
            var translation = I18n.translation.ui["combat__character-hud__notifications"].labels["trashed"];
            foreach (var card in modifier.cards) {
                // Each notification goes to the HUD of that card's own owner, so cards from
                // different players notify different HUDs.
                var owner = card.ObtainStats().owner as CombatPlayerControl;
                var cardTitle = I18n.translation.ById(card.TitleId());
                owner.ObtainView().viewHUD.DisplayNotification("Trashed", translation.Replace("{card}", cardTitle));
            }
            state.QueueItemCompleted();
        }
    }
}
