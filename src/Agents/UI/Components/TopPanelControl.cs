/*
 * Top bar control that can turn navigation on or off for all of its child selectables, and can
 * open the pause menu.
 */
using System.Linq;
using CALRIVAN.Generics;

namespace Agents.UI.Components {
    public class TopPanelControl : Control {
        private System.Collections.Generic.List<UnityEngine.UI.Selectable> _selectables;

        public void ToggleNavigation(bool navigationEnabled) {
            // The list is collected again on each call, so selectables added since the last call
            // are included; inactive children are not collected.
            _selectables = GetComponentsInChildren<UnityEngine.UI.Selectable>().ToList();
            _selectables.ForEach(s => s.enabled = navigationEnabled);
        }

        public void OpenPauseMenu() {
            MainControl.OpenPauseMenu();
        }
    }
}
