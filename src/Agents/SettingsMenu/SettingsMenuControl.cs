/*
 * Settings screen that ties its dropdowns, sliders and toggles to MainControl.Configuration.
 * OnResume fills every control from the stored configuration and attaches listeners and input
 * handlers; OnPause detaches them and saves the configuration, so each change is persisted when
 * the screen is left or covered. Update polls the window mode and resolution list and rebuilds
 * those dropdowns when either changes outside the menu. Each dropdown index is turned back into a
 * value through a parallel list built in the same order as the dropdown options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using AlvoNia;
using AlvoNia.Agents.UI.Components;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Antialiasing = CALRIVAN.Config.Antialiasing;

namespace Agents.SettingsMenu {
    public class SettingsMenuControl : ScreenControl {
        public TMP_Dropdown resolutionsDropdown;
        public TMP_Dropdown windowModeDropdown;
        public TMP_Dropdown antialiasingDropdown;
        public Toggle screenVSyncToggle;
        /// <summary>
        /// Parallel lists: entry i of the names is shown as dropdown option i and maps to entry i
        /// of the values.
        /// </summary>
        private List<string> _windowModesNames;
        private List<FullScreenMode> _windowModesValues;
        /// <summary>
        /// The distinct "width x height" strings, in the same order as the resolution dropdown
        /// options.
        /// </summary>
        private List<string> _resolutions;

        public Slider audioVolumeMasterSlider;
        public Slider audioVolumeMusicSlider;
        public Slider audioVolumeSfxlider;
        public Slider audioVolumeUiSlider;
        public Slider audioVolumeVoiceoverSlider;
        public Toggle subtitles;
        public TMP_Dropdown languageDropdown;
        private List<string> _languages;

        public Toggle gameCameraShakeToggle;
        public Toggle gameCameraMovementToggle;
        public Slider scrollSensitivitySlider;
        public Toggle autoadvanceDialoguesToggle;

        /// <summary>
        /// This is replaced with a fresh state in InitGamepadBar each time the screen opens.
        /// </summary>
        private GamepadLayout.GamepadBarState _gamepadBarState = new GamepadLayout.GamepadBarState();
        private FullScreenMode _currentWindowMode;
        private Resolution[] _currentResolutions;

        public TabController tabController;
        public Button backButton;

        /// <summary>
        /// Indexed directly by the antialiasing dropdown index, so this order must match the labels
        /// in AntialiasingOptions.
        /// </summary>
        private List<Antialiasing> _antialiasingList = new List<Antialiasing> { Antialiasing.off, Antialiasing.x2, Antialiasing.x4, Antialiasing.x8 };

        public override void Awake() {
            base.Awake();

            // The language dropdown index is used as an index into this list, so the options must
            // appear in this order.
            _languages = new List<string> {"en", "cs"};

            // These snapshots are what Update compares against to notice changes made outside this
            // screen.
            _currentWindowMode = Screen.fullScreenMode;
            _currentResolutions = Screen.resolutions;
        }

        private void Update() {
            base.Update();
            if (_currentWindowMode != Screen.fullScreenMode) {
                Debug.Log("Mode change");
                _currentWindowMode = Screen.fullScreenMode;
                InitWindowModes();
                InitResolutions();
            }
            
            // SequenceEqual compares every Resolution element, so any change to the list, such as
            // an added refresh rate, triggers a rebuild.
            if (!_currentResolutions.SequenceEqual(Screen.resolutions)) {
                Debug.Log("Resolutions changed");
                _currentResolutions = Screen.resolutions;
                InitResolutions();
            }
        }

        public override void OnOpen() {
            base.OnOpen();
            InitGamepadBar();
            // The graphics tab is selected on open; UpdateCursor later reads SelectedTab for
            // gamepad focus.
            tabController.TabClicked("graphics");
        }

        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);
            InitScreen();
            InitAudio();
            InitEffects();
            InitLanguages();
            InitScrollSensitivity();
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            // UI/Toggle is enabled here and disabled again in OnPause, so tab cycling works only
            // while this screen is active.
            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += OnTabToggle;
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            UpdateCursor();
        }

        public override void OnPause() {
            base.OnPause();
            DeinitScreen();
            DeinitAudio();
            DeinitEffects();
            DeinitLanguages();
            DeinitScrollSensitivity();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("UI/Toggle").performed -= OnTabToggle;
            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            // Saving on pause captures every change made while the screen was open.
            SerializationManager.Save(MainControl.Configuration.data);
        }

        private void OnControlsChanged(PlayerInput playerInput) {
            UpdateCursor();
        }

        private void InitGamepadBar() {
            _gamepadBarState = new GamepadLayout.GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "common_back", GamepadLayout.Side.Left, true);
            _gamepadBarState.Add("UI/Toggle", "settings_menu_tabs", GamepadLayout.Side.Right, true);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", GamepadLayout.Side.Right, true);
            _gamepadBarState.Add("UI/Submit", "common_select", GamepadLayout.Side.Right, true);
            gamepadLayout.AddState(_gamepadBarState);
        }

        public void UpdateCursor() {
            switch (MainControl.MainPlayerInput().currentControlScheme) {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    backButton.gameObject.SetActive(true);
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    backButton.gameObject.SetActive(false);
                    // For a gamepad, focus moves to the first Selectable in the current tab, so
                    // every tab needs at least one Selectable.
                    var firstSelectableInTab = tabController.SelectedTab.tabContent.GetComponentInChildren<Selectable>();
                    SetSelected(firstSelectableInTab.gameObject);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void OnTabToggle(InputAction.CallbackContext ctx) {
            var dir = ctx.ReadValue<float>();
            // Any positive value moves one tab right, and zero or a negative value moves left.
            // With 3 tabs, right from index 2 gives 3, which wraps to 0; left from index 0 gives
            // -1, which wraps to 2.
            var dirInt = dir > 0 ? 1 : -1;
            var idx = tabController.tabs.IndexOf(tabController.SelectedTab) + dirInt;
            if (idx < 0) {
                idx = tabController.tabs.Count - 1;
            }

            if (idx == tabController.tabs.Count) {
                idx = 0;
            }

            var tab = tabController.tabs[idx];
            tabController.TabClicked(tab.tabTag);
        }

        private void OnCancel(InputAction.CallbackContext ctx) {
            // Only the frame of the press dismisses, so a held button fires once.
            if (!ctx.action.WasPressedThisFrame()) {
                return;
            }

            Dismiss();
        }

        public void VolumeMasterChanged(float sliderValue) {
            MainControl.Configuration.VolumeMasterChanged(sliderValue);
            // Master volume goes through PlayVolumeSound, which cuts the previous preview. The
            // other channels use PlayOneShot, whose sounds can overlap while a slider is dragged.
            PlayVolumeSound("event:/UI/Settings/Volume--Master");
        }

        public void VolumeMusicChanged(float sliderValue) {
            MainControl.Configuration.VolumeMusicChanged(sliderValue);
            RuntimeManager.PlayOneShot("event:/UI/Settings/Volume--Music");
        }

        public void VolumeSfxChanged(float sliderValue) {
            MainControl.Configuration.VolumeSfxChanged(sliderValue);
            RuntimeManager.PlayOneShot("event:/UI/Settings/Volume--SFX");
        }

        public void VolumeUiChanged(float sliderValue) {
            MainControl.Configuration.VolumeUiChanged(sliderValue);
            RuntimeManager.PlayOneShot("event:/UI/Settings/Volume--UI");
        }

        public void VolumeVoiceoverChanged(float sliderValue) {
            MainControl.Configuration.VolumeVoiceoverChanged(sliderValue);
            RuntimeManager.PlayOneShot("event:/UI/Settings/Volume--Voiceover");
        }

        public void Dismiss() {
            MainControl.DismissHelperScreen(null, true);
        }

        private void InitScreen() {
            InitResolutions();
            InitWindowModes();
            InitAntialiasing();
            screenVSyncToggle.isOn = MainControl.Configuration.data.vSync;
        }
        
        private void DeinitScreen() {
            resolutionsDropdown.onValueChanged.RemoveListener(UpdateResolution);
            windowModeDropdown.onValueChanged.RemoveListener(UpdateWindowMode);
            antialiasingDropdown.onValueChanged.RemoveListener(UpdateAntialiasing);
        }
        
        private void UpdateAntialiasing(int dropdownIndex) {
            // The dropdown index picks the enum from _antialiasingList, for example index 2 gives
            // x4.
            MainControl.Configuration.SetAntialiasing(MainControl, _antialiasingList[dropdownIndex]);
        }
        
        private void InitResolutions() {
            resolutionsDropdown.ClearOptions();
            _resolutions = new List<string>();
            // Stays 0, the first option, when the current window size matches no listed
            // resolution.
            int curResIdx = 0;
            foreach (var res in Screen.resolutions) {
                var resStr = res.width + " x " + res.height;
                // Screen.resolutions can list one size at several refresh rates; only the first
                // occurrence of each size is kept. For example, 1920x1080 at 60 and at 144 becomes
                // a single "1920 x 1080" entry.
                if (!_resolutions.Contains(resStr)) {
                    _resolutions.Add(resStr);
                    if (Screen.width == res.width && Screen.height == res.height) {
                        curResIdx = _resolutions.Count - 1;
                    }
                }
            }

            resolutionsDropdown.AddOptions(_resolutions);
            // The value is assigned before this call adds its listener.
            resolutionsDropdown.value = curResIdx;
            resolutionsDropdown.RefreshShownValue();
            resolutionsDropdown.onValueChanged.AddListener(UpdateResolution);
        }

        private void UpdateResolution(int dropdownIndex) {
            // This parses the option text back into numbers: "1920 x 1080" splits into 1920 and
            // 1080. The current full-screen mode is kept.
            var res = _resolutions[dropdownIndex].Split(" x ").Select(int.Parse).ToArray();
            Screen.SetResolution(res[0], res[1], Screen.fullScreenMode);
        }

        private void InitWindowModes() {
            WindowModeOptions();
            // IndexOf returns -1 if the current mode is not one of the three listed modes.
            var windowModeIdx = _windowModesValues.IndexOf(Screen.fullScreenMode);
            windowModeDropdown.SetValueWithoutNotify(windowModeIdx);
            windowModeDropdown.RefreshShownValue();
            windowModeDropdown.onValueChanged.AddListener(UpdateWindowMode);
        }
        
        private void InitAntialiasing() {
            AntialiasingOptions();
            var antialiasingIdx = _antialiasingList.IndexOf(MainControl.Configuration.data.antialiasing);
            antialiasingDropdown.SetValueWithoutNotify(antialiasingIdx);
            antialiasingDropdown.RefreshShownValue();
            antialiasingDropdown.onValueChanged.AddListener(UpdateAntialiasing);
        }

        private void UpdateWindowMode(int dropdownIndex) {
            Screen.fullScreenMode = _windowModesValues[dropdownIndex];
            // The new mode is recorded right away, so Update's comparison does not count this
            // change as an outside one and rebuild the dropdowns.
            _currentWindowMode = Screen.fullScreenMode;
        }

        private void InitLanguages() {
            // IndexOf returns -1 if the current language is not in _languages.
            languageDropdown.SetValueWithoutNotify(_languages.IndexOf(I18n.language));
            languageDropdown.onValueChanged.AddListener(UpdateLanguage);
        }

        private void DeinitLanguages() {
            languageDropdown.onValueChanged.RemoveListener(UpdateLanguage);
        }

        private void UpdateLanguage(int dropdownIndex) {
            MainControl.Configuration.SetLanguage(_languages[dropdownIndex]);
            // The chosen language is stored, its data is loaded, then MainControl re-translates
            // the shown UI.
            I18n.LoadData(_languages[dropdownIndex]);
            MainControl.Translate();
        }

        private void InitScrollSensitivity() {
            scrollSensitivitySlider.SetValueWithoutNotify(MainControl.Configuration.data.scrollSensitivity);
            scrollSensitivitySlider.onValueChanged.AddListener(UpdateScrollSensitivity);
        }

        private void DeinitScrollSensitivity() {
            scrollSensitivitySlider.onValueChanged.RemoveListener(UpdateScrollSensitivity);
        }

        private void UpdateScrollSensitivity(float value) {
            MainControl.Configuration.SetScrollSensitivity(value);
        }

        private void InitAudio() {
            audioVolumeMasterSlider.SetValueWithoutNotify(MainControl.Configuration.data.audioMasterVolume);
            audioVolumeMusicSlider.SetValueWithoutNotify(MainControl.Configuration.data.audioMusicVolume);
            audioVolumeSfxlider.SetValueWithoutNotify(MainControl.Configuration.data.audioSfxVolume);
            audioVolumeUiSlider.SetValueWithoutNotify(MainControl.Configuration.data.audioUiVolume);
            audioVolumeVoiceoverSlider.SetValueWithoutNotify(MainControl.Configuration.data.audioVoiceoverVolume);
            subtitles.SetIsOnWithoutNotify(MainControl.Configuration.data.subtitles);
        }

        private void DeinitAudio() {
        }

        private void InitEffects() {
            gameCameraShakeToggle.isOn = MainControl.Configuration.data.gameCameraShake;
            gameCameraMovementToggle.isOn = MainControl.Configuration.data.gameCameraMovement;
            autoadvanceDialoguesToggle.isOn = MainControl.Configuration.data.dialogueAutoAdvance;
        }

        private void DeinitEffects() {
        }

        public void SubtitlesChanged(bool value) {
            MainControl.Configuration.SetSubtitles(value);
        }
        
        public void VSyncChanged(bool value) {
            MainControl.Configuration.SetVSync(value);
        }

        public void CameraShakeChanged(bool value) {
            MainControl.Configuration.SetCameraShake(value);
        }
        
        public void CameraMovementChanged(bool value) {
            MainControl.Configuration.SetCameraMovement(value);
        }

        public void AutoadvanceDialoguesChanged(bool value) {
            MainControl.Configuration.SetAutoadvanceDialogues(value);
        }

        private FMOD.Studio.EventInstance volumeInstance;

        private void PlayVolumeSound(string eventName) {
            // Stopping the previous preview at once keeps dragging the master slider from stacking
            // sounds.
            if (volumeInstance.isValid()) {
                volumeInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            volumeInstance = RuntimeManager.CreateInstance(eventName);
            volumeInstance.start();
            // release lets FMOD free the instance after it finishes, while the handle can still be
            // stopped by the next call until then.
            volumeInstance.release();
        }

        /// <summary>
        /// Rebuilds the option labels in the current language; the resolution options are plain
        /// numbers and need no translation.
        /// </summary>
        public void DoTranslate() {
            WindowModeOptions();
            AntialiasingOptions();
        }

        private void WindowModeOptions() {
            _windowModesNames = new List<string>();
            _windowModesValues = new List<FullScreenMode>();

            // The order of these Adds sets the index mapping that UpdateWindowMode and
            // InitWindowModes rely on.
            _windowModesNames.Add(I18n.translation.ui["settings"].labels["window_fullscreen_window"]);
            _windowModesValues.Add(FullScreenMode.FullScreenWindow);

            _windowModesNames.Add(I18n.translation.ui["settings"].labels["window_exclusive_fullscreen"]);
            _windowModesValues.Add(FullScreenMode.ExclusiveFullScreen);

            _windowModesNames.Add(I18n.translation.ui["settings"].labels["window_windowed"]);
            _windowModesValues.Add(FullScreenMode.Windowed);

            windowModeDropdown.ClearOptions();
            windowModeDropdown.AddOptions(_windowModesNames);
        }
        
        private void AntialiasingOptions() {
            
            // These labels must stay in the same order as _antialiasingList: off, 2x, 4x, 8x.
            var antialiasingNames = new List<string>{
                I18n.translation.ui["settings"].labels["antialiasing_off"],
                I18n.translation.ui["settings"].labels["antialiasing_2x"],
                I18n.translation.ui["settings"].labels["antialiasing_4x"],
                I18n.translation.ui["settings"].labels["antialiasing_8x"]
            };

            antialiasingDropdown.ClearOptions();
            antialiasingDropdown.AddOptions(antialiasingNames);
        }
    }
}
