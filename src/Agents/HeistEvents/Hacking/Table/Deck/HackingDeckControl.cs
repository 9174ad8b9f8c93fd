/*
 * Deck control for the hacking table, using the shared deck logic.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Deck
{
    public class HackingDeckControl : DeckControl<HackingControl, HackingState, CALRIVAN.Generics.Model, HackingDeckView>
    {
    }
}
