/*
 * Snaps a card to its hover pose: with zero duration, Animate sets the holder position to the
 * view's viewHolderHoverPosition and the scale to the hover scale directly, without interpolation.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardHoverOnAnimation : CardAnimation
    {
        public Vector3 targetPoint;
        public Vector3 targetScale;

        public CardHoverOnAnimation(CardInstanceControl card, Animation.Callback callback) : base(card, "Card HoverOn Animation", 0f, callback)
        {
            targetPoint = card.ObtainView().viewHolderHoverPosition;
            targetScale = Constants.HandCardHoverScale;
            Debug.Log($"Animate hover on {card.transform.parent.name}>{card.transform.name} {targetPoint} {targetScale}");
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            // These targets are not scaled by T, so every frame of this animation yields the same
            // pose.
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, targetPoint);
            state.targetScale = new System.Tuple<bool, Vector3>(true, targetScale);
            return state;
        }
    }
}
