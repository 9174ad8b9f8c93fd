/*
 * Grants the current player 1 AP if any card of type Ammo appears among the cards they played this
 * turn; otherwise the item just completes.
 */
using System.Linq;
using CALRIVAN.Queue.CardItems.Combat;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class Reload : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var hasAmmo = state.CurrentPlayersCardsControl().CardsPlayedThisTurn()
                .Any((card) => card.ObtainStats().type == CardInstanceStats.CardType.Ammo);
            if (hasAmmo) {
                state.currentCombatPlayerControl.GainAP(1);
            }
            state.QueueItemCompleted();
        }
    }
}
