/*
 * Animates a newly drawn card from where its view currently sits into its docked slot. The
 * constructor tilts the holder to the given start rotation, activates and shows the view,
 * reparents it under the card while keeping its world pose, and sets both sides to 30% opacity.
 * Animate then moves the view to DockedPosition, grows it from 40% of base hand scale to
 * DockedScale, turns it upright and fades it to opaque, all linearly.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardDrawingAnimation : CardAnimation
    {
        private Vector3 targetRotation = Vector3.zero;

        private Vector3 originPoint;
        private Vector3 targetPoint;

        private Vector3 originScale;
        private Vector3 targetScale;

        private Vector3 originRotation;
        
        /// <summary>
        /// Opacity endpoints. The start value is also applied in the constructor, so the first
        /// frame matches what Animate returns at T=0.
        /// </summary>
        private const float CardStartOpacity = 0.3f;
        private const float CardTargetOpacity = 1f;
        
        public CardDrawingAnimation(CardInstanceControl card, float durationTime, Vector3 originRotation, Animation.Callback callback) : base(card, "Card Drawing Animation", durationTime, callback)
        {
            this.originRotation = originRotation;
            card.ObtainView().viewHolder.transform.eulerAngles = originRotation;
            card.ObtainView().gameObject.SetActive(true);
            card.ObtainView().SetSortOrder(card.transform.GetSiblingIndex());
            card.ObtainView().transform.SetParent(card.transform, true);
            card.ObtainView().Visibility(true);
            card.ObtainView().SetBothSidesAlpha(CardStartOpacity);
            card.ObtainView().UpdateView();
            
            originPoint = CurrentViewPosition();
            targetPoint = card.ObtainView().DockedPosition();

            // The start scale is fixed at 40% of base hand scale on x and y, whatever the view's
            // current scale.
            originScale = new Vector3(0.4f * Constants.HandCardBaseScale.x, 0.4f * Constants.HandCardBaseScale.y, 1);
            targetScale = card.ObtainView().DockedScale();
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            
            var currentScale = BetweenVectors(originScale, targetScale, Easing.Linear);
            var currentPoint = BetweenVectors(originPoint, targetPoint, Easing.Linear);

            // Linear example: at T=0.5, a start rotation of (0,0,20) gives (0,0,10) and the
            // opacity is 0.65.
            var currentRotation = BetweenVectors(originRotation, targetRotation, Easing.Linear);
            var opacity = BetweenFloats(CardStartOpacity, CardTargetOpacity, Easing.Linear);
            
            state.targetViewPosition = new System.Tuple<bool, Vector3>(true, currentPoint);
            state.targetScale = new System.Tuple<bool, Vector3>(true, currentScale);
            state.targetCardOpacity = new System.Tuple<bool, float>(true, opacity);
            state.targetRotation = new System.Tuple<bool, Vector3>(true, currentRotation);
            return state;
        }
    }
}
