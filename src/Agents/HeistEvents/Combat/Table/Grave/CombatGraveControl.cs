/*
 * Combat grave pile: after the base card setup, each card is hidden, shows its front only while
 * the player side is acting, and then has its view refreshed; combatState must be assigned before
 * InitCards runs.
 */
using Agents.Common.Cards;
using FMODUnity;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Table.Grave
{
    public class CombatGraveControl : Agents.Common.Cards.GraveControl<Combat.CombatControl, CombatState,
                                          CALRIVAN.Generics.Model, CombatGraveView>
    {
        public CombatState combatState;

        public override void InitCards()
        {
            base.InitCards();

            foreach (var card in cards)
            {
                card.ObtainView().Visibility(false);
                card.ObtainStats().visibleFront = combatState.CurrentSideIsPlayer();
                card.ObtainView().UpdateView();
            }
        }
    }
}
