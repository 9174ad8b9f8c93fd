/*
 * Serializable player settings with their defaults: language "en", vertical sync on, antialiasing
 * x4, all five audio volumes at 1, subtitles and both camera options on, dialogue auto-advance
 * off, and scroll sensitivity 25. The version field starts at 1.
 */
using System;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class ConfigData
    {
        public int version = 1;
        public string language = "en";
        public bool vSync = true;
        public Config.Antialiasing antialiasing = Config.Antialiasing.x4;
        public float audioMasterVolume = 1f;
        public float audioMusicVolume = 1f;
        public float audioSfxVolume = 1f;
        public float audioUiVolume = 1f;
        public float audioVoiceoverVolume = 1f;
        public bool subtitles = true;
        public bool gameCameraShake = true;
        public bool gameCameraMovement = true;
        public bool dialogueAutoAdvance;
        public float scrollSensitivity = 25;
    }
}
