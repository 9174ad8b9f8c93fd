/*
 * Swaps the active input action map and tracks which 2D collider lies under the pointer.
 * ToggleActionMap disables the actions InputActions returns, announces the new map through
 * actionMapChange, then enables it. UIMouseHandler casts a zero-length 2D ray at the pointer's
 * world position. It compares the hit with previousCollider, the only state kept between calls,
 * and sends exit and enter notifications to enabled IMouseHandler components.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Input {
    /// <summary>
    /// Switches input action maps and forwards mouse hover events to the UI handlers under the pointer.
    /// </summary>
    public class InputManager : CALRIVAN.Generics.Control {
        
        private Collider2D previousCollider;
        private bool mouseClick = false;

        public event Action<InputActionMap> actionMapChange;

        /// <summary>
        /// The early return skips the disable and the event when the map is already active;
        /// subscribers run after the old actions are disabled but before the new map is enabled.
        /// </summary>
        public void ToggleActionMap(InputActionMap actionMap) {
            if (actionMap.enabled) { return; }
            InputActions().Disable();
            actionMapChange?.Invoke(actionMap);
            actionMap.Enable();
        }

        private void Update() {
        }
        
        private void UIMouseHandler() {
            Debug.Log(Pointer.current.position);
            Vector2 mousePos = Pointer.current.position.ReadValue();
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 0));
            
            // A zero direction turns the cast into a point test, reporting the collider that
            // contains the pointer.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(worldPos.x, worldPos.y), Vector2.zero);

            bool colliderExists = !(previousCollider is null);
            CALRIVAN.UI.IMouseHandler previousColliderMouseHandler = colliderExists ? previousCollider.GetComponent<CALRIVAN.UI.IMouseHandler>() : null;
            bool previousColliderMouseHandlerExists = previousColliderMouseHandler != null;
            bool previousColliderMouseHandlerIsActive = previousColliderMouseHandlerExists && ((MonoBehaviour)previousColliderMouseHandler).enabled; 
            Collider2D hitCollider = hit.collider;
            CALRIVAN.UI.IMouseHandler hitColliderMouseHandler = hitCollider?.GetComponent<CALRIVAN.UI.IMouseHandler>();
            bool hitColliderMouseHandlerExists = hitColliderMouseHandler != null;
            bool hitColliderMouseHandlerIsActive = hitColliderMouseHandler != null && ((MonoBehaviour)hitColliderMouseHandler).enabled; 

            // Exit and enter fire only when the collider changes, so a steady hover makes no
            // repeat calls; disabled handlers are skipped, but previousCollider still moves on.
            bool colliderChanged = (previousCollider != hitCollider);
            
            if (colliderExists && previousColliderMouseHandlerExists && colliderChanged && previousColliderMouseHandlerIsActive) {
                previousColliderMouseHandler.OnMouseExit();
            }

            if (hitColliderMouseHandlerExists && hitColliderMouseHandlerIsActive) {
                if (colliderChanged) {
                    hitColliderMouseHandler.OnMouseEnter();
                }
            }
            
            previousCollider = hitCollider;
        }
    }
}
