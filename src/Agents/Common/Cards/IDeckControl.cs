/*
 * Extends the card container with placement from a placeholder transform and a visible counter.
 */
using UnityEngine;

namespace Agents.Common.Cards
{
    public interface IDeckControl : ICardControl
    {
        void SetPosition(Transform placeholderTransform);

        Transform Transform();

        void SetVisibleCounter(int visibleCount);

        int VisibleCounter();
    }
}
