// Stand-in for UnityEngine.UI's layout and canvas components: ScrollRect (normalised positions move the content within the viewport), layout groups and elements that keep their settings, CanvasScaler, GraphicRaycaster, and UnityEngine.UI.Extensions' FlowLayoutGroup; no layout is computed.

namespace UnityEngine.UI
{
    /// <summary>
    /// Only ScrollRect acts: its normalised positions are read from and written to the content's
    /// local position, measured against the viewport or its own rect; the other types just hold
    /// fields.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public RectTransform content;
        public RectTransform viewport;
        /// <summary>
        /// Movement type is stored but never applied here, so content is not clamped or pulled back
        /// as in Unity's ScrollRect.
        /// </summary>
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalized(0);
            set => SetNormalized(0, value);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(1, value);
        }

        private float GetNormalized(int axis)
        {
            if (content == null) return 0;
            Measure(axis, out var viewMin, out var contentMin, out var hidden);
            if (hidden <= 0 || Mathf.Approximately(hidden, 0)) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Measure(axis, out var viewMin, out var contentMin, out var hidden);
            var shift = viewMin - value * hidden - contentMin;
            var p = content.localPosition;
            content.localPosition = axis == 0 ? new Vector3(p.x + shift, p.y, p.z) : new Vector3(p.x, p.y + shift, p.z);
        }

        private void Measure(int axis, out float viewMin, out float contentMin, out float hidden)
        {
            var viewRect = viewport != null ? viewport : (RectTransform)transform;
            var view = viewRect.rect;
            var own = content.rect;
            var origin = viewRect.InverseTransformPoint(content.position);
            viewMin = axis == 0 ? view.xMin : view.yMin;
            contentMin = axis == 0 ? origin.x + own.xMin : origin.y + own.yMin;
            hidden = axis == 0 ? own.width - view.width : own.height - view.height;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour { }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight = -1f;
        public float flexibleWidth = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, whereas Unity recalculates the layout under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour { }
}

namespace UnityEngine.UI.Extensions
{
    public class FlowLayoutGroup : LayoutGroup { }
}
