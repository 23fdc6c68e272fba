using System;

namespace JamSettings
{
    /// <summary>
    /// Все настройки игры одной плоской структурой: её легко сохранить в файл или в
    /// PlayerPrefs. Значения, которые означают "не трогать",
    /// помечены в комментариях.
    /// </summary>
    [Serializable]
    public class SettingsData
    {
        /// <summary>
        /// Kept in the saved data so a loader can tell this format apart from others.
        /// </summary>
        public int version = 1;

        // --- Видео ---
        public int resolutionWidth;
        public int resolutionHeight;
        public int displayMode = 1;    // 0 Полноэкранный, 1 Окно без рамки, 2 Оконный
        public int qualityLevel = -1;  // индекс QualitySettings; -1 = не трогать
        public bool vSync = true;
        public int fpsCap;             // 0 = без лимита
        /// <summary>
        /// HDRPGraphicsExtras treats any value other than 0, 1 or 3 as SMAA.
        /// </summary>
        public int antiAliasing = 2;   // 0 Off, 1 FXAA, 2 SMAA, 3 TAA и MSAA
        /// <summary>
        /// Stored as an int flag here; only the settings summary in PerformanceLogger reads it
        /// among the shown code.
        /// </summary>
        public int tessellation;        // 0 Off, 1 On (доступно только на максимальном качестве)

        // --- Звук ---
        public float masterVolume = 1f;
        public float musicVolume = 0.8f;
        public float sfxVolume = 1f;
        public float voiceVolume = 1f;

        // --- Управление ---
        public float mouseSensitivity = -1f; // < 0 = не трогать
        public bool invertY;
        public float fov = -1f;              // < 0 = не трогать
        public int language;                 // 0 Русский, 1 Английский
        public bool subtitles = true;
        public float subtitleScale = 1f;

        // --- Интерфейс ---
        // Звуки интерфейса выбираются из библиотеки.
        public int uiHoverSound = 1;
        public int uiClickSound = 1;
        public int uiSliderSound = 1;

        /// <summary>
        /// Shallow copy is a full copy here because every field is a value type.
        /// </summary>
        public SettingsData Clone()
        {
            return (SettingsData)MemberwiseClone();
        }
    }
}
