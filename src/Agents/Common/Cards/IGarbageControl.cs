/*
 * Extends the card container with three operations: discarding a card with an optional completion
 * callback, placing it from a placeholder transform, and a visible counter that can be set and
 * read.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public interface IGarbageControl : ICardControl
    {
        void DiscardCard(CardInstanceControl card, Animation.Callback callback = null);

        void SetPosition(Transform placeholderTransform);

        void SetVisibleCounter(int visibleCount);

        int VisibleCounter();
    }
}
