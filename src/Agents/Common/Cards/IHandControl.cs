/*
 * Extends the card container with hand operations. It draws a card, activates and deactivates
 * cards with completion callbacks, and refreshes which cards are activable and where docked cards
 * sit. It places the hand and its activation point, and switches navigation and reshuffling modes.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public interface IHandControl : ICardControl
    {
        void DrawCard(CardInstanceControl cardToDraw, Animation.Callback callback = null);

        void UpdateActivable();

        void UpdateDockedCardsPositionsAndMove();

        void CardActivated(CardInstanceControl card, Animation.Callback callback);

        void CardDeactivated(CardInstanceControl card, bool animate, Animation.Callback callback);

        void SetPosition(Transform placeholderTransform);

        void SetActivationPointPosition(Transform placeholderTransform);

        void SetActivationPointScale(Vector3 handActivationScaleMain);

        void NormalNavigation();

        void DisableNavigation();

        void Reshuffling(bool state);
    }
}
