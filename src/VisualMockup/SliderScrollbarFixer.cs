/*
 * Copies the scroll view's vertical normalized position into the slider. The value comes from the
 * ScrollRect, not from amount, and is written only when the two differ.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VisualMockup
{
    public class SliderScrollbarFixer : MonoBehaviour
    {
        public Slider Slider;
        public ScrollRect ScrollView;

        public void OnScrollViewScrollChange(Vector2 amount)
        {
            if (! Mathf.Approximately(ScrollView.verticalNormalizedPosition, Slider.value))
            {
                Slider.value = ScrollView.verticalNormalizedPosition;
            }
        }
    }
}
