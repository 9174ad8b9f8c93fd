/*
 * Lifts a card into its selected slot. The view is reparented under SelectedTransform, its local
 * position is zeroed, and the holder is put back at its former world position so nothing jumps.
 * Animate then moves the holder's local offset to zero and the scale to base hand scale, both
 * linearly.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardSelectedAnimation : CardAnimation
    {
        private Vector3 originPoint;
        private Vector3 targetPoint;
        
        private Vector3 originScale;
        private Vector3 targetScale;
        
        public CardSelectedAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback = null) : base(card, "Card Selected Animation", durationTime, callback)
        {
            var worldPosition = card.ObtainView().viewHolder.position;
            // With worldPositionStays false, the view keeps its local values under the new parent,
            // which is why the holder's world position must be restored afterward.
            card.ObtainView().transform.SetParent(card.ObtainView().SelectedTransform(), false);
            card.ObtainView().transform.localPosition = Vector3.zero;
            card.ObtainView().viewHolder.position = worldPosition;
            
            originScale = CurrentScale();
            targetScale = Constants.HandCardBaseScale;
            
            originPoint = CurrentHolderPosition();
            targetPoint = Vector3.zero;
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
