/*
 * Keeps a settings row's animator in its Selected or Normal state by checking the UI selection
 * every frame. The row counts as selected when the selection is the row itself, anything inside
 * it, or an object named "Blocker" while the row is already selected. Triggers fire only when this
 * state changes.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Agents.SettingsMenu {
    public class SettingRowControl : Control, ISelectHandler {
        public Animator animator;
        private bool _selected;
        private GameObject _lastSelected;

        public override void OnOpen() {
            base.OnOpen();
            animator = GetComponent<Animator>();
        }

        private void Update() {
            var selected = EventSystem.current.currentSelectedGameObject;
            var isSelected = selected == gameObject;
            if (!isSelected && selected != null) {
                // The Blocker case can only keep an existing highlight, because it requires
                // _selected to already be true.
                isSelected = EventSystem.current.currentSelectedGameObject.transform.GetComponentInParent<SettingRowControl>() == this
                             || (_selected && selected.name == "Blocker");
            }

            // Comparing with _selected stops the animator trigger from being re-sent every frame.
            if (isSelected != _selected) {
                SetSelected(isSelected);
            }
        }

        private void SetSelected(bool selected) {
            _selected = selected;
            if (selected) {
                animator.SetTrigger("Selected");
            } else {
                animator.SetTrigger("Normal");
            }
        }

        public void OnSelect(BaseEventData eventData) {
            SetSelected(true);
        }
    }
}
