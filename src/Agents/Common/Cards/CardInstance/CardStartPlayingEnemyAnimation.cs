/*
 * Gives an enemy card a slight linear swell at the start of play: scale grows from its current
 * value by 2% on x and y while z is set to 1. For example, a current scale of (1,1,1) ends at
 * (1.02,1.02,1).
 */
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
    public class CardStartPlayingEnemyAnimation : CardAnimation
    {
        public Vector3 originScale;
        public Vector3 targetScale;
        
        public CardStartPlayingEnemyAnimation(CardInstanceControl card, float durationTime, Animation.Callback callback) : base(card, "Card Start Playing Animation", durationTime, callback)
        {
            originScale = CurrentScale();
            targetScale = new Vector3(originScale.x * 1.02f, originScale.y * 1.02f, 1f);
        }

        public override CardAnimationState Animate(float deltaTime)
        {
            var state = base.Animate(deltaTime);
            state.targetScale = new System.Tuple<bool, Vector3>(true, BetweenVectors(originScale, targetScale));
            return state;
        }
    }
}
