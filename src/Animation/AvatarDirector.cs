/*
 * Plays an avatar's attack and hit timelines and slides the avatar between its starting spot and a
 * target. An attack call sets target1 or target2 as the current target, then plays the
 * PlayableDirector under the child Animations/Attack. PlayHitOnCurrentTarget and
 * MoveToCurrentTargetPosition act on that stored target, so an attack call must come before them.
 * The base position is recorded once, in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace Animation
{
    public class AvatarDirector : MonoBehaviour
    {
        public AvatarDirector target1;
        public AvatarDirector target2;
        public float moveOnAttack = 0f;

        private AvatarDirector currentTarget = null;
        public Vector3 basePosition;

        private void Awake()
        {
            basePosition = this.transform.position;
        }

        public void PlayAttack1()
        {
            var director = FindDirector("Attack");
            currentTarget = target1;
            director.Play();
        }

        public void PlayAttack2()
        {
            var director = FindDirector("Attack");
            currentTarget = target2;
            director.Play();
        }

        public void PlayHit()
        {
            var director = FindDirector("Hit");
            director.Play();
        }

        public void PlayHitOnCurrentTarget()
        {
            currentTarget.PlayHit();
        }

        public void MoveToCurrentTargetPosition(float durationSecs) {
            var targetPos = currentTarget.transform.Find("AttackTarget").position;
            StartCoroutine(MoveCoroutine(targetPos, durationSecs));
        }

        public void MoveToBasePosition(float durationSecs)
        {
            StartCoroutine(MoveCoroutine(basePosition, durationSecs));
        }

        private PlayableDirector FindDirector(string animation)
        {
            // Transform.Find returns null for a missing child, so a missing Animations or named
            // child makes the next call fail with a null reference.
            var animationsTransform = transform.Find("Animations");
            var animationTransform = animationsTransform.Find(animation);
            var director = animationTransform.GetComponent<PlayableDirector>();
            return director;
        }

        IEnumerator MoveCoroutine(Vector3 destination, float duration)
        {
            var initialPosition = transform.position;
            // Linear move from where the avatar stood when the move began. With a 1-second
            // duration and 0.3-second frames, progress runs 0, 0.3, 0.6 and 0.9, and the final
            // assignment then lands exactly on the destination.
            for (var timer = 0f; timer <= duration; timer += Time.deltaTime)
            {
                float decimalProgress = timer / duration;
                Vector3 diff = destination - initialPosition;
                transform.position = initialPosition + diff * decimalProgress;
                yield return null;
            }

            transform.position = destination;
        }
}
}
