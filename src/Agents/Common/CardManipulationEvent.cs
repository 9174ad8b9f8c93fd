/*
 * Declares a void callback type carrying a cards control, a card instance, that card's source and
 * destination targets, and an animation completion callback.
 */
using Agents.Common.Cards.CardInstance;

namespace Agents.Common
{
    public delegate void CardManipulationEvent(
        ICardsControl cardsControl,
        CardInstanceControl card,
        ICardsControl.CardTarget from,
        ICardsControl.CardTarget to,
        Animation.Callback callback
    );
}
