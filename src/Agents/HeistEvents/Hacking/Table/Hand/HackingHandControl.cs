/*
 * Recomputes whether each hand card can be activated and which glow it shows. Cards are activable
 * only when this hand is current and the state is TurnControl or CardSelector.
 */
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;

namespace Agents.HeistEvents.Hacking.Table.Hand
{
    public class HackingHandControl : HandControl<HackingControl, HackingState, CALRIVAN.Generics.Model, HackingHandView>
    {

        public override void UpdateActivable()
        {
            var cards = Cards();
            var currentState = RootModel.CurrentState();
            var isCurrent = IsCurrent();
            var selectable = currentState == Agents.Common.CardsBaseState.State.TurnControl || currentState == Agents.Common.CardsBaseState.State.CardSelector;
            foreach (CardInstanceControl card in cards)
            {
                var activate = isCurrent && selectable;
                card.SetActivable(activate);

                var stats = card.ObtainStats();
                var view = card.ObtainView();
                // Cards that cannot be activated get no glow. Among activable cards, one whose
                // stats allow activation and that has an active ability glows yellow, one that is
                // only activable glows cyan, and a blocked one gets none.
                if(activate == false)
                    view.SetGlowColor(CardInstanceView.GlowColor.None);
                else
                    // pintar las cartas con habilidades para el jugador si no están bloqueadas.
                    if (stats.activable && card.HasActiveAbility())
                        view.SetGlowColor(CardInstanceView.GlowColor.Yellow);
                
                // si alguna carta no tiene acción o está bloqueada su pintado es por defecto.
                else if(stats.activable)
                    view.SetGlowColor(CardInstanceView.GlowColor.Cyan);
                else
                    view.SetGlowColor(CardInstanceView.GlowColor.None);
            }
        }
    }
}
