/*
 * Docks a card at its resting slot. The view is reparented under the card while keeping its world
 * pose. Animate then eases the view's world position toward DockedPosition, the holder's local
 * offset to zero and the scale toward DockedScale. All three use OutExpo, so most of the travel
 * happens early; rotation and opacity are left unset.
 */
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardDockingAnimation : CardAnimation
    {
        public Vector3 originPoint;
        public Vector3 targetPoint;
        
        public Vector3 holderOriginPoint;
        public Vector3 holderTargetPoint;
        
        public Vector3 originScale;
        public Vector3 targetScale;
        
        public CardDockingAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback) : base(card, "Card Docking Animation", durationTime, callback)
        {
            // Sort order follows the card's sibling index among its parent's children.
            card.ObtainView().SetSortOrder(card.transform.GetSiblingIndex());
            card.ObtainView().transform.SetParent(card.transform, true);
            
            // The origin is the view's world position, read after reparenting, which keeps that
            // position unchanged.
            originPoint = CurrentViewPosition();
            targetPoint = card.ObtainView().DockedPosition();

            holderOriginPoint = CurrentHolderPosition();
            holderTargetPoint = Vector3.zero;
            
            originScale = CurrentScale();
            targetScale = card.ObtainView().DockedScale();
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            
            var currentScale = BetweenVectors(originScale, targetScale, Easing.OutExpo);
            var currentPoint = BetweenVectors(originPoint, targetPoint, Easing.OutExpo);
            var holderCurrentPoint = BetweenVectors(holderOriginPoint, holderTargetPoint, Easing.OutExpo);
            
            state.targetViewPosition = new System.Tuple<bool, Vector3>(true, currentPoint);
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, holderCurrentPoint);
            state.targetScale = new System.Tuple<bool, Vector3>(true, currentScale);

            return state;
        }
    }
}
