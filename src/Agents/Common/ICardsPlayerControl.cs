/*
 * Contract for a card-playing participant: it subscribes to card manipulation events and exposes
 * its cards control, deck definition, main flag and last played card.
 */
using Agents.Common.Cards.CardInstance;
using Combat;

namespace Agents.Common
{
    public interface ICardsPlayerControl
    {
        void CardManipulationSubscribe(CardManipulationEvent manipulationEvent);

        ICardsControl CardsControl();

        DeckDefinition GetDeckDefinition();

        bool IsMain();

        CardInstanceControl LastPlayedCard();
    }
}
