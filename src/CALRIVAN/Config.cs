/*
 * Holds player settings in a ConfigData instance and applies them to Unity, URP and FMOD.
 * InitAwake sets frame rate, vsync, aspect class, camera antialiasing and language. InitStart
 * reapplies frame rate and aspect. InitAudio fetches the VCA handles and sets their volumes. The
 * Set and Volume methods write into data, and some also apply the value at once.
 * ProcessScreenSetup is polled: on a size or aspect change it recomputes screenRect and ortoSize,
 * then raises screenChangeEvent.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System;
using Agents.HeistEvents.Combat;
using Agents.Main;
using FMODUnity;
using FMOD.Studio;
using CALRIVAN.Serialization;
using UnityEngine.SceneManagement;

namespace CALRIVAN {
    public class Config {
        public enum AspectRatio {
            ratio_16_10,
            ratio_16_9
        }private AspectRatio _currentScreenAspectRatio = AspectRatio.ratio_16_9;
        
        /// <summary>
        /// InitScreenRatio overwrites this from the screen size, and ProcessScreenSetup treats a
        /// change against its cached copy like a resize.
        /// </summary>
        public AspectRatio screenAspectRatio = AspectRatio.ratio_16_9;
        public float ortoSize = 10f;

        public enum Antialiasing {
            off,
            x2,
            x4,
            x8
        }

        /// <summary>
        /// These handles stay unset until InitAudio fetches them, so the Volume methods depend on
        /// InitAudio having run first.
        /// </summary>
        private FMOD.Studio.VCA _masterVCA;
        private FMOD.Studio.VCA _musicVCA;
        private FMOD.Studio.VCA _sfxVCA;
        private FMOD.Studio.VCA _uiVCA;
        private FMOD.Studio.VCA _voiceoverVCA;
        

        /// <summary>
        /// Read by InitFPS, InitAntialiasing, InitAudio and InitI18n, and written by each Set and
        /// Volume method, so it must be assigned before InitAwake.
        /// </summary>
        public ConfigData data;
        
        /// <summary>
        /// Viewport Rectangle that represents the game's resized screen space.
        /// Used to resize camerarects
        /// </summary>
        public Rect screenRect;

        public delegate void ScreenChange();
        public ScreenChange screenChangeEvent;
        
        /// <summary>
        /// Starts at zero, so the first ProcessScreenSetup call on a nonzero screen always computes
        /// the layout.
        /// </summary>
        private int _lastScreenWidth;
        private int _lastScreenHeight;

        public void InitAwake(MainControl mainControl) {
            InitFPS();
            InitScreenRatio();
            InitAntialiasing(mainControl);
            InitI18n();
        }

        public void InitStart() {
            InitFPS();
            InitScreenRatio();
        }

        private void InitFPS() {
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = data.vSync ? 1 : 0;
        }
        
        /// <summary>
        /// The x2, x4 and x8 settings all select SMAA and differ only in its quality (Low, Medium,
        /// High); off turns antialiasing off on the camera's URP data.
        /// </summary>
        private void InitAntialiasing(MainControl mainControl) {
            UniversalAdditionalCameraData uacd = mainControl.mainCamera.GetUniversalAdditionalCameraData();
            
            switch (data.antialiasing) {
                case Antialiasing.off: { uacd.antialiasing = AntialiasingMode.None; break; }
                case Antialiasing.x2: { uacd.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing; uacd.antialiasingQuality = AntialiasingQuality.Low; break; }
                case Antialiasing.x4: { uacd.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing; uacd.antialiasingQuality = AntialiasingQuality.Medium; break; }
                case Antialiasing.x8: { uacd.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing; uacd.antialiasingQuality = AntialiasingQuality.High; break; }
            }
        }

        public void InitAudio() {
            _masterVCA = RuntimeManager.GetVCA("vca:/Master");
            _masterVCA.setVolume(TransformAudioSlider(data.audioMasterVolume));
            _musicVCA = RuntimeManager.GetVCA("vca:/Music");
            _musicVCA.setVolume(TransformAudioSlider(data.audioMusicVolume));
            _sfxVCA = RuntimeManager.GetVCA("vca:/SFX");
            _sfxVCA.setVolume(TransformAudioSlider(data.audioSfxVolume));
            _uiVCA = RuntimeManager.GetVCA("vca:/UI");
            _uiVCA.setVolume(TransformAudioSlider(data.audioUiVolume));
            _voiceoverVCA = RuntimeManager.GetVCA("vca:/Voiceover");
            _voiceoverVCA.setVolume(TransformAudioSlider(data.audioVoiceoverVolume));
        }
        
        /// <summary>
        /// Ratios below 1.61 count as 16:10, others as 16:9: 1920x1200 gives 1.6 and 1280x1024
        /// gives 1.25, both 16:10, while 1920x1080 gives 1.778, so 16:9.
        /// </summary>
        private void InitScreenRatio() {
            float ratio =  (float)Screen.width / (float)Screen.height;

            if (1.6f - ratio > -0.01f) {
                screenAspectRatio = AspectRatio.ratio_16_10;
            } else {
                screenAspectRatio = AspectRatio.ratio_16_9;
            }
        }
        
        /// <summary>
        /// Maps the slider through (e^x - 1)/(e - 1), so 0 stays 0 and 1 stays 1 while middle
        /// values drop: 0.5 becomes about 0.378.
        /// </summary>
        private float TransformAudioSlider(float sliderValue) {
            return (float)((Math.Exp(sliderValue) - 1)/(Math.E - 1));
        }

        
        public void VolumeMasterChanged(float sliderValue) {
            data.audioMasterVolume = sliderValue;
            _masterVCA.setVolume(TransformAudioSlider(data.audioMasterVolume));
        }
        
        public void VolumeMusicChanged(float sliderValue) {
            data.audioMusicVolume = sliderValue;
            _musicVCA.setVolume(TransformAudioSlider(data.audioMusicVolume));
        }
        
        public void VolumeSfxChanged(float sliderValue) {
            data.audioSfxVolume = sliderValue;
            _sfxVCA.setVolume(TransformAudioSlider(sliderValue));
        }
        
        public void VolumeUiChanged(float sliderValue) {
            data.audioUiVolume = sliderValue;
            _uiVCA.setVolume(TransformAudioSlider(sliderValue));
        }
        
        public void VolumeVoiceoverChanged(float sliderValue) {
            data.audioVoiceoverVolume = sliderValue;
            _voiceoverVCA.setVolume(TransformAudioSlider(sliderValue));
        }

        /// <summary>
        /// Comparing against cached values makes polling cheap; the layout is rebuilt only when
        /// width, height or the public screenAspectRatio differs from what was last applied.
        /// </summary>
        public void ProcessScreenSetup() {
            //Handle resize and outside editor changes
            if (_lastScreenWidth != Screen.width ||
                _lastScreenHeight != Screen.height ||
                _currentScreenAspectRatio != screenAspectRatio
            ) {
                _lastScreenWidth = Screen.width;
                _lastScreenHeight = Screen.height;
                _currentScreenAspectRatio = screenAspectRatio;
                OnScreenSizeChanged();
            }
        }

        /// <summary>
        /// Like SetAntialiasing and the Volume methods, this applies the value at once; the other
        /// Set methods only store it in data.
        /// </summary>
        public void SetVSync(bool value) {
            data.vSync = value;
            QualitySettings.vSyncCount = data.vSync ? 1 : 0;
        }

        public void SetSubtitles(bool value) {
            data.subtitles = value;
        }
        
        public void SetCameraShake(bool value) {
            data.gameCameraShake = value;
        }
        
        public void SetCameraMovement(bool value) {
            data.gameCameraMovement = value;
        }
        
        private void OnScreenSizeChanged() {
            float screenAspect = (float)_lastScreenWidth / (float)_lastScreenHeight;
            Rect rect = new Rect(0, 0, 1, 1);
            
            InitScreenRatio();
            
            float xAspectRatio = 16;
            float yAspectRatio = 9;
            // Keeps ortoSize times the target aspect at about 17.78: 10 x 16/9 and 11.111 x 16/10
            // both give that product.
            switch (screenAspectRatio) {
                case AspectRatio.ratio_16_10:
                    yAspectRatio = 10;
                    ortoSize = 11.111111f;
                    break;
                
                case AspectRatio.ratio_16_9:
                    ortoSize = 10f;
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // A wider screen gets a centred viewport narrowed to the target ratio; otherwise the
            // viewport is shortened instead. For 2560x1080 (16:9 class) the correction is
            // 1080x16/(2560x9) = 0.75, giving width 0.75 at x 0.125. For 1024x768 (16:10 class) it
            // is 1024x10/(768x16) ≈ 0.833, giving height 0.833 at y ≈ 0.083. An exact match gives
            // correction 1 and the full rect.
            float targetAspect = xAspectRatio / yAspectRatio;
            if (screenAspect > targetAspect) {
                float correction = (float)_lastScreenHeight * xAspectRatio / ((float)_lastScreenWidth * yAspectRatio);
                rect.width = correction;
                rect.x = (1.0f - correction) / 2.0f;
            } else {
                float correction = (float)_lastScreenWidth * yAspectRatio / ((float)_lastScreenHeight * xAspectRatio);
                rect.height = correction;
                rect.y = (1.0f - correction) / 2.0f;
            }
            
            screenRect = rect;
            // Listeners run after screenRect and ortoSize are updated, so they read the new
            // values.
            screenChangeEvent?.Invoke();
        }

        private void InitI18n() {
            I18n.LoadData(data.language);
        }
       
        /// <summary>
        /// Only stores the choice; in this class I18n.LoadData runs only from InitAwake.
        /// </summary>
        public void SetLanguage(string language) {
            data.language = language;
        }

        public void SetScrollSensitivity(float value) {
            data.scrollSensitivity = value;
        }

        public void SetAutoadvanceDialogues(bool value) {
            data.dialogueAutoAdvance = value;
        }

        public void SetAntialiasing(MainControl mainControl, Antialiasing antialiasing) {
            data.antialiasing = antialiasing;
            InitAntialiasing(mainControl);
        }
    }
}
