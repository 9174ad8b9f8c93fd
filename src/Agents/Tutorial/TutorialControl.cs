/*
 * Control component exposing a public CloseTutorial method with an empty body.
 */
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Tutorial {
    public class TutorialControl : Control {
        public void CloseTutorial() {
        }
    }
}
