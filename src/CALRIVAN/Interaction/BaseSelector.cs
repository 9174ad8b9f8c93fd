/*
 * Shared base for selectors: tracks whether a selection is open and holds a multicast completion
 * delegate. StartSelection raises the flag and adds the handler. Derived classes clear the flag,
 * invoke the delegate and unsubscribe in FinishSelection.
 */
using CALRIVAN.Generics;

namespace CALRIVAN.Interaction {
    public abstract class BaseSelector<TRootControl, TRootModel> : ChildControl<TRootControl, TRootModel, Model, View>, ISelector where TRootControl : ScreenControl where TRootModel : Model {
        protected bool _selecting;
        protected ISelector.SelectionEvent _selectionEvent;

        public abstract void FinishSelection(ISelector.SelectionEvent selectionEvent);

        public abstract void Clear();

        public void SelectionCompleteSubscribe(ISelector.SelectionEvent selectionEvent) {
            _selectionEvent += selectionEvent;
        }

        public void SelectionCompleteUnsubscribe(ISelector.SelectionEvent selectionEvent) {
            _selectionEvent -= selectionEvent;
        }

        public bool IsSelecting() {
            return _selecting;
        }

        /// <summary>
        /// Overrides must call this first so _selecting is true before they run logic that checks
        /// it or completes at once.
        /// </summary>
        public virtual void StartSelection(ISelector.SelectionEvent selectionEvent) {
            _selecting = true;
            SelectionCompleteSubscribe(selectionEvent);
        }
    }
}
