/*
 * A gamepad bar layout that also moves the combat scene with the bar. When the bar animates up,
 * the scene transform rises to half the bar height times a fixed factor, and it returns to the
 * origin when the bar animates down. Both coroutines interpolate linearly over animationDuration
 * using Time.deltaTime. The loop exits before the ratio reaches 1, so each snaps to its final
 * height and position afterwards.
 */
using System.Collections;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using AlvoNia;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Combat
{
    public class CombatGamepadLayout : AlvoNia.GamepadLayout
    {
        public CombatControl combatControl;
        public Transform sceneTransform;

        public override IEnumerator AnimateLayoutUp()
        {
            var layoutHeightStart = barLayoutElement.preferredHeight;
            var baseScenePosition = sceneTransform.position;
            // Scene target y is layoutHeight times the factor, halved; for example, layoutHeight
            // 216 gives y = 2.
            var targetScenePosition = new Vector3(0, (float)(layoutHeight * 0.018518518518518517 / 2), 0);
            
            for (var timer = 0f; timer < animationDuration; timer += Time.deltaTime)
            {
                var ratio = (timer / animationDuration);
                var inverseRatio = 1 - ratio;

                barLayoutElement.preferredHeight = layoutHeightStart * inverseRatio + layoutHeight * ratio;
                sceneTransform.position = baseScenePosition * inverseRatio + targetScenePosition * ratio;

                yield return null;
            }

            sceneTransform.position = targetScenePosition;
            barLayoutElement.preferredHeight = layoutHeight;
        }

        public override IEnumerator AnimateLayoutDown()
        {
            var layoutHeightStart = barLayoutElement.preferredHeight;
            var baseScenePosition = sceneTransform.position;
            var targetScenePosition = Vector3.zero;
            
            for (var timer = 0f; timer < animationDuration; timer += Time.deltaTime)
            {
                var ratio = (timer / animationDuration);
                var inverseRatio = 1 - ratio;

                // The target height is 0, so only the starting height scaled by the inverse ratio
                // remains.
                barLayoutElement.preferredHeight = layoutHeightStart * inverseRatio;
                sceneTransform.position = baseScenePosition * inverseRatio + targetScenePosition * ratio;

                yield return null;
            }

            sceneTransform.position = Vector3.zero;
            barLayoutElement.preferredHeight = 0;
        }
    }
}
