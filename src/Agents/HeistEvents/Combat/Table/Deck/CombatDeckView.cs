/*
 * Combat deck view with nothing added to the shared deck view.
 */
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using UnityEngine.Playables;

namespace Agents.HeistEvents.Combat.Table.Deck
{
    public class CombatDeckView : Agents.Common.Cards.DeckView
    {
    }
}
