/*
 * Opens a helper screen each time this control resumes. When a tag name is set, the helper shows
 * only once: if progress already holds the tag it returns early, otherwise it records the tag at
 * the chosen save scope and then opens the helper. With no tag name, the helper opens on every
 * resume.
 */
using System;
using Agents.UI.ScreenHelpers;
using CALRIVAN.Generics;

namespace Agents.Common {
    public class OpenHelperOnStart : Control {
        public string saveTagName;
        public SimpleScreenHelper screenHelper;
        public SaveTarget saveTarget;
            
        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);

            // Check for special tag
            if (saveTagName != null && saveTagName.Length > 0) {
                if (MainControl.GlobalProgress().HasAllTags(new[] {saveTagName}, true, true, true)) {
                    return;
                }
                
                switch (saveTarget) {
                    case SaveTarget.Global:
                        TagAddGlobal(saveTagName);
                        break;
                    case SaveTarget.Heist:
                        TagAddHeist(saveTagName);
                        break;
                    case SaveTarget.Run:
                        TagAddRun(saveTagName);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            MainControl.SetHelperScreen(screenHelper, null);
        }

        /// <summary>
        /// Starts at 1, so a field left at its default of 0 reaches the throwing default branch in
        /// OnResume.
        /// </summary>
        public enum SaveTarget {
            Global = 1,
            Heist, 
            Run
        }
    }
}
