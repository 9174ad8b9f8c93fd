/*
 * Animates an enemy-side card into view at its activation point. The constructor shows the card's
 * view, forces it into a small, tilted, faint starting pose and records where its holder sits.
 * Each Animate call then eases holder position, rotation, scale and opacity toward an upright,
 * opaque, base-scale pose at the given world position. All four channels use OutExpo, so most of
 * the motion happens early in the duration.
 */
using Cards;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardActivationEnemyAnimation : CardAnimation
    {
        private Vector3 originPoint;
        private Vector3 targetPoint;

        private Vector3 originRotation = new(0,0,-30);
        private Vector3 targetRotation = Vector3.zero;

        private float originOpacity = 0.3f;
        private float targetOpacity = 1f;
        
        /// <summary>
        /// Starts at 30% of the base hand scale on x and y, while z stays 1.
        /// </summary>
        private Vector3 originScale = new(Constants.HandCardBaseScale.x * 0.3f, Constants.HandCardBaseScale.y * 0.3f, 1);
        private Vector3 targetScale = Constants.HandCardBaseScale;
        
        public CardActivationEnemyAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback, Vector3 activationWorldPosition) : base(card, "Card Activation Animation", durationTime, callback)
        {
            var view = card.ObtainView();
            view.gameObject.SetActive(true);
            view.Visibility(true);
            view.SetSortOrder(card.transform.GetSiblingIndex());
            view.SetGlowColor(CardInstanceView.GlowColor.None);
            // The start pose is applied right away, so the view already shows it before the first
            // Animate call.
            SetCurrentScale(originScale);
            SetCurrentRotation(originRotation);
            SetCurrentCardOpacity(originOpacity);
            view.UpdateView();
            
            originPoint = CurrentHolderPosition();
            // The world activation point is converted into the view transform's local space. Its z
            // is then copied from the origin so the card moves only in x and y.
            targetPoint = view.transform.InverseTransformPoint(activationWorldPosition);
            targetPoint.z = originPoint.z;
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            state.targetHolderPosition = new System.Tuple<bool, Vector3>(true, BetweenVectors(originPoint, targetPoint, Easing.OutExpo));
            state.targetRotation = new System.Tuple<bool, Vector3>(true, BetweenVectors(originRotation, targetRotation, Easing.OutExpo));
            state.targetScale = new System.Tuple<bool, Vector3>(true, BetweenVectors(originScale, targetScale, Easing.OutExpo));
            state.targetCardOpacity = new System.Tuple<bool, float>(true, BetweenFloats(originOpacity, targetOpacity, Easing.OutExpo));
            return state;
        }
    }
}
