/*
 * Card animation that adds no channels of its own: each Animate call only advances time through
 * the base class and returns the weight and name, so it just runs out its duration.
 */
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardAttachingAnimation : CardAnimation
    {
        public CardAttachingAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback = null) : base(card, "Card Attaching Animation", durationTime, callback)
        {
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            return state;
        }
    }
}
