/*
 * Moves a main-side card's holder from where it currently sits toward a world activation point,
 * and scales it back to the base hand scale. It captures the current position and scale instead of
 * forcing a start pose. It eases linearly and leaves rotation and opacity unset in the returned
 * state.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardActivationMainAnimation : CardAnimation
    {
        private Vector3 originPoint;
        private Vector3 targetPoint;
        
        private Vector3 originScale;
        private Vector3 targetScale;
        
        public CardActivationMainAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback, Vector3 activationWorldPosition) : base(card, "Card Activation Animation", durationTime, callback)
        {
            originPoint = CurrentHolderPosition();
            targetPoint = card.ObtainView().transform.InverseTransformPoint(activationWorldPosition);
            targetPoint.z = originPoint.z;

            originScale = CurrentScale();
            targetScale = Constants.HandCardBaseScale;
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, BetweenVectors(originPoint, targetPoint));
            state.targetScale = new System.Tuple<bool, Vector3>(true, BetweenVectors(originScale, targetScale));
            return state;
        }
    }
}
