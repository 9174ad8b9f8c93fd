/*
 * Moves a main-side card's holder as play begins, choosing the target by activation mode. It eases
 * the holder there with OutQuad, so the motion slows toward the end. Only the holder position
 * channel is filled.
 */
using System;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardStartPlayingMainAnimation : CardAnimation
    {
        public Vector3 holderOriginPoint;
        public Vector3 holderTargetPoint; 

        public CardStartPlayingMainAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback, CALRIVAN.Queue.CardItems.Combat.Targeting.ISelectorItem.ActivationMode activationMode) : base(card, "Card Start Playing Animation", durationTime, callback)
        {
            holderOriginPoint = CurrentHolderPosition();
            switch (activationMode)
            {
                case CALRIVAN.Queue.CardItems.Combat.Targeting.ISelectorItem.ActivationMode.Static:
                    // Static mode raises the holder 250 units on local y from where it is now.
                    holderTargetPoint = holderOriginPoint + new Vector3(0f, 250f, 0f);
                    break;
                case CALRIVAN.Queue.CardItems.Combat.Targeting.ISelectorItem.ActivationMode.MouseFollow:
                    // MouseFollow mode targets the world origin, expressed in the view transform's
                    // local space.
                    holderTargetPoint = card.ObtainView().transform.InverseTransformPoint(Vector3.zero);
                    break;
                default:
                    // Any other mode value is rejected here, at construction.
                    throw new ArgumentOutOfRangeException(nameof(activationMode), activationMode, null);
            }
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);

            var holderCurrentPoint = BetweenVectors(holderOriginPoint, holderTargetPoint, Easing.OutQuad);
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, holderCurrentPoint);

            return state;
        }
    }
}
