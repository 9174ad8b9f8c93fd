/*
 * Base for every card animation: it owns the card, name, duration, optional blend-out timing and
 * completion callback, and turns elapsed time into a normalized progress T. Subclasses capture
 * origin and target values in their constructors. Each frame they call base.Animate first to
 * advance time and get a state carrying weight and name, then fill channels with BetweenVectors or
 * BetweenFloats, which read the T just updated. The current/set helpers read and write the card
 * view's holder transform and opacity directly.
 */
using System;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public abstract class CardAnimation
    {
        /// <summary>
        /// Curves that map T to an interpolation fraction; every one returns 0 at T=0 and 1 at T=1.
        /// </summary>
        public enum Easing
        {
            Linear,
            OutQuad,
            OutExpo,
            InExpo,
            InQuad,
        }
        
        public CardInstanceControl card;
        public string name;

        /// <summary>
        /// Progress, capped at 1 and set only by Animate; MinusT holds 1 - T.
        /// </summary>
        protected float T;
        protected float MinusT;
        public float durationTime;
        public float elapsedTime;

        /// <summary>
        /// Blend-out timing: when blendingDurationTime is above zero, Animate lowers the returned
        /// weight as blendingElapsedTime grows; at zero the weight stays 1.
        /// </summary>
        public float blendingDurationTime;
        public float blendingElapsedTime;

        public Animation.Callback callback;

        public CardAnimation(CardInstanceControl card, string name, float durationTime, Animation.Callback callback)
        {
            this.card = card;
            this.name = name;
            this.durationTime = durationTime;
            this.callback = callback;
        }

        public virtual CardAnimationState Animate(float t)
        {
            // This must run before the Between helpers each frame, since they interpolate with the
            // T computed here. Example: durationTime 0.5 and elapsedTime 0.2 give T 0.4; once
            // elapsedTime passes 0.5, T stays 1.
            elapsedTime += t;
            T = Math.Min(elapsedTime / durationTime, 1f);
            
            float weight = 1f;
            if (blendingDurationTime > 0f)
            {
                blendingElapsedTime += t;
                // The weight fades linearly: with blendingDurationTime 0.2, after 0.05 s of
                // blending the weight is 0.75, and at 0.2 s it is 0.
                weight = 1f - blendingElapsedTime / blendingDurationTime;
            }
            
            MinusT = 1f - T;

            return new CardAnimationState()
            {
                weight = weight,
                name = name
            };
        }

        /// <summary>
        /// Clamped so that running past the duration reports 0 rather than a negative time.
        /// </summary>
        public float RemainingTime() => Math.Max(0f, durationTime - elapsedTime);

        public Vector3 CurrentViewPosition() => card.ObtainView().transform.position;
        
        public Vector3 CurrentHolderPosition() => card.ObtainView().viewHolder.localPosition;
        public void SetCurrentHolderPosition(Vector3 position) => card.ObtainView().viewHolder.localPosition = position;
        
        /// <summary>
        /// Uses the holder's world euler angles, not its local ones.
        /// </summary>
        public Vector3 CurrentRotation() => card.ObtainView().viewHolder.eulerAngles;
        public void SetCurrentRotation(Vector3 rotation) => card.ObtainView().viewHolder.eulerAngles = rotation;
        
        public Vector3 CurrentScale() => card.ObtainView().viewHolder.localScale;
        
        public void SetCurrentScale(Vector3 scale) => card.ObtainView().SetViewHolderScale(scale);
        
        public float CurrentCardOpacity() => card.ObtainView().frontSide.alpha;
        
        public void SetCurrentCardOpacity(float f) => card.ObtainView().SetBothSidesAlpha(f);
        
        /// <summary>
        /// Returns origin + f(T) * (target - origin). At T 0.5 the fraction is 0.5 for Linear, 0.75
        /// for OutQuad, 0.25 for InQuad, about 0.969 for OutExpo and about 0.031 for InExpo.
        /// </summary>
        public Vector3 BetweenVectors(Vector3 origin, Vector3 target, Easing easing = Easing.Linear)
        {
            var diff = target - origin;
            switch (easing)
            {
                case Easing.Linear:
                {
                    return origin + T * diff;
                }
                case Easing.OutQuad:
                {
                    var t_quad = 1f - (1f - T) * (1f - T);
                    return origin + t_quad * diff;
                }
                case Easing.OutExpo:
                {
                    // The raw formula gives 1 - 2^-10 at T=1, just short of 1, so T near 1 snaps
                    // to exactly 1 and the result lands on the target.
                    var t_expo = Mathf.Approximately(T, 1f) ? 1f : 1f - (float) Math.Pow(2, -10 * T);
                    return origin + t_expo * diff;
                }
                case Easing.InExpo:
                {
                    // The raw formula gives 2^-10 at T=0, so T=0 is special-cased to start exactly
                    // at the origin.
                    var t_inExpo = T == 0f ? 0f : (float) Math.Pow(2, 10 * T - 10);
                    return origin + t_inExpo * diff;
                }
                case Easing.InQuad:
                {
                    var t_inquad = T * T;
                    return origin + t_inquad * diff;
                }
            }

            // Reached only for an Easing value outside the declared members.
            throw new ArgumentException("Unrecognised easing: " + easing.ToString());
        }
        
        /// <summary>
        /// Applies the same curves as BetweenVectors to a single float.
        /// </summary>
        public float BetweenFloats(float origin, float target, Easing easing = Easing.Linear)
        {
            var diff = target - origin;
            switch (easing)
            {
              
                case Easing.Linear:
                {
                    return origin + T * diff;
                }
                case Easing.OutQuad:
                {
                    var t_quad = 1f - (1f - T) * (1f - T);
                    return origin + t_quad * diff;
                }
                case Easing.OutExpo:
                {
                    var t_expo = Mathf.Approximately(T, 1f) ? 1f : 1f - (float) Math.Pow(2, -10 * T);
                    return origin + t_expo * diff;
                }
                case Easing.InExpo:
                {
                    var t_inExpo = T == 0f ? 0f : (float) Math.Pow(2, 10 * T - 10);
                    return origin + t_inExpo * diff;
                }
                case Easing.InQuad:
                {
                    var t_inquad = T * T;
                    return origin + t_inquad * diff;
                }
            }

            throw new ArgumentException("Unrecognised easing: " + easing.ToString());
        }
    }
}
