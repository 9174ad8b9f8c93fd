/*
 * Makes pointer hover behave like selection, so mouse and gamepad reach the tooltip through the
 * same path. Entering selects this object through the root control. Leaving clears the selection.
 * Select and deselect events then turn the tooltip on and off.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;
using VisualMockup;

namespace Agents.UI.Components
{
    public class StatsAssetsControl : ChildControl<ScreenControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public TooltipControl tooltipControl;

        public void OnPointerEnter(PointerEventData eventData)
        {
            RootControl.SetSelected(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The selection is cleared only if this object still holds it, so leaving does not
            // undo a selection that another object has since taken.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                RootControl.SetSelected(null);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            tooltipControl.OnHover(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            tooltipControl.OnHover(false);
        }
    }
}
