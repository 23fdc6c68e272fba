/*
 * Keeps one persistent settings object that loads from PlayerPrefs as JSON, clamps the loaded
 * values, and pushes them into Unity's quality, frame-rate, screen and audio mixer APIs. The
 * object is created on demand by the Instance getter, which a load-time bootstrap touches. Awake
 * removes duplicates, and Initialize runs once to record the starting quality level, build the
 * resolution list and load. Menus edit Data, call the Apply methods and Save. NotifyChanged raises
 * LanguageChanged only when the language differs from the last reported one, then Applied. A
 * display preview is reverted by passing a CaptureDisplay snapshot back to RestoreDisplay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace JamSettings
{
    /// <summary>
    /// Единственный источник правды для всех настроек игры.
    /// Сам создаётся на старте игры (RuntimeInitializeOnLoadMethod), так что не нужно
    /// расставлять его вручную по сценам.
    ///
    /// Архитектура:
    /// - меню меняет значения через свойства и вызывает Apply*-методы;
    /// - здесь же происходит сохранение в PlayerPrefs;
    /// - остальные скрипты берут актуальные значения из GameSettings.Current при запуске
    ///   и подписываются на GameSettings.Applied, когда параметры меняются в рантайме.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class GameSettings : MonoBehaviour
    {
        /// <summary>
        /// A single PlayerPrefs key holds the whole SettingsData serialized as JSON, and Load and
        /// Save both use it.
        /// </summary>
        public const string PrefsKey = "jam.settings.v1";

        /// <summary>
        /// Sanitize resets any stored fpsCap not in this list to 0, and ApplyQualityAndFrameRate
        /// treats 0 as no cap. Example: a saved 75 becomes 0.
        /// </summary>
        public static readonly int[] FpsCapOptions = { 30, 60, 90, 120, 144, 165, 240, 0 };

        static GameSettings _instance;

        /// <summary>
        /// Starts as a fresh SettingsData and is replaced in Load. Every Apply method reads from
        /// it, and the menu writes into it through Data or Current.
        /// </summary>
        SettingsData _data = new SettingsData();
        readonly List<Vector2Int> _resolutions = new List<Vector2Int>();
        /// <summary>
        /// This is the quality level active when Initialize ran, before any saved level was
        /// applied. It is the fallback for an out-of-range saved level and the value a Graphics
        /// reset goes back to.
        /// </summary>
        int _projectDefaultQuality;
        /// <summary>
        /// Seeded from the loaded data, so the first NotifyChanged after startup does not raise
        /// LanguageChanged unless the language was edited.
        /// </summary>
        GameLanguage _lastLanguage;
        /// <summary>
        /// Set once the Resources lookup has been tried, so a missing MainMixer is not searched for
        /// again on every ApplyAudio or UISoundMixerGroup call.
        /// </summary>
        bool _mixerSearched;
        /// <summary>
        /// Keeps Initialize from running twice and keeps OnApplicationQuit from saving data that
        /// was never loaded.
        /// </summary>
        bool _initialized;

        [Tooltip("Если пусто, ищется Resources/MainMixer. Exposed-параметры: MasterVolume, MusicVolume, SFXVolume, VoiceVolume")]
        public AudioMixer mixer;

        public static GameSettings Instance
        {
            get
            {
                // First use looks for an existing component in the loaded scenes. A new GameObject
                // is created only if none exists, and its Awake runs inside AddComponent and sets
                // _instance itself.
                if (_instance == null) _instance = FindFirstObjectByType<GameSettings>();
                if (_instance == null) _instance = new GameObject("GameSettings").AddComponent<GameSettings>();
                return _instance;
            }
        }

        public static SettingsData Current => Instance._data;
        public SettingsData Data => _data;
        public IReadOnlyList<Vector2Int> Resolutions => _resolutions;

        /// <summary>Текущий язык как перечисление.</summary>
        public static GameLanguage CurrentLanguage => (GameLanguage)Current.language;

        /// <summary>Индекс уровня качества с тесселяцией (ищется по имени), иначе самый высокий.</summary>
        public static int TessellationQualityIndex
        {
            get
            {
                string[] names = QualitySettings.names;
                // Returns the first quality level whose name contains the English or Russian
                // substring, ignoring case. With no match, the highest level is used. Example:
                // names Low, Medium, High give 2.
                for (int i = 0; i < names.Length; i++)
                {
                    string n = names[i].ToLowerInvariant();
                    if (n.Contains("tessel") || n.Contains("тессел")) return i;
                }
                return names.Length - 1;
            }
        }

        /// <summary>Выбран ли уровень качества не ниже уровня с тесселяцией.</summary>
        public static bool IsTopQuality
        {
            get
            {
                var d = Current;
                // A negative stored qualityLevel is not a real level, so the level running now is
                // compared instead.
                int level = d.qualityLevel >= 0 ? d.qualityLevel : QualitySettings.GetQualityLevel();
                return level >= TessellationQualityIndex;
            }
        }

        /// <summary>Тесселяция действует только на верхнем уровне качества.</summary>
        public static int EffectiveTessellation => IsTopQuality ? Current.tessellation : 0;

        /// <summary>
        /// Raised by NotifyChanged after ApplyAll, ResetGroup or a direct call. Listeners read
        /// Current for the new values.
        /// </summary>
        public static event System.Action Applied;
        /// <summary>
        /// Raised before Applied, and only when the language value changed since the previous
        /// notification.
        /// </summary>
        public static event System.Action<GameLanguage> LanguageChanged;

        // ------------------------------------------------------------------
        // Запуск из любой сцены.
        // ------------------------------------------------------------------
        [RuntimeInitializeOnLoadMethod]
        static void Bootstrap()
        {
            // Обращение к Instance создаёт объект, если его ещё нет.
            _ = Instance;
        }

        void Awake()
        {
            // A second component hands over its mixer reference if the kept one has none. It then
            // removes only itself, not its GameObject.
            if (_instance != null && _instance != this)
            {
                if (_instance.mixer == null) _instance.mixer = mixer;
                Destroy(this);
                return;
            }
            // The DontDestroyOnLoad below is limited to root objects because Unity accepts it only
            // for those.
            _instance = this;

            // Корневой объект живёт между сценами. Если используется дочерний префаб — не ломаем иерархию.
            if (transform.parent == null) DontDestroyOnLoad(gameObject);

            // Loading happens here, before Start, so the values are loaded and clamped before
            // ApplyAll pushes them to the engine.
            Initialize();
        }

        IEnumerator Start()
        {
            // Only the kept instance applies settings.
            if (_instance != this) yield break; // лишний экземпляр

            ApplyAll();

            // Громкость применяем ещё раз через кадр.
            yield return null;
            // The second pass touches only the mixer and listener volume. Screen and quality are
            // not reapplied.
            ApplyAudio();
        }

        void OnApplicationQuit()
        {
            if (_initialized) Save();
        }

        // ------------------------------------------------------------------

        void Initialize()
        {
            if (_initialized) return;
            _initialized = true;

            // Read before Load and before any Apply call, so it records the level the project
            // started with, not the saved one.
            _projectDefaultQuality = QualitySettings.GetQualityLevel();

            // Built before Load from the screen sizes the engine reports at that moment.
            BuildResolutionList();
            Load();
            _lastLanguage = (GameLanguage)_data.language;
        }

        void Load()
        {
            // Starting from a fresh object means fields absent from older JSON keep their
            // SettingsData defaults, since FromJsonOverwrite only writes fields present in the
            // text.
            _data = new SettingsData();
            bool hadSave = PlayerPrefs.HasKey(PrefsKey);

            if (hadSave)
            {
                try { JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PrefsKey), _data); }
                catch (System.Exception e)
                {
                    Debug.LogWarning("[GameSettings] Не удалось прочитать сохранённые настройки, беру значения по умолчанию. " + e.Message);
                    // A parse failure discards any partial overwrite by starting again with fresh
                    // data, and then takes the first-launch path below.
                    _data = new SettingsData();
                    hadSave = false;
                }
            }

            if (!hadSave)
            {
                // Первый запуск: подставляем то, с чем игра стартует прямо сейчас.
                _data.displayMode = (int)FromFullScreenMode(Screen.fullScreenMode);
                _data.resolutionWidth = Screen.width;
                _data.resolutionHeight = Screen.height;
            }

            // Runs for both loaded and first-launch data, so later Apply calls see values inside
            // the ranges below.
            Sanitize();
        }

        public void Save()
        {
            PlayerPrefs.SetString(PrefsKey, JsonUtility.ToJson(_data));
            PlayerPrefs.Save();
        }

        // Старое или повреждённое сохранение не должно выводить значения за границы,
        // которые умеет показать меню.
        void Sanitize()
        {
            var d = _data;
            d.masterVolume = Mathf.Clamp01(d.masterVolume);
            d.musicVolume = Mathf.Clamp01(d.musicVolume);
            d.sfxVolume = Mathf.Clamp01(d.sfxVolume);
            d.voiceVolume = Mathf.Clamp01(d.voiceVolume);
            d.uiHoverSound = Mathf.Max(0, d.uiHoverSound);
            d.uiClickSound = Mathf.Max(0, d.uiClickSound);
            d.uiSliderSound = Mathf.Max(0, d.uiSliderSound);
            // Only positive sensitivity and field-of-view values are clamped, and zero or negative
            // stored values pass through unchanged. Example: 10 becomes 6, and 0.1 becomes 0.2.
            if (d.mouseSensitivity > 0f) d.mouseSensitivity = Mathf.Clamp(d.mouseSensitivity, 0.2f, 6f);
            if (d.fov > 0f) d.fov = Mathf.Clamp(d.fov, 50f, 120f);
            d.subtitleScale = Mathf.Clamp(d.subtitleScale, 0.75f, 1.5f);
            // Integer choices are clamped to index ranges. Example: a stored language 5 becomes 1.
            d.displayMode = Mathf.Clamp(d.displayMode, 0, 2);
            d.language = Mathf.Clamp(d.language, 0, 1);
            d.antiAliasing = Mathf.Clamp(d.antiAliasing, 0, 3);
            d.tessellation = Mathf.Clamp(d.tessellation, 0, 2);
            if (System.Array.IndexOf(FpsCapOptions, d.fpsCap) < 0) d.fpsCap = 0;
            // Only a level past the last one is replaced. Negative values are kept, and
            // ApplyQualityAndFrameRate then leaves the running level alone.
            if (d.qualityLevel >= QualitySettings.names.Length) d.qualityLevel = _projectDefaultQuality;
        }

        // ------------------------------------------------------------------
        // Применение
        // ------------------------------------------------------------------

        public void ApplyAll()
        {
            // Quality is applied first, then display, then audio. NotifyChanged comes last, so
            // listeners see an engine that is already updated.
            ApplyQualityAndFrameRate();
            ApplyDisplay();
            ApplyAudio();
            NotifyChanged();
        }

        public void ApplyQualityAndFrameRate()
        {
            int maxLevel = QualitySettings.names.Length - 1;
            var live = QualitySettings.GetQualityLevel();
            // A negative or out-of-range level leaves the current level alone, and an unchanged
            // level is not set again. The true argument also applies the changes Unity marks as
            // expensive, such as anti-aliasing.
            if (_data.qualityLevel >= 0 && _data.qualityLevel <= maxLevel && _data.qualityLevel != live)
                QualitySettings.SetQualityLevel(_data.qualityLevel, true);

            // Example: vSync off with fpsCap 144 sets targetFrameRate to 144. vSync off with 0, or
            // vSync on with any cap, sets -1.
            QualitySettings.vSyncCount = _data.vSync ? 1 : 0;

            // Предел кадров действует только без VSync; -1 снимает ограничение.
            Application.targetFrameRate = !_data.vSync && _data.fpsCap > 0 ? _data.fpsCap : -1;
        }

        // Разрешение и режим окна.
        public void ApplyDisplay()
        {
            FullScreenMode mode = ToFullScreenMode(_data.displayMode);
            // A stored size of zero in either dimension changes only the window mode and keeps the
            // current resolution.
            if (_data.resolutionWidth > 0 && _data.resolutionHeight > 0)
                Screen.SetResolution(_data.resolutionWidth, _data.resolutionHeight, mode);
            else
                Screen.fullScreenMode = mode;
        }

        public void ApplyAudio()
        {
            // Falls back to the asset at Resources/MainMixer when nothing was assigned in the
            // Inspector. The lookup happens at most once.
            if (mixer == null && !_mixerSearched)
            {
                _mixerSearched = true;
                mixer = Resources.Load<AudioMixer>("MainMixer");
            }

            // Only the master parameter decides mixerOk. SetFloat returns false when the mixer
            // lacks that exposed parameter, and the other three results are ignored. Without a
            // working mixer, a master of 0.5 goes straight into AudioListener.volume.
            bool mixerOk = SetMixer("MasterVolume", _data.masterVolume);
            SetMixer("MusicVolume", _data.musicVolume);
            SetMixer("SFXVolume", _data.sfxVolume);
            SetMixer("VoiceVolume", _data.voiceVolume);

            // AudioListener.volume умножается поверх всего. Ставим 1, когда громкость
            // мастера уже учтена в микшере: иначе получается двойное применение.
            AudioListener.volume = mixerOk ? 1f : _data.masterVolume;
        }

        /// <summary>Группа SFX внутри MainMixer для звуков интерфейса.
        /// Возвращает null, если микшера или группы нет.</summary>
        public AudioMixerGroup UISoundMixerGroup
        {
            get
            {
                // This lookup shares the once-only _mixerSearched flag with ApplyAudio, so
                // whichever runs first does the Resources load.
                if (mixer == null && !_mixerSearched)
                {
                    _mixerSearched = true;
                    mixer = Resources.Load<AudioMixer>("MainMixer");
                }
                if (mixer == null) return null;

                // FindMatchingGroups matches group paths against the text. When several groups
                // match, the first one returned is used.
                var groups = mixer.FindMatchingGroups("SFX");
                return groups != null && groups.Length > 0 ? groups[0] : null;
            }
        }

        bool SetMixer(string parameter, float linear)
        {
            if (mixer == null) return false;
            // The mixer expects decibels, so the 0..1 value is converted first.
            return mixer.SetFloat(parameter, LinearToDecibels(linear));
        }

        /// <summary>
        /// Example: 1 gives 0 dB, 0.5 about -6 dB and 0.1 gives -20 dB. Values at or below 0.0001,
        /// including 0 where the log is undefined, are pinned to -80 dB.
        /// </summary>
        static float LinearToDecibels(float v) => v <= 0.0001f ? -80f : Mathf.Log10(v) * 20f;

        // ------------------------------------------------------------------
        // Сообщение об изменениях
        // ------------------------------------------------------------------

        /// <summary>Разослать событие изменения настроек.</summary>
        public void NotifyChanged()
        {
            var now = (GameLanguage)_data.language;
            if (now != _lastLanguage)
            {
                _lastLanguage = now;
                LanguageChanged?.Invoke(now);
            }

            Applied?.Invoke();
        }

        // ------------------------------------------------------------------
        // Предпросмотр перед подтверждением: временно переключить дисплей,
        // восстановить при отмене, или закрепить при подтверждении.
        // ------------------------------------------------------------------

        public struct DisplayState
        {
            /// <summary>
            /// These are raw stored values, not the live screen state. mode uses the same int
            /// encoding as SettingsData.displayMode.
            /// </summary>
            public int width, height, mode;
        }

        /// <summary>
        /// Reads the stored values, so take the snapshot before writing preview values into Data.
        /// </summary>
        public DisplayState CaptureDisplay() => new DisplayState
        {
            width = _data.resolutionWidth,
            height = _data.resolutionHeight,
            mode = _data.displayMode
        };

        /// <summary>
        /// Writes the snapshot back, reapplies the screen and saves at once, so a cancelled preview
        /// also leaves PlayerPrefs as it was.
        /// </summary>
        public void RestoreDisplay(DisplayState state)
        {
            _data.resolutionWidth = state.width;
            _data.resolutionHeight = state.height;
            _data.displayMode = state.mode;
            ApplyDisplay();
            Save();
        }

        // ------------------------------------------------------------------
        // Сброс группы
        // ------------------------------------------------------------------

        public void ResetGroup(SettingsGroup group)
        {
            // A fresh SettingsData supplies the default for each field reset below.
            var defaults = new SettingsData();
            switch (group)
            {
                case SettingsGroup.Graphics:
                    // Resolution resets to the monitor's current desktop mode, not to a stored
                    // default.
                    _data.resolutionWidth = Screen.currentResolution.width;
                    _data.resolutionHeight = Screen.currentResolution.height;
                    _data.displayMode = defaults.displayMode;
                    // Назад к качеству, с которым проект шёл из редактора, а не
                    // к фиксированному номеру: он у разных проектов разный.
                    _data.qualityLevel = _projectDefaultQuality;
                    _data.vSync = defaults.vSync;
                    _data.fpsCap = defaults.fpsCap;
                    _data.antiAliasing = defaults.antiAliasing;
                    _data.tessellation = defaults.tessellation;
                    ApplyQualityAndFrameRate();
                    ApplyDisplay();
                    break;

                case SettingsGroup.Audio:
                    _data.masterVolume = defaults.masterVolume;
                    _data.musicVolume = defaults.musicVolume;
                    _data.sfxVolume = defaults.sfxVolume;
                    _data.voiceVolume = defaults.voiceVolume;
                    _data.uiHoverSound = defaults.uiHoverSound;
                    _data.uiClickSound = defaults.uiClickSound;
                    _data.uiSliderSound = defaults.uiSliderSound;
                    ApplyAudio();
                    break;

                // Controls and Game only change data and push nothing to the engine. Listeners
                // pick the values up through Applied from NotifyChanged below.
                case SettingsGroup.Controls:
                    _data.mouseSensitivity = defaults.mouseSensitivity;
                    _data.invertY = defaults.invertY;
                    _data.fov = defaults.fov;
                    break;

                case SettingsGroup.Game:
                    _data.language = defaults.language;
                    _data.subtitles = defaults.subtitles;
                    _data.subtitleScale = defaults.subtitleScale;
                    break;
            }

            // Every case ends with a notification and a save. So does an unknown group value,
            // which changes nothing.
            NotifyChanged();
            Save();
        }

        // ------------------------------------------------------------------
        // Разрешения
        // ------------------------------------------------------------------

        void BuildResolutionList()
        {
            // Clearing allows a clean rebuild. seen keeps only the first occurrence of each size.
            _resolutions.Clear();
            var seen = new HashSet<Vector2Int>();

            // Движок отдаёт один и тот же размер с каждой своей частотой обновления,
            // для списка это лишние строки.
            foreach (var r in Screen.resolutions)
            {
                if (r.width < 800 || r.height < 600) continue; // слишком маленькие окна не предлагаем
                var v = new Vector2Int(r.width, r.height);
                // Example: 1920x1080 arrives at both 60 Hz and 144 Hz, and only the first adds an
                // entry.
                if (seen.Add(v)) _resolutions.Add(v);
            }

            // Текущий размер окна тоже должен быть в списке.
            var current = new Vector2Int(Screen.width, Screen.height);
            // The current window and the native size are added even when smaller than 800x600,
            // because the size filter only applies to the engine's list.
            if (seen.Add(current)) _resolutions.Add(current);

            // И нативное разрешение монитора.
            var native = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
            if (seen.Add(native)) _resolutions.Add(native);

            // Sorted by width, then height. Example: 1280x1024 comes before 1920x1080, and
            // 1920x1080 before 1920x1200.
            _resolutions.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
        }

        // ------------------------------------------------------------------
        // Конвертация перечислений (в настройках храним int)
        // ------------------------------------------------------------------

        public static FullScreenMode ToFullScreenMode(int mode)
        {
            // Any value other than Exclusive or Windowed becomes FullScreenWindow, including
            // Borderless and unknown numbers.
            switch ((DisplayMode)mode)
            {
                case DisplayMode.Exclusive: return FullScreenMode.ExclusiveFullScreen;
                case DisplayMode.Windowed: return FullScreenMode.Windowed;
                default: return FullScreenMode.FullScreenWindow;
            }
        }

        public static DisplayMode FromFullScreenMode(FullScreenMode mode)
        {
            switch (mode)
            {
                // This round-trips with ToFullScreenMode for exclusive, borderless and windowed.
                // MaximizedWindow is stored as Windowed and comes back as Windowed.
                case FullScreenMode.ExclusiveFullScreen: return DisplayMode.Exclusive;
                case FullScreenMode.FullScreenWindow: return DisplayMode.Borderless;
                default: return DisplayMode.Windowed; // MaximizedWindow, Windowed
            }
        }
    }
}
