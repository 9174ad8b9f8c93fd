/*
 * Every late update, clips the active MaskableGraphics on this object and its children to Target's
 * world-space rectangle, from corner 0 (bottom-left) to corner 2 (top-right).
 */
using UnityEngine;
using UnityEngine.UI;

namespace VisualMockup
{
    public class ClipRectToTarget : MonoBehaviour
    {
        public RectTransform Target;

        private void LateUpdate()
        {
            var corners = new Vector3[4];
            Target.GetWorldCorners(corners);
            var clipRect = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
            foreach (var graphic in GetComponentsInChildren<MaskableGraphic>())
            {
                graphic.SetClipRect(clipRect, true);
            }
        }
    }
}
