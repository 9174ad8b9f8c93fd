/*
 * Holds a card's canvas group, visual parent and target width; rectTransform is null when the
 * transform is not a RectTransform.
 */
using UnityEngine;

namespace VisualMockup
{
    public class CardReferenceHolder : MonoBehaviour
    {
        public CanvasGroup CardCanvas;
        public RectTransform CardVisualParent;
    
        public float TargetWidth;

        public RectTransform rectTransform => transform as RectTransform;
    }
}
