/*
 * Extends the card container with placement from a placeholder transform and burying a card with a
 * completion callback.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public interface IGraveControl : ICardControl
    {
        void SetPosition(Transform placeholderTransform);

        void BuryCard(CardInstanceControl card, Animation.Callback callback);
    }
}
