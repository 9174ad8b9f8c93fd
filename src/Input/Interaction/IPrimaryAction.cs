/*
 * Declares an optional primary-action hook whose default body does nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Input.Interaction {
    public interface IPrimaryAction {
        public void OnPrimaryAction() {
        }
    }
}
