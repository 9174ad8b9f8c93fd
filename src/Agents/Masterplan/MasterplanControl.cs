/*
 * Controls the masterplan screen and its toggleable database view of tabs. OnOpen builds the
 * gamepad hint bar, then syncs the cursor and the open or close hint. OnResume enables and
 * subscribes the Toggle, Cancel and Database actions, and OnPause reverses each step. With a
 * gamepad, the view and back buttons are hidden and focus moves into the selected tab's content.
 * The Toggle action cycles tabs with wraparound while the database view is open.
 */
using AlvoNia;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Agents.UI.Components;
using AlvoNia.Agents.UI.Components;
using CALRIVAN.Generics;
using static AlvoNia.GamepadLayout;

namespace Agents.Masterplan
{
    using UnityEngine.Serialization;
    using UI.ScreenHelpers;

    public class MasterplanControl : ScreenControl
    {
        /// <summary>
        /// Keeps values serialized under the old field name tabControl.
        /// </summary>
        [FormerlySerializedAs("tabControl")]
        public TabController tabController;

        public GameObject databaseView;

        public Button viewButton;

        public Button backButton;

        private GamepadBarState _gamepadBarState;

        public override void OnOpen()
        {
            base.OnOpen();
            InitGamepadBar();
            UpdateCursor();
            UpdateDatabaseGamepadIcon();
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
                
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;


            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += OnToggle;

            InputActions().FindAction("UI/Cancel").performed += OnCancel;

            InputActions().FindAction("Masterplan/Database").Enable();
            InputActions().FindAction("Masterplan/Database").performed += OnDatabaseToggle;
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;

            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Toggle").performed -= OnToggle;

            InputActions().FindAction("UI/Cancel").performed -= OnCancel;

            InputActions().FindAction("Masterplan/Database").Disable();
            InputActions().FindAction("Masterplan/Database").performed -= OnDatabaseToggle;
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
                viewButton.gameObject.SetActive(false);
                backButton.gameObject.SetActive(false);
                if (databaseView.activeSelf)
                {
                    // Focuses the first Selectable in the selected tab's scroll content, if there
                    // is one.
                    var selectable = tabController.SelectedTab.tabScrollContent.GetComponentInChildren<Selectable>();
                    if (selectable != null)
                    {
                        SetSelected(selectable.gameObject);
                    }
                }
            }
            else
            {
                MainControl.Cursor().SetCursorMode();
                viewButton.gameObject.SetActive(true);
                backButton.gameObject.SetActive(true);
            }
        }

        private void OnToggle(InputAction.CallbackContext ctx)
        {
            if (!databaseView.activeSelf)
            {
                return;
            }
            var increment = ctx.ReadValue<float>();
            // The sign of the read value picks the direction, and zero counts as backward. Example
            // with 4 tabs: index 3 going forward gives 4, which wraps to 0; index 0 going back
            // gives -1, which wraps to 3.
            var currentTabIndex = tabController.tabs.IndexOf(tabController.SelectedTab) + (increment > 0 ? +1 : -1);
            if (currentTabIndex < 0)
            {
                currentTabIndex = tabController.tabs.Count - 1;
            }
            if (currentTabIndex == tabController.tabs.Count)
            {
                currentTabIndex = 0;
            }
            var nextTab = tabController.tabs[currentTabIndex];
            tabController.TabClicked(nextTab.tabTag);
            tabController.SelectedTab.tabAnimator.SetBool("Selected", true);
        }

        private void OnDatabaseToggle(InputAction.CallbackContext ctx)
        {
            ctx.action.Reset();
            ToggleDatabaseView();
        }

        void OnCancel(InputAction.CallbackContext ctx)
        {
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }
            ctx.action.Reset();
            // Cancel dismisses the whole screen whether or not the database view is open.
            Dismiss();
        }

        public void InitGamepadBar()
        {
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "common_back", Side.Left);
            // Two hints share the Database action. UpdateDatabaseGamepadIcon enables exactly one
            // of them, depending on the view state.
            _gamepadBarState.Add("Masterplan/Database", "masterplan_database_open", Side.Left);
            _gamepadBarState.Add("Masterplan/Database", "masterplan_database_close", Side.Left);
            _gamepadBarState.Add("UI/Toggle", "common_switch_tabs", Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right);
            gamepadLayout.AddState(_gamepadBarState);
        }

        public void ToggleDatabaseView()
        {
            var state = !databaseView.activeSelf;
            databaseView.SetActive(state);

            if (state)
            {
                // Opening the database always resets it to the Characters tab.
                tabController.TabClicked("Characters");
                tabController.SelectedTab.tabAnimator.SetBool("Selected", true);
            }
            UpdateDatabaseGamepadIcon();
        }

        private void UpdateDatabaseGamepadIcon()
        {
            var state = databaseView.activeSelf;
            _gamepadBarState.ById("masterplan_database_open").SetEnabled(!state);
            _gamepadBarState.ById("masterplan_database_close").SetEnabled(state);
        }

        public void Dismiss()
        {
            MainControl.DismissHelperScreen();
        }
    }
}
