/*
 * Discard pile for hacking. After the base loads its cards, each card is hidden, set to show its
 * front, and has its view redrawn so the change applies.
 */
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;

namespace Agents.HeistEvents.Hacking.Table.Garbage
{
    public class HackingGarbageControl : GarbageControl<HackingControl, HackingState, CALRIVAN.Generics.Model, global::Agents.Common.Cards.GarbageView>
    {
        public override void InitCards()
        {
            base.InitCards();
            
            foreach (CardInstanceControl card in cards) {
                card.ObtainView().Visibility(false);
                card.ObtainStats().visibleFront = true;
                card.ObtainView().UpdateView();
            }
        }
    }
}
