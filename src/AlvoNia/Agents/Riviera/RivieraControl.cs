/*
 * Drives a hub screen with a scrollable view and an objectives list. While resumed it listens for
 * cancel, pan and objectives-toggle input, and on each gamepad frame it scrolls the view by the
 * last pan value. OnResume subscribes every handler and enables the PanView action and the Hub
 * map, and OnPause undoes each of those steps, so the two must stay paired or handlers pile up
 * across pauses. A change of control scheme switches the cursor between keyboard-and-mouse and
 * gamepad modes, and cancel transitions back to the world map.
 */
using Agents.Common;
using Agents.Main;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.InputSystem.InputAction;

namespace AlvoNia.Agents.Riviera
{
    public class RivieraControl: ScreenControl
    {
        public IntermissionObjectivesList objectivesList;
        public ScrollRect scrollView;
        /// <summary>
        /// Pan stick value scaled by 10 in OnPanView and read every frame by Update; it is cleared
        /// on pause and when the mouse scheme takes over, so the view stops drifting.
        /// </summary>
        private Vector2 _lastMoveVector = Vector2.zero;
        private GamepadLayout.GamepadBarState _gamepadBarState = new();

        public override void OnOpen()
        {
            base.OnOpen();
            InitGamepadBar();
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            
            InputActions().FindAction("UI/PanView").Enable();
            InputActions().FindAction("UI/PanView").performed += OnPanView;
            InputActions().FindAction("UI/PanView").canceled += OnPanView;
            InputActions().FindAction("Hub/ToggleObjectives").performed += ToggleObjectives;
            InputActions().FindActionMap("Hub").Enable();
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            
            InputActions().FindAction("UI/PanView").Disable();
            InputActions().FindAction("UI/PanView").performed -= OnPanView;
            InputActions().FindAction("UI/PanView").canceled -= OnPanView;
            InputActions().FindAction("Hub/ToggleObjectives").performed -= ToggleObjectives;
            InputActions().FindActionMap("Hub").Disable();
            
            // Clearing here stops Update from scrolling with a stale stick value when the screen
            // comes back.
            _lastMoveVector = Vector2.zero;
        }

        private void ToggleObjectives(CallbackContext ctx)
        {
            objectivesList.Toggle();
        }
        
        /// <summary>
        /// Builds the button hints for the gamepad bar: each entry pairs an input action path with
        /// a label key and the side of the bar it sits on, then the whole state is handed to the
        /// layout.
        /// </summary>
        private void InitGamepadBar()
        {
            _gamepadBarState = new GamepadLayout.GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "common_back", GamepadLayout.Side.Left);
            _gamepadBarState.Add("UI/PanView", "common_pan", GamepadLayout.Side.Left);
            _gamepadBarState.Add("Hub/ToggleObjectives", "hub_todo", GamepadLayout.Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", GamepadLayout.Side.Right);
            _gamepadBarState.Add("UI/Submit", "common_select", GamepadLayout.Side.Right);
            gamepadLayout.AddState(_gamepadBarState);
        }
        
        void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Only two schemes are handled: keyboard-and-mouse shows the cursor and drops any pan
        /// value, and gamepad hides the cursor. Any other scheme name throws NotSupportedException,
        /// including when OnResume calls this.
        /// </summary>
        public void UpdateCursor()
        {
            switch (MainControl.MainPlayerInput().currentControlScheme)
            {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    _lastMoveVector = Vector2.zero;
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
        
        public override void Update()
        {
            base.Update();
            if (MainControl.IsGamepadOn())
            {
                var viewport = ((RectTransform)scrollView.transform).rect;
                var content = scrollView.content.rect;
                var isWidthSame = Mathf.Approximately(content.width, viewport.width);
                var isHeightSame = Mathf.Approximately(content.height, viewport.height);

                // The pan value is in pixels; dividing it by the scrollable range (content size
                // minus viewport size) turns it into a normalized step. The Approximately check
                // avoids dividing by zero when nothing can scroll on that axis.
                var x = isWidthSame ? 0.0f : _lastMoveVector.x / (content.width - viewport.width);
                var y = isHeightSame ? 0.0f : _lastMoveVector.y / (content.height - viewport.height);

                // Net speed is 10 × 50 = 500 pixels per second at full stick, whatever the content
                // size. Example: content height 1000, viewport 500 and stick y 1 give 10 / 500 =
                // 0.02, times 50 × 0.0167 s at 60 fps ≈ 0.0167 per frame, so the whole 500-pixel
                // range passes in about one second. The result is clamped to 0..1.
                var nextPosition = scrollView.normalizedPosition + new Vector2(x, y) * (Time.deltaTime * 50);
                scrollView.normalizedPosition = new Vector2(Mathf.Clamp01(nextPosition.x), Mathf.Clamp01(nextPosition.y));
            }
        }
        
        private void OnCancel(CallbackContext ctx)
        {
            // Returns unless the action went down during this frame, so only a fresh press leaves
            // the screen.
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }
            BackToWorldMap();
        }
        
        private void OnPanView(CallbackContext ctx)
        {
            // Runs on both performed and canceled; on release the value reads as zero, which stops
            // the panning in Update.
            var moveVector = ctx.ReadValue<Vector2>();
            _lastMoveVector = moveVector * 10;
        }
        
        public void BackToWorldMap()
        {
            MainControl.Transition(MainControl.Trigger.GoToWorldMap);
        }
    }
}
