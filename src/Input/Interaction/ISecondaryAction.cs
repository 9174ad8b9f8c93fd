/*
 * Declares an optional secondary-action hook whose default body does nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Input.Interaction {
    public interface ISecondaryAction {
        public void OnSecondaryAction() {
        }
    }
}
