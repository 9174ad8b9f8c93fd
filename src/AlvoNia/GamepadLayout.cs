/*
 * Shows a bar of gamepad button hints built from a stack of bar states; the last state added is
 * the one displayed. AddState, RemoveState and SetState edit the stack and call UpdateLayout,
 * which also runs on enable and whenever the player's control scheme changes. UpdateLayout
 * destroys the previously shown state's icons and creates one icon per control of the new state
 * under that control's side parent. It then animates the bar height up when a state exists and the
 * gamepad is on, and down otherwise. Icons are stored on the ControlInfo objects, so a state holds
 * icons only while it is shown.
 */
using System.Collections;
using System.Collections.Generic;
using AlvoNia.Gamepad;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlvoNia
{
    public class GamepadLayout : Control
    {
        public enum Side
        {
            Left,
            Right
        }

        public class ControlInfo
        {
            public string actionId;
            public string textId;
            public Side side;
            public bool hasKeyboardVariant;
            public bool enabled = true;
            public GamepadIconControl iconControl;

            /// <summary>
            /// Updates the flag and, when an icon is currently built for this control, shows or
            /// hides it at once.
            /// </summary>
            public void SetEnabled(bool value)
            {
                enabled = value;
                if (iconControl != null) iconControl.gameObject.SetActive(value);
            }
        }

        public class GamepadBarState
        {
            public List<ControlInfo> list = new List<ControlInfo>();

            /// <summary>
            /// Appends a hint to this state and returns it, so it can later be toggled with
            /// SetEnabled.
            /// </summary>
            public ControlInfo Add(string actionId, string textId, Side side = Side.Right, bool enabled = true, bool hasKeyboardVariant = false)
            {
                var control = new ControlInfo { actionId = actionId, textId = textId, side = side, enabled = enabled, hasKeyboardVariant = hasKeyboardVariant };
                list.Add(control);
                return control;
            }

            public ControlInfo ById(string textId)
            {
                // Matches by text id, not action id. Returns null when nothing matches and the
                // first match when several share the id.
                return list.Find(control => control.textId == textId);
            }
        }

        public LayoutElement barLayoutElement;
        public float layoutHeight;
        public float animationDuration;
        public GamepadIconControl iconPrefab;
        public Transform leftParent;
        public Transform rightParent;
        public List<GamepadBarState> states = new List<GamepadBarState>();

        private GamepadBarState _shownState;
        /// <summary>
        /// Direction of the last animation started; UpdateLayout compares against it so the height
        /// animation restarts only when the direction changes.
        /// </summary>
        private bool _shownUp;

        private void OnEnable()
        {
            // Subscribed here and unsubscribed in OnDisable, so a disabled bar ignores scheme
            // changes; the two must stay paired.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateLayout();
        }

        private void OnDisable()
        {
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateLayout();
        }

        public GamepadBarState CurrentState()
        {
            // Top of the stack, meaning the most recently added state, or null when the stack is
            // empty.
            return states.Count > 0 ? states[states.Count - 1] : null;
        }

        public void AddState(GamepadBarState state)
        {
            // Removing first moves a state that is already present to the top instead of listing
            // it twice: [A, B] plus A gives [B, A].
            states.Remove(state);
            states.Add(state);
            UpdateLayout();
        }

        public void RemoveState(GamepadBarState state)
        {
            // If the removed state was on top, the one beneath becomes shown; removing an absent
            // state only refreshes the layout.
            states.Remove(state);
            UpdateLayout();
        }

        public void SetState(GamepadBarState state)
        {
            // Replaces the whole stack with one state. The old shown state's icons are destroyed
            // by UpdateLayout, which still holds it as the shown state.
            states.Clear();
            AddState(state);
        }

        public virtual IEnumerator AnimateLayoutUp()
        {
            return AnimateHeight(layoutHeight);
        }

        public virtual IEnumerator AnimateLayoutDown()
        {
            return AnimateHeight(0);
        }

        private IEnumerator AnimateHeight(float targetHeight)
        {
            var startHeight = barLayoutElement.preferredHeight;
            // Interpolates from the height at call time toward the target. With a duration of 0.2
            // and the timer at 0.1, the height is halfway.
            for (var timer = 0f; timer < animationDuration; timer += Time.deltaTime)
            {
                barLayoutElement.preferredHeight = Mathf.Lerp(startHeight, targetHeight, timer / animationDuration);
                yield return null;
            }

            // Snaps to the exact target, because the loop ends before the timer reaches the
            // duration; with a zero duration this is the only step.
            barLayoutElement.preferredHeight = targetHeight;
        }

        private void UpdateLayout()
        {
            var current = CurrentState();
            if (current != _shownState)
            {
                // Old icons are destroyed and their references cleared, so that state builds fresh
                // icons if it is shown again.
                if (_shownState != null)
                {
                    foreach (var control in _shownState.list)
                    {
                        if (control.iconControl != null) Destroy(control.iconControl.gameObject);
                        control.iconControl = null;
                    }
                }

                if (current != null)
                {
                    foreach (var control in current.list)
                    {
                        control.iconControl = Instantiate(iconPrefab, control.side == Side.Left ? leftParent : rightParent);
                        control.iconControl.SetAction(control.actionId);
                        control.iconControl.SetText(control.textId);
                        // Disabled hints are still created, only hidden, so SetEnabled can reveal
                        // them later.
                        control.iconControl.gameObject.SetActive(control.enabled);
                    }
                }

                _shownState = current;
            }

            // Icons are rebuilt even while inactive, but coroutines need an active object, so the
            // animation is skipped. Because the shown direction is left unchanged, OnEnable's
            // update starts the animation later.
            if (!isActiveAndEnabled) return;
            var up = current != null && MainControl.IsGamepadOn();
            // No restart when the direction is unchanged, for example a state swap while the
            // gamepad stays on.
            if (up == _shownUp) return;
            _shownUp = up;
            StartCoroutine(up ? AnimateLayoutUp() : AnimateLayoutDown());
        }
    }
}
