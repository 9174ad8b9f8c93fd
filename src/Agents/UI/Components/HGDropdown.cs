/*
 * Keeps an open dropdown list scrolled to the highlighted option while a gamepad is in use.
 * ScrollToSelected does not use its item argument. It takes the EventSystem's current selection,
 * because with a gamepad that is the highlighted row, and passes it to a focus helper together
 * with the dropdown's child ScrollRect.
 */
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    public class HGDropdown : Control
    {
        private TMP_Dropdown _dropdown;

        private void Awake()
        {
            base.Awake();
            _dropdown = GetComponent<TMP_Dropdown>();
        }

        public void ScrollToSelected(GameObject item)
        {
            if (MainControl.IsGamepadOn())
            {
                //On gamepad, the "current selected" is the one that is highlighted.
                var currentSelectedGameObject = EventSystem.current.currentSelectedGameObject.transform;

                var scrollRect = _dropdown.GetComponentInChildren<ScrollRect>();
                // The `as` cast yields null if the selected transform is not a RectTransform.
                ScrollViewFocusFunctions.FocusOnItem(scrollRect, currentSelectedGameObject as RectTransform);
            } 
        }

        public void ScrollToCurrent()
        {
            
        }
    }
}
