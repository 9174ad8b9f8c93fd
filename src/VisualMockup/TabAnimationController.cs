/*
 * Lets UI events set an Animator bool to true or false by passing the parameter's name.
 */
using UnityEngine;

namespace VisualMockup
{
    public class TabAnimationController : MonoBehaviour
    {
        public Animator AnimationController;

        public void SetBoolToTrue(string boolTag)
        {
            AnimationController.SetBool(boolTag, true);
        }

        public void SetBoolToFalse(string boolTag)
        {
            AnimationController.SetBool(boolTag, false);
        }
    }
}
