/*
 * Deck view for hacking, reusing the shared deck view unchanged.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Deck
{
    public class HackingDeckView : DeckView
    {
    }
}
