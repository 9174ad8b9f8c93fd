/*
 * Scrolls the enclosing ScrollRect so this cell is in view whenever the cell becomes the UI
 * selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.Masterplan {
    public class CellControl : CALRIVAN.Generics.Control, ISelectHandler {
        private ScrollRect _scrollRect;

        public override void Awake() {
            base.Awake();
            // The ScrollRect is found once, and the search includes inactive parents, so the view
            // can be found even while it is hidden.
            _scrollRect = GetComponentInParent<ScrollRect>(true);
        }

        public void OnSelect(BaseEventData eventData) {
            ScrollViewFocusFunctions.FocusOnItem(_scrollRect, transform as RectTransform);
        }
    }
}
