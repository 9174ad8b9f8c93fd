/*
 * Drags a card's holder toward the mouse over Constants.CardFollowMouseDuration while growing it
 * to the hover scale, both linearly. The mouse world point is converted into the view transform's
 * local space and given the origin's z, so motion stays in the card's plane. No callback is
 * passed.
 */
using CALRIVAN.Queue.CardItems.Combat.Targeting;
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardFollowMouseAnimation : CardAnimation
    {
        private Vector3 originPoint;
        private Vector3 targetPoint;
        private Vector3 originScale;
        private Vector3 targetScale;
        
        public CardFollowMouseAnimation(CardInstanceControl card, Vector3 mouseWorldPosition) : base(card, "Card Follow Mouse", Constants.CardFollowMouseDuration, null)
        {
            originPoint = CurrentHolderPosition();
            targetPoint = card.ObtainView().transform.InverseTransformPoint(mouseWorldPosition);
            targetPoint.z = originPoint.z;
            originScale = CurrentScale();
            targetScale = Constants.HandCardHoverScale;
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            // Logs the origin and target on every frame.
            Debug.Log($"Follow mouse, {originPoint} {targetPoint}");
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, BetweenVectors(originPoint, targetPoint));
            state.targetScale = new System.Tuple<bool, Vector3>(true, BetweenVectors(originScale, targetScale));
            return state;
        }
    }
}
