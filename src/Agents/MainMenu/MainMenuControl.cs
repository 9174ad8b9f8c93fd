/*
 * Drives the main menu. It swaps between the menu buttons and the profile slots, fills each slot
 * from MainControl.saveSlots, and starts, continues or deletes saves. OnOpen builds a gamepad hint
 * bar and wires each slot's select and deselect callbacks, so selectedSlot tracks the focused slot
 * and the delete hint follows it. OnResume and OnPause subscribe and unsubscribe the Cancel and
 * Delete handlers and the MainMenu action map in matching pairs. Cursor mode and controller focus
 * follow the active control scheme.
 */
using Agents.UI.Components;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Cursor = UnityEngine.Cursor;
using UnityEngine.UI;
using static AlvoNia.GamepadLayout;

namespace Agents.MainMenu
{
    using Agents.UI.ScreenHelpers;
    using CALRIVAN.Generics;
    using CALRIVAN.Serialization;

    public class MainMenuControl : ScreenControl
    {
        public DialogControl exitConfirmationPrefab;

        public MessageDialogControl deleteSlotModalPrefab;

        public GameObject menuButtonsGroup;

        public GameObject profileSlotsGroup;

        /// <summary>
        /// Pairs the empty view and the save view for one slot index. UpdateProfiles shows exactly
        /// one of them.
        /// </summary>
        [Serializable]
        public class ProfileSlot
        {
            public MainMenuProfileSlot empty;
            public MainMenuProfileSlot save;
        }

        public ProfileSlot[] profileSlotsList;

        /// <summary>
        /// Replaced with a new instance each time InitGamepadBar runs.
        /// </summary>
        private GamepadBarState _gamepadBarState = new GamepadBarState();

        /// <summary>
        /// Null when no slot has focus; set only through the slot select and deselect actions.
        /// </summary>
        public MainMenuProfileSlot selectedSlot;

        public ScreenControl creditsScreen;

        public override void OnOpen()
        {
            base.OnOpen();

            InitGamepadBar();

            // Each foreach iteration gets its own slots variable, so every lambda refers to its
            // own pair.
            foreach (var slots in profileSlotsList)
            {
                slots.empty.selectAction = () =>
                {
                    SetSelectedSlot(slots.empty);
                };
                slots.empty.deselectAction = () =>
                {
                    SetSelectedSlot(null);
                };
                slots.save.selectAction = () =>
                {
                    SetSelectedSlot(slots.save);
                };
                slots.save.deselectAction = () =>
                {
                    SetSelectedSlot(null);
                };
            }
        }

        private void SetSelectedSlot(MainMenuProfileSlot slot)
        {
            selectedSlot = slot;
            // The delete hint is enabled only when the focused slot has a delete button.
            _gamepadBarState.ById("main_menu_delete").SetEnabled(slot != null && slot.deleteButton != null);
        }

        private void InitGamepadBar()
        {
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "common_back", Side.Left);
            _gamepadBarState.Add("MainMenu/DeleteProfile", "main_menu_delete", Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right);
            _gamepadBarState.Add("UI/Submit", "common_select", Side.Right);
            gamepadLayout.AddState(_gamepadBarState);
            // Back and delete start disabled. ToggleProfileSlots and SetSelectedSlot enable them
            // later.
            _gamepadBarState.ById("common_back").SetEnabled(false);
            _gamepadBarState.ById("main_menu_delete").SetEnabled(false);
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
            UpdateProfiles();

            // These subscriptions are removed in OnPause. Without the matching removal, handlers
            // would stack up on every resume.
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            InputActions().FindAction("MainMenu/DeleteProfile").performed += OnDelete;

            InputActions().FindActionMap("MainMenu").Enable();
        }

        public override void OnPause()
        {
            base.OnPause();

            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            InputActions().FindAction("MainMenu/DeleteProfile").performed -= OnDelete;

            InputActions().FindActionMap("MainMenu").Disable();

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        private void OnCancel(InputAction.CallbackContext ctx)
        {
            // Only a press in this frame is handled. Reset then returns the action to its waiting
            // state.
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }
            ctx.action.Reset();
            // Cancel only closes the profile slots; while the menu buttons are shown it does
            // nothing.
            if (profileSlotsGroup.activeSelf)
            {
                ToggleProfileSlots(false);
            }
        }

        private void OnDelete(InputAction.CallbackContext ctx)
        {
            ctx.action.Reset();
            if (selectedSlot != null && selectedSlot.deleteButton != null)
            {
                DeleteSlot(selectedSlot.index);
            }
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        private void UpdateCursor()
        {
            // With a gamepad, focus moves to the first selectable before the cursor mode changes.
            // Otherwise the cursor mode is set with its defaults.
            if (MainControl.IsGamepadOn())
            {
                UpdateControllerSelection();
                MainControl.Cursor().SetCursorMode(false, false, false);
                return;
            }
            MainControl.Cursor().SetCursorMode();
        }

        public void ContinueGame(int slot)
        {
            // A finished save opens the credits instead of loading the game.
            if (MainControl.saveSlots[slot].finished)
            {
                OpenCredits();
                return;
            }
            MainControl.currentProgress = MainControl.saveSlots[slot];
            // The heist graph is rebuilt from the registry only when the global progress reports
            // an active heist and the saved heist id is non-null and registered. Otherwise it is
            // not touched.
            if (MainControl.GlobalProgress().activeHeist)
            {
                var heistId = MainControl.currentProgress.heistProgress.heistId;

                if (heistId != null && MainControl.heistRegistry.heists.ContainsKey(heistId))
                {
                    MainControl.currentProgress.heistProgress.heistGraph = Logic.Graph.GraphData.Load(MainControl.heistRegistry.ById(heistId).heistGraph, MainControl);
                }
            }

            MainControl.StartGame();
        }

        public void StartGame(int slot)
        {
            // Overwrites the slot with fresh SaveData stamped with the local time; nothing is
            // written to disk here.
            MainControl.saveSlots[slot] = new SaveData() { CreatedAt = DateTime.Now, slot = slot };
            MainControl.currentProgress = MainControl.saveSlots[slot];
            MainControl.StartGame();
        }

        public void Settings()
        {
            MainControl.OpenSettingsScreen();
        }

        public void ExitGame()
        {
            var helper = MainControl.InitDialogScreenHelper(exitConfirmationPrefab);
            helper.ActivateDialog();
        }

        public override GameObject GetInitSelection()
        {
            // First() requires at least one Selectable in the visible group.
            return (profileSlotsGroup.activeSelf ? profileSlotsGroup : menuButtonsGroup).GetComponentsInChildren<Selectable>().First().gameObject;
        }

        public void ToggleProfileSlots(bool state)
        {
            // Selection is cleared before the groups swap. UpdateControllerSelection then focuses
            // the first entry of the newly shown group when a gamepad is in use.
            EventSystem.current.SetSelectedGameObject(null);
            UpdateProfiles();
            profileSlotsGroup.SetActive(state);
            menuButtonsGroup.SetActive(!state);
            _gamepadBarState.ById("common_back").SetEnabled(state);
            UpdateControllerSelection();
        }

        private void UpdateProfiles()
        {
            // profileSlotsList needs at least as many entries as saveSlots.
            for (var i = 0; i < MainControl.saveSlots.Length; i++)
            {
                var profileStarted = MainControl.saveSlots[i].started;
                profileSlotsList[i].empty.gameObject.SetActive(!profileStarted);
                profileSlotsList[i].save.gameObject.SetActive(profileStarted);
                if (profileStarted)
                {
                    // Label priority is finished, then active heist, then intermission. Example: a
                    // finished save that also has activeHeist set shows the game_complete label.
                    if (MainControl.saveSlots[i].finished)
                    {
                        profileSlotsList[i].save.locationTranslate.SetTextId("ui.main_menu.labels.game_complete");
                    }
                    else
                    if (MainControl.saveSlots[i].activeHeist)
                    {
                        profileSlotsList[i].save.locationTranslate.SetTextId("heists." + MainControl.saveSlots[i].heistProgress.heistId + ".title");
                    }
                    else
                    {
                        var currentIntermissionId = MainControl.saveSlots[i].currentIntermissionId;
                        profileSlotsList[i].save.locationTranslate.SetTextId("intermissions." + currentIntermissionId+ ".ui.title");
                    }
                }
            }
        }

        public void DeleteSlot(int i)
        {
            var helper = MainControl.InitDialogScreenHelper(deleteSlotModalPrefab);
            var dialog = helper.GetDialog<MessageDialogControl>();
            // Confirming replaces the slot with fresh SaveData, writes it to the slot's path,
            // refreshes the slot views and dismisses the dialog.
            UnityEngine.Events.UnityAction deletion = () =>
            {
                MainControl.saveSlots[i] = new SaveData() { CreatedAt = DateTime.Now, slot = i };
                var path = SerializationManager.SaveDataPath(MainControl.env, i);
                SerializationManager.Save(MainControl.env, i, SerializationManager.Serialize(MainControl.env, MainControl.saveSlots[i]), path);
                UpdateProfiles();
                MainControl.DismissHelperScreen();
            };
            dialog.primaryBtn.GetComponent<Button>().onClick.AddListener(deletion);
            helper.ActivateDialog();
        }

        private void UpdateControllerSelection()
        {
            // Compares the scheme name string, unlike UpdateCursor, which asks
            // MainControl.IsGamepadOn.
            if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad")
            {
                Selectable selected = (profileSlotsGroup.activeSelf ? profileSlotsGroup : menuButtonsGroup).GetComponentsInChildren<Selectable>().First();
                SetSelected(selected.gameObject);
            }
        }

        public void OpenCredits()
        {
            MainControl.SetHelperScreen(creditsScreen);
        }
    }
}
