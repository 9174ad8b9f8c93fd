/*
 * Discards a main-side card by collapsing it onto its anchor. The constructor clears the glow and
 * re-zeroes the card and view local positions while keeping the holder fixed in world space.
 * Animate then eases holder position to zero, rotation to -90 degrees on z, scale to 30% of base
 * hand scale and opacity from its current value to 0. All channels use InQuad, so at half the
 * duration only a quarter of each change has happened.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardDiscardingMainAnimation : CardAnimation
    {
        private Vector3 originPoint;
        private Vector3 targetPoint;

        private Vector3 originRotation;
        private Vector3 targetRotation;

        private Vector3 originScale;
        private Vector3 targetScale;

        private float originOpacity;
        private float targetOpacity;
        
        public CardDiscardingMainAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback) : base(card, "Card Discarding Animation", durationTime, callback)
        {
            // The holder's world position is saved before the reset and written back after it, so
            // zeroing the parents does not make the card jump on screen.
            var viewPosition = card.ObtainView().viewHolder.position;
            card.transform.localPosition = Vector3.zero;
            card.ObtainView().transform.localPosition = Vector3.zero;
            card.ObtainView().viewHolder.position = viewPosition;
            card.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            
            originPoint = card.ObtainView().viewHolder.localPosition;
            targetPoint = Vector3.zero;
            
            originRotation = CurrentRotation();
            targetRotation = new Vector3(0,0,-90);
            
            originScale = CurrentScale();
            targetScale = new Vector3(0.3f * Constants.HandCardBaseScale.x, 0.3f * Constants.HandCardBaseScale.y, 1f);
            
            originOpacity = CurrentCardOpacity();
            targetOpacity = 0f;
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, BetweenVectors(originPoint, targetPoint, Easing.InQuad));
            state.targetScale = new System.Tuple<bool, Vector3>(true, BetweenVectors(originScale, targetScale, Easing.InQuad));
            state.targetRotation = new System.Tuple<bool, Vector3>(true, BetweenVectors(originRotation, targetRotation, Easing.InQuad));
            state.targetCardOpacity = new System.Tuple<bool, float>(true, BetweenFloats(originOpacity, targetOpacity, Easing.InQuad));            return state;
        }
    }
}
