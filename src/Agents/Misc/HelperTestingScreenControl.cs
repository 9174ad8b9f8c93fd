/*
 * Helper-testing screen that shows the cursor for keyboard and mouse and hides it for gamepad, and
 * opens helper screens and dialogs on request. Two ScriptableObject assets also live here:
 * string-keyed lookup tables for HUD notification and loot item prefabs.
 */
using System;
using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Agents.Misc {
    public class HelperTestingScreenControl : ScreenControl {
        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);
            // This subscription is paired with the unsubscribe in OnPause. Removing either would
            // let the handler fire while the screen is paused, or subscribe it twice after
            // repeated resumes.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
        }

        public override void OnPause() {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        private void OnControlsChanged(PlayerInput obj) {
            UpdateCursor();
        }

        private void UpdateCursor() {
            // With a gamepad active the cursor is turned off in all three modes; otherwise all
            // three are turned on.
            if (MainControl.IsGamepadOn()) {
                MainControl.Cursor().SetCursorMode(false, false, false);
            }
            else {
                MainControl.Cursor().SetCursorMode(true, true, true);
            }
        }

        public void OpenHelperScreen(ScreenControl helperScreen) {
            MainControl.SetHelperScreen(helperScreen, null);
        }

        public void OpenDialog(DialogControl dialog) {
            MainControl.InitDialogScreenHelper(dialog).ActivateDialog();
        }
    }

    [CreateAssetMenu(fileName = "HudNotificationList", menuName = "Misc/HudNotificationList")]
    public class HudNotificationList : ScriptableObject {
        public GenericDictionary<string, HudNotificationControl> items = new GenericDictionary<string, HudNotificationControl>();

        public HudNotificationControl Get(string notificationId) {
            // Lookups go straight through the dictionary indexer, so the notification id must
            // exist as a key in the asset.
            return items[notificationId];
        }
    }

    [CreateAssetMenu(fileName = "LootItemList", menuName = "Misc/LootItemList")]
    public class LootItemList : ScriptableObject {
        public GenericDictionary<string, LootItemControl> items;

        public LootItemList() {
            items = new GenericDictionary<string, LootItemControl>();
        }

        public LootItemControl Get(Logic.Loot.LootType type, bool positive) {
            // The key is the lower-cased enum name, "--", then the sign. A LootType whose ToString
            // is "Cash" with positive false gives "cash--negative", so asset keys must follow that
            // exact form.
            var key = type.ToString().ToLower() + "--" + (positive ? "positive" : "negative");
            return items[key];
        }
    }
}
