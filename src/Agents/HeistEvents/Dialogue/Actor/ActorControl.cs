/*
 * Drives a dialogue actor's Spine animation on track 0 and remembers a looping animation that
 * one-shot animations fall back to.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Agents.HeistEvents.Dialogue.Actor
{
    public class ActorControl : CALRIVAN.Generics.Control
    {
        public string actorName;
        public ActorSide currentSide;
        public ActorColor currentColor;
        public SkeletonAnimation skeletonAnimation;
        private string _loopAnimation;
        
        public override void Awake()
        {
            base.Awake();
            // The animation set on the skeleton at start becomes the default loop.
            _loopAnimation = skeletonAnimation.AnimationName;
        }

        public void PlaySingleAnimation(string id)
        {
            skeletonAnimation.AnimationState.SetAnimation(0, id, false);
            // A delay of 0 queues the loop to begin right after the one-shot ends.
            skeletonAnimation.AnimationState.AddAnimation(0, _loopAnimation, true, 0);
        }

        public void ClearSingleAnimation()
        {
            skeletonAnimation.AnimationState.ClearTracks();
            skeletonAnimation.AnimationState.AddAnimation(0, _loopAnimation, true, 0);
        }

        public void SetLoopAnimation(string id)
        {
            // Later one-shots and clears return to this new loop.
            _loopAnimation = id;
            skeletonAnimation.AnimationState.SetAnimation(0, id, true);
        }
    }
}
