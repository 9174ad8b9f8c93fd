/*
 * Fades a card out to full transparency with an InQuad curve, so it stays mostly visible at first
 * and vanishes quickly near the end. The constructor first resets the card and view local
 * positions to zero while restoring the holder's world position, so the holder keeps its on-screen
 * spot. It also clears the glow.
 */
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardBuryingAnimation : CardAnimation
    {
        private float originOpacity;
        private float targetOpacity;
        
        public CardBuryingAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback) : base(card, "Card Burring Animation", durationTime, callback)
        {
            var viewPosition = card.ObtainView().viewHolder.position;
            card.transform.localPosition = Vector3.zero;
            card.ObtainView().transform.localPosition = Vector3.zero;
            card.ObtainView().viewHolder.position = viewPosition;
            card.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            
            originOpacity = CurrentCardOpacity();
            targetOpacity = 0f;
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            state.targetCardOpacity = new System.Tuple<bool, float>(true, BetweenFloats(originOpacity, targetOpacity, Easing.InQuad));
            return state;
        }
    }
}
