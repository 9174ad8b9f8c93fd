/*
 * Writes the hover state into an Animator bool named by HoverKey, which defaults to Hovered.
 */
using UnityEngine;

namespace VisualMockup
{
    public class GenericHoverControl : MonoBehaviour
    {
        public string HoverKey = "Hovered";
        public Animator AnimationController;

        public void OnHover(bool hover)
        {
            AnimationController.SetBool(HoverKey, hover);
        }
    }
}
