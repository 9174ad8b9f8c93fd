/*
 * Assembles development-only screens in code and returns each as a detached, inactive root object.
 * DevScene looks a key up in DevScreens, flags MainControl as a development run with a fresh
 * SaveData, and lets the matching factory build its screen under a temporary inactive holder. The
 * heist map and helper-testing factories live here; the combat ones come from CombatPrefabs.
 * DevTools separately builds an inactive tools object with an FPS readout.
 */
using System;
using System.Collections.Generic;
using Agents.Common.Utils;
using Agents.Main;
using Agents.HeistMap;
using Agents.Misc;
using Agents.UI.Components;
using AlvoNia;
using AlvoNia.Utilities.Steam;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine;

namespace Start
{
    public static partial class MainScene
    {
        /// <summary>
        /// Maps each key to a factory that receives the MainControl and the Transform the screen
        /// must be built under. The team variant reuses DevCombat and passes "Combat_team" as an
        /// extra argument.
        /// </summary>
        public static readonly Dictionary<string, Func<MainControl, Transform, ScreenControl>> DevScreens = new Dictionary<string, Func<MainControl, Transform, ScreenControl>>
        {
            { "helper-testing", HelperTesting },
            { "dev-heist-map", HeistMap },
            { "dev-combat", CombatPrefabs.DevCombat },
            { "dev-combat-team", (control, parent) => CombatPrefabs.DevCombat(control, parent, "Combat_team") }
        };

        private static GameObject DevScene(MainControl control, string scene)
        {
            // An unknown key fails fast with an ArgumentException listing every valid key, e.g.
            // "No dev scene 'x'; the dev scenes are: helper-testing, dev-heist-map, dev-combat,
            // dev-combat-team".
            if (!DevScreens.TryGetValue(scene, out var screen))
                throw new ArgumentException($"No dev scene '{scene}'; the dev scenes are: {string.Join(", ", DevScreens.Keys)}");
            // The holder is deactivated before the factory runs, so anything built beneath it
            // stays inactive in the hierarchy until the caller activates the result.
            var holder = new GameObject("DevScene");
            holder.SetActive(false);
            control.development = true;
            control.env = MainControl.Environment.Development;
            // Progress must be reset before the factory is called, because the HeistMap factory
            // writes characters and a heist into currentProgress.
            control.currentProgress = new SaveData();
            control.activeScreen = screen(control, holder.transform);
            // The screen is deactivated on its own and unparented before the holder is destroyed.
            // Destroying the holder would otherwise take the screen with it, and the returned
            // object would not stay inactive once it left its inactive parent.
            control.activeScreen.gameObject.SetActive(false);
            control.activeScreen.transform.SetParent(null, false);
            UnityEngine.Object.Destroy(holder);
            return control.activeScreen.gameObject;
        }

        private static GameObject DevTools()
        {
            var tools = new GameObject("DevTools", typeof(RectTransform));
            tools.SetActive(false);
            tools.AddComponent<DevTools>();
            Child(tools, "FPS", typeof(TextMeshProUGUI), typeof(DisplayFPS));
            return tools;
        }

        private static ScreenControl HeistMap(MainControl control, Transform parent)
        {
            // Every initial character state is stored in the fresh progress under its id before
            // the heist is initialised from the "heist_1" registry entry. The "HeistMap_1" key
            // matches the name HeistMapPrefabs.Build registers.
            foreach (var character in control.initialCharacterStates) control.currentProgress.SetCharacter(character.id, character);
            control.currentProgress.InitHeist(control.heistRegistry.heists["heist_1"], control);
            return UnityEngine.Object.Instantiate(Addressables.Prefabs["HeistMap_1"], parent).GetComponent<HeistMapControl>();
        }

        private static ScreenControl HelperTesting(MainControl control, Transform parent)
        {
            var screen = Screen<HelperTestingScreenControl>("HelperTesting", parent);
            var ui = screen.UI.gameObject;
            // The SteamAchievements button opens the panel built by SteamPanel through a
            // persistent listener that takes the panel as its argument.
            Button(ui, "SteamAchievements").onClick.AddPersistentListener<ScreenControl>(screen.OpenHelperScreen, SteamPanel());
            // The test dialog's close button dismisses the dialog, and the Dialog button opens it
            // through OpenDialog.
            var dialog = Dialog<MessageDialogControl>("TestDialog");
            dialog.titleNameplate.translationId = "ui.helper_testing.dialogs.title";
            dialog.messageTranslate.id = "ui.helper_testing.dialogs.message";
            dialog.primaryBtn.textId = "ui.helper_testing.buttons.close";
            dialog.primaryBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(dialog.Dismiss);
            Button(ui, "Dialog").onClick.AddPersistentListener<DialogControl>(screen.OpenDialog, dialog);
            return screen;
        }

        private static SteamAchievements SteamPanel()
        {
            // Each input field is stored on the panel, and each of the three buttons is bound to
            // the panel's matching track or reset handler.
            var panel = Screen<SteamAchievements>("SteamAchievements");
            var ui = panel.UI.gameObject;
            panel.achievementIdText = Child(ui, "AchievementId", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            panel.statIdText = Child(ui, "StatId", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            panel.statValueText = Child(ui, "StatValue", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            Button(ui, "TrackAchievement", panel.TrackAchievement);
            Button(ui, "TrackStat", panel.TrackStat);
            Button(ui, "ResetStats", panel.ResetStats);
            return panel;
        }
    }
}
