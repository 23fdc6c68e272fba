/*
 * Builds a settings screen that shows the values stored in GameSettings.Instance.Data on its
 * controls and writes each user change back. Awake or Open wires the control listeners once;
 * Refresh then fills the lists and sets control values without firing those listeners. Most
 * changes are written at once and followed by NotifyChanged. Resolution and display mode are held
 * as pending until Apply; the old display state is then kept as a backup until the user keeps it,
 * reverts it or the countdown runs out. Static IsOpen and EscapeHandledThisFrame let other scripts
 * see that this screen owns the Escape key in the current frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JamSettings
{
    /// <summary>
    /// Settings screen. Wire the fields in the Inspector and call <see cref="Open"/>/<see cref="Close"/>
    /// from your menu buttons.
    ///
    /// Any slot can be left empty and that feature is simply skipped. Changes are written to
    /// GameSettings and announced through NotifyChanged, so other scripts stay in sync.
    /// </summary>
    public class SettingsMenuUI : MonoBehaviour
    {
        /// <summary>
        /// The object that Open shows and Close hides. Update also watches it to notice when it is
        /// shown or hidden by other code.
        /// </summary>
        [Header("Панель настроек (её показываем и скрываем)")]
        public GameObject root;

        /// <summary>
        /// Each button index selects the panel at the same index. SelectTab clamps to 0–3, and
        /// ResetCurrentTab turns the index into a SettingsGroup.
        /// </summary>
        [Header("Вкладки: Графика, Звук, Управление, Игра (по порядку)")]
        public Button[] tabButtons;
        public GameObject[] tabPanels;

        /// <summary>
        /// None of these graphics controls is required. Each listener, Refresh step and hint hook
        /// first checks for null and skips a slot that is not assigned.
        /// </summary>
        [Header("Графика")]
        public TMP_Dropdown resolutionDropdown;
        public TMP_Dropdown displayModeDropdown;
        public Button applyDisplayButton;
        public TMP_Dropdown qualityDropdown;
        public Toggle vSyncToggle;
        public TMP_Dropdown fpsCapDropdown;
        public TMP_Dropdown antiAliasingDropdown;
        [Tooltip("Тесселяция: Выкл / Низкая / Высокая. Доступна только на самом высоком уровне качества.")]
        public TMP_Dropdown tessellationDropdown;
        [Tooltip("Предупреждение о нагрузке: показывается, когда тесселяция включена.")]
        public GameObject tessellationWarning;
        [Tooltip("Подсказка «доступно только на максимальном качестве»: показывается, когда тесселяция недоступна.")]
        public GameObject tessellationLockedHint;

        /// <summary>
        /// Each slider shares its range, its label format and a listener with its label through
        /// InitSlider and BindSlider.
        /// </summary>
        [Header("Звук")]
        public Slider masterSlider;
        public TMP_Text masterLabel;
        public Slider musicSlider;
        public TMP_Text musicLabel;
        public Slider sfxSlider;
        public TMP_Text sfxLabel;
        public Slider voiceSlider;
        public TMP_Text voiceLabel;

        // UI-звуки: выбор варианта из звуковой библиотеки.
        [Tooltip("Выбор звука при наведении курсора на элемент интерфейса")]
        public TMP_Dropdown uiHoverSoundDropdown;
        [Tooltip("Выбор звука нажатия кнопки")]
        public TMP_Dropdown uiClickSoundDropdown;
        [Tooltip("Выбор звука при движении ползунка")]
        public TMP_Dropdown uiSliderSoundDropdown;

        /// <summary>
        /// Sensitivity runs from 0.2 to 6 and field of view from 60 to 110. These limits are set in
        /// RefreshInternal, not in the Inspector.
        /// </summary>
        [Header("Управление")]
        public Slider sensitivitySlider;
        public TMP_Text sensitivityLabel;
        public Toggle invertYToggle;
        public Slider fovSlider;
        public TMP_Text fovLabel;

        [Header("Игра")]
        public TMP_Dropdown languageDropdown;
        public Toggle subtitlesToggle;
        public Slider subtitleScaleSlider;
        public TMP_Text subtitleScaleLabel;

        [Header("Кнопки")]
        public Button backButton;
        public Button resetTabButton;

        /// <summary>
        /// With no confirmDialog, Apply saves the new display settings at once and does not start
        /// the countdown.
        /// </summary>
        [Header("Подтверждение экрана (необязательно)")]
        public GameObject confirmDialog;
        public TMP_Text confirmText;
        public Button keepButton;
        public Button revertButton;
        /// <summary>
        /// Countdown length in unscaled seconds. ApplyDisplayClicked copies it into _confirmTimer,
        /// and Update reverts the display when the timer reaches zero.
        /// </summary>
        public float confirmSeconds = 10f;

        [Header("Подсказки: панель с объяснением терминов (необязательно)")]
        // Если поле не назначено, подсказка выводится в Hint Body с заголовком жирным.
        [Tooltip("Заголовок подсказки (например, «Тесселяция»). Если не назначен, заголовок выводится жирным в начале Hint Body.")]
        public TMP_Text hintTitle;
        [Tooltip("Текст подсказки. Меняется, когда курсор наведён на настройку.")]
        public TMP_Text hintBody;

        /// <summary>
        /// Static, so one value is shared by every SettingsMenuUI instance. Open, Close, Update and
        /// OnDestroy set it.
        /// </summary>
        public static bool IsOpen { get; private set; }
        // Кадр, в котором окно настроек закрылось через Close().
        private static int _closedFrame = -1;
        // Для других скриптов: Esc в этом кадре уже обработан окном настроек
        // (оно открыто или только что закрылось), поэтому другие меню не должны
        // реагировать на ту же клавишу в том же кадре.
        public static bool EscapeHandledThisFrame =>
            IsOpen || _closedFrame == Time.frameCount;

        /// <summary>
        /// Keeps EnsureWired to one run. Awake and Open both call it, and a second run would add
        /// every listener again, so each change would be handled twice.
        /// </summary>
        private bool _wired;
        /// <summary>
        /// Index of the visible tab. ResetCurrentTab reads it to choose the group to reset.
        /// </summary>
        private int _currentTab = 0;

        // pending state: changed in the dropdowns but not applied until "Apply"
        private int _pendingResolution;
        /// <summary>
        /// Index into the display-mode list: 0 fullscreen, 1 borderless window, 2 windowed. It
        /// matches the order that RefreshInternal builds.
        /// </summary>
        private int _pendingMode;
        /// <summary>
        /// Set while the keep/revert dialog is waiting. It blocks Apply and tab reset and makes
        /// Escape revert the display instead of closing the screen.
        /// </summary>
        private bool _confirmActive;
        private float _confirmTimer;
        /// <summary>
        /// Display state taken just before Apply writes the new values. RevertDisplay returns to
        /// it.
        /// </summary>
        private GameSettings.DisplayState _backup;

        // True while Refresh() pushes the current values onto the controls;
        // slider listeners ignore value changes while it is set.
        private static bool _refreshing;

        /// <summary>
        /// Reads through GameSettings.Instance on every access, so the listeners always write to
        /// the current Data object.
        /// </summary>
        private SettingsData D => GameSettings.Instance.Data;

        private void Awake()
        {
            // Register the control listeners once.
            EnsureWired();
        }

        /// <summary>
        /// Runs after every Awake, so the controls wired in Awake show the stored values before any
        /// warning is logged.
        /// </summary>
        private void Start()
        {
            Refresh();
            WarnUnassigned();
        }

        /// <summary>
        /// Без назначенного поля панель молча не работает — выпадающий список тогда остаётся
        /// с одной подписью «Option A». Пишем в консоль: какие именно поля пустые.
        /// </summary>
        private void WarnUnassigned()
        {
            // Only the root, the main graphics controls and the back button are checked. Audio,
            // controls, game and hint slots can stay empty without a warning.
            var missing = new List<string>();
            if (root == null) missing.Add("root");
            if (resolutionDropdown == null) missing.Add("resolutionDropdown");
            if (displayModeDropdown == null) missing.Add("displayModeDropdown");
            if (qualityDropdown == null) missing.Add("qualityDropdown");
            if (vSyncToggle == null) missing.Add("vSyncToggle");
            if (fpsCapDropdown == null) missing.Add("fpsCapDropdown");
            if (antiAliasingDropdown == null) missing.Add("antiAliasingDropdown");
            if (tessellationDropdown == null) missing.Add("tessellationDropdown");
            if (backButton == null) missing.Add("backButton");

            if (missing.Count > 0)
                Debug.LogWarning(
                    "[SettingsMenuUI] Не назначены поля: " + string.Join(", ", missing.ToArray())
                  + ". Такие элементы не заполняются и не работают (выпадающий список остаётся с «Option A»). "
                  + "Быстро назначить: у компонента меню «⋮» > «Автопривязка по подписям».",
                    this);
        }

        /// <summary>
        /// IsOpen is static, so it is cleared here; otherwise a destroyed screen would leave
        /// EscapeHandledThisFrame true for every other script.
        /// </summary>
        private void OnDestroy()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Страховка: если панель настроек включили не через Open(), эта проверка
        /// раз в кадр замечает, что она включилась, и обновляет её.
        /// Дополнительно сбрасывает IsOpen, если панель скрыли другим путём.
        /// </summary>
        private void Update()
        {
            // When root is active but the screen is not marked open, the screen takes the open
            // path. The frame check skips the frame in which Close ran.
            if (!IsOpen && root != null && root.activeInHierarchy && _closedFrame != Time.frameCount)
                OnOpened();

            if (!IsOpen) return;

            // Root был деактивирован другим путём (например, переход на главное меню
            // спрятал весь канвас): флаг иначе залип бы.
            if (root != null && !root.activeInHierarchy)
            {
                // Unity runs Update only while this component is active and enabled. This
                // hidden-root branch can therefore take effect only when the component sits
                // outside root. An unconfirmed display change is reverted before the save, so it
                // is never stored.
                if (_confirmActive)
                    RevertDisplay();
                GameSettings.Instance.Save();
                IsOpen = false;
                return;
            }

            // While the display confirmation is up, the timer drives the revert.
            if (_confirmActive)
            {
                // Unscaled time keeps the countdown running even when Time.timeScale is 0, for
                // example in a paused game.
                _confirmTimer -= Time.unscaledDeltaTime;
                UpdateConfirmText();
                // Escape counts as refusing the change. The early return keeps this same key press
                // from also closing the screen in this frame.
                if (_confirmTimer <= 0f || Input.GetKeyDown(KeyCode.Escape))
                    RevertDisplay();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
                Close();
        }

        /// <summary>Call from the "Настройки" button in the menu.</summary>
        public void Open()
        {
            // Open can be called before Awake has run, for example when this object starts
            // inactive, so wiring is done here as well.
            EnsureWired();

            if (root != null) root.SetActive(true);
            OnOpened();
        }

        private void OnOpened()
        {
            // Shared by Open and by the check in Update. Each opening hides any leftover dialog,
            // reloads all values and starts on the first tab.
            IsOpen = true;
            _confirmActive = false;
            if (confirmDialog != null) confirmDialog.SetActive(false);
            Refresh();
            SelectTab(0);
        }

        /// <summary>Call from the "Назад" button. Saves everything.</summary>
        public void Close()
        {
            // The revert runs before Save, so a display mode that was never confirmed is not
            // written. RevertDisplay itself does not save.
            if (_confirmActive)
                RevertDisplay();   // closing while unconfirmed = refuse the change

            GameSettings.Instance.Save();
            if (root != null) root.SetActive(false);
            IsOpen = false;
            // Marks the closing frame, so EscapeHandledThisFrame stays true for the rest of the
            // frame in which Escape closed the screen.
            _closedFrame = Time.frameCount;
        }

        private void EnsureWired()
        {
            if (_wired) return;
            _wired = true;

            // Tabs.
            if (tabButtons != null)
            {
                for (int i = 0; i < tabButtons.Length; i++)
                {
                    // A fresh copy for each pass. The C# for-loop variable is shared by all
                    // lambdas, so without the copy every button would call SelectTab with
                    // tabButtons.Length.
                    int index = i;
                    if (tabButtons[i] != null)
                        tabButtons[i].onClick.AddListener(() => SelectTab(index));
                }
            }

            // ------------------------------- display -------------------------------
            if (resolutionDropdown != null)
                resolutionDropdown.onValueChanged.AddListener(i => { _pendingResolution = i; UpdateApplyButton(); });
            // Display dropdowns only record the choice. Nothing reaches Data until
            // ApplyDisplayClicked runs.
            if (displayModeDropdown != null)
                displayModeDropdown.onValueChanged.AddListener(i => { _pendingMode = i; UpdateApplyButton(); });
            if (applyDisplayButton != null)
                applyDisplayButton.onClick.AddListener(ApplyDisplayClicked);

            // ------------------------------- graphics ------------------------------
            if (qualityDropdown != null)
                qualityDropdown.onValueChanged.AddListener(i =>
                {
                    // The tessellation controls are updated after the new level is stored, so
                    // their lock state reflects the level just chosen.
                    D.qualityLevel = i;
                    UpdateTessellationUI();
                    GameSettings.Instance.ApplyQualityAndFrameRate();
                    GameSettings.Instance.NotifyChanged();
                });
            if (vSyncToggle != null)
                vSyncToggle.onValueChanged.AddListener(on =>
                {
                    D.vSync = on;
                    // The frame-rate cap list is disabled while vertical sync is on.
                    // RefreshInternal applies the same rule when it fills the controls.
                    if (fpsCapDropdown != null) fpsCapDropdown.interactable = !on;
                    GameSettings.Instance.ApplyQualityAndFrameRate();
                    GameSettings.Instance.NotifyChanged();
                });
            if (fpsCapDropdown != null)
                fpsCapDropdown.onValueChanged.AddListener(i =>
                {
                    // The dropdown index is clamped into FpsCapOptions. With four options, an
                    // index of 7 picks index 3, the last cap.
                    D.fpsCap = GameSettings.FpsCapOptions[Mathf.Clamp(i, 0, GameSettings.FpsCapOptions.Length - 1)];
                    GameSettings.Instance.ApplyQualityAndFrameRate();
                    GameSettings.Instance.NotifyChanged();
                });
            if (antiAliasingDropdown != null)
                antiAliasingDropdown.onValueChanged.AddListener(i =>
                {
                    // Anti-aliasing and tessellation are only stored and announced. No
                    // GameSettings apply method is called for them here.
                    D.antiAliasing = i;
                    GameSettings.Instance.NotifyChanged();
                });
            if (tessellationDropdown != null)
                tessellationDropdown.onValueChanged.AddListener(i =>
                {
                    D.tessellation = i;
                    UpdateTessellationUI();
                    GameSettings.Instance.NotifyChanged();
                });

            // -------------------------------- audio --------------------------------
            BindSlider(masterSlider, masterLabel, Percent, v => { D.masterVolume = v; GameSettings.Instance.ApplyAudio(); GameSettings.Instance.NotifyChanged(); });
            // Each volume slider follows the same steps: write the value, call ApplyAudio, then
            // announce the change.
            BindSlider(musicSlider, musicLabel, Percent, v => { D.musicVolume = v; GameSettings.Instance.ApplyAudio(); GameSettings.Instance.NotifyChanged(); });
            BindSlider(sfxSlider, sfxLabel, Percent, v => { D.sfxVolume = v; GameSettings.Instance.ApplyAudio(); GameSettings.Instance.NotifyChanged(); });
            BindSlider(voiceSlider, voiceLabel, Percent, v => { D.voiceVolume = v; GameSettings.Instance.ApplyAudio(); GameSettings.Instance.NotifyChanged(); });

            // UI-звуки: выбор из списка звуковой библиотеки.
            BindSoundDropdown(uiHoverSoundDropdown, v => D.uiHoverSound = v);
            // The selected index is stored as the sound choice, and the same index is used for the
            // preview.
            BindSoundDropdown(uiClickSoundDropdown, v => D.uiClickSound = v);
            BindSoundDropdown(uiSliderSoundDropdown, v => D.uiSliderSound = v);

            // ------------------------------- controls ------------------------------
            BindSlider(sensitivitySlider, sensitivityLabel, v => v.ToString("0.0"),
                       v => { D.mouseSensitivity = v; GameSettings.Instance.NotifyChanged(); });
            // Field of view is shown rounded. For example, 87.6 appears as "88°", while the
            // unrounded value is stored.
            BindSlider(fovSlider, fovLabel, v => Mathf.RoundToInt(v) + "°",
                       v => { D.fov = v; GameSettings.Instance.NotifyChanged(); });
            if (invertYToggle != null)
                invertYToggle.onValueChanged.AddListener(on => { D.invertY = on; GameSettings.Instance.NotifyChanged(); });

            // --------------------------------- game --------------------------------
            if (languageDropdown != null)
                languageDropdown.onValueChanged.AddListener(i =>
                {
                    // The language is stored as the dropdown index: 0 for Russian, 1 for English,
                    // as built in RefreshInternal.
                    D.language = i;
                    GameSettings.Instance.NotifyChanged();
                    // Re-render this screen in the new language one frame later.
                    StartCoroutine(RefreshNextFrame());
                });
            if (subtitlesToggle != null)
                subtitlesToggle.onValueChanged.AddListener(on => { D.subtitles = on; GameSettings.Instance.NotifyChanged(); });
            BindSlider(subtitleScaleSlider, subtitleScaleLabel, Percent,
                       v => { D.subtitleScale = v; GameSettings.Instance.NotifyChanged(); });

            // --------------------------------- buttons -----------------------------
            if (backButton != null) backButton.onClick.AddListener(Close);
            // Reset and the keep/revert buttons are wired once, like every other control.
            // AttachHints runs last, after the listeners.
            if (resetTabButton != null) resetTabButton.onClick.AddListener(ResetCurrentTab);
            if (keepButton != null) keepButton.onClick.AddListener(KeepDisplay);
            if (revertButton != null) revertButton.onClick.AddListener(RevertDisplay);

            AttachHints();
        }

        /// <summary>
        /// The setter writes the matching Data field. The preview is skipped when no UISoundPlayer
        /// instance exists.
        /// </summary>
        private void BindSoundDropdown(TMP_Dropdown dropdown, System.Action<int> setter)
        {
            if (dropdown == null) return;
            dropdown.onValueChanged.AddListener(i =>
            {
                setter(i);
                GameSettings.Instance.NotifyChanged();
                // Предпрослушивание выбранного звука.
                if (UISoundPlayer.Instance != null)
                    UISoundPlayer.Instance.PlayOption(i);
            });
        }

        private void FillSoundDropdown(TMP_Dropdown dropdown, int selected)
        {
            if (dropdown == null) return;
            // The sound library is taken from the live UISoundPlayer if there is one; otherwise
            // the "UISounds" asset is loaded from Resources.
            var lib = UISoundPlayer.Instance != null ? UISoundPlayer.Instance.Library
                                                     : Resources.Load<UISoundLibrary>("UISounds");
            // Without a library, the list has one placeholder entry, so the clamp below always
            // lands on index 0.
            List<string> names = lib != null
                ? lib.Names(T("Нет", "None"), GameSettings.CurrentLanguage == GameLanguage.English)
                : new List<string> { T("Нет (нет файла UISounds)", "None (UISounds asset missing)") };
            SetOptions(dropdown, names, Mathf.Clamp(selected, 0, names.Count - 1));
        }

        /// <summary>
        /// Turns a 0–1 slider value into a rounded percentage. For example, 0.42 becomes "42%" and
        /// 1.25 becomes "125%".
        /// </summary>
        private static string Percent(float v) => Mathf.RoundToInt(v * 100f) + "%";

        /// <summary>
        /// Static, so the mute check reads the shared static _refreshing flag. The label is updated
        /// only after the setter has run.
        /// </summary>
        private static void BindSlider(Slider slider, TMP_Text label, System.Func<float, string> format,
                                       System.Action<float> setter)
        {
            if (slider == null) return;
            slider.onValueChanged.AddListener(v =>
            {
                if (_refreshing) return; // set programmatically during Refresh()
                setter(v);
                if (label != null) label.text = format(v);
            });
        }

        private System.Collections.IEnumerator RefreshNextFrame()
        {
            // The yield lets the rest of the current frame finish before Refresh rebuilds every
            // list, including the dropdown that fired.
            yield return null;
            Refresh();
        }

        /// <summary>
        /// Picks the English text only when the current language is English; every other value gets
        /// the Russian text.
        /// </summary>
        private string T(string ru, string en) =>
            GameSettings.CurrentLanguage == GameLanguage.English ? en : ru;

        // -------------------------------------------------------------------------
        // Refresh: push the current values onto the controls (no notify, no save).
        // Also fills the dropdown contents.
        // -------------------------------------------------------------------------
        public void Refresh()
        {
            // The finally block always clears the flag. If RefreshInternal throws, the slider
            // listeners would otherwise stay muted.
            _refreshing = true;
            try
            {
                RefreshInternal();
            }
            finally
            {
                _refreshing = false;
            }
        }

        private void RefreshInternal()
        {
            GameSettings gs = GameSettings.Instance;
            SettingsData d = gs.Data;

            // --------------- resolutions ---------------
            List<string> resOptions = new List<string>();
            foreach (Vector2Int r in gs.Resolutions) resOptions.Add(r.x + " × " + r.y);
            // The pending values are reset to the stored ones, so a choice made without Apply is
            // dropped on every refresh.
            _pendingResolution = IndexOfResolution(gs.Resolutions, d.resolutionWidth, d.resolutionHeight);
            SetOptions(resolutionDropdown, resOptions, _pendingResolution);

            // --------------- display mode ---------------
            _pendingMode = d.displayMode;
            // The order of this list defines the stored display mode index, and UpdateApplyButton
            // compares against that index.
            SetOptions(displayModeDropdown,
                new List<string> { T("Полный экран", "Fullscreen"),
                                   T("Окно без рамки", "Borderless window"),
                                   T("Окно", "Windowed") },
                _pendingMode);
            // Called after both pending values are set, so the Apply button starts disabled until
            // something differs from the stored values.
            UpdateApplyButton();

            // --------------- graphics ---------------
            int quality = d.qualityLevel >= 0 ? d.qualityLevel : QualitySettings.GetQualityLevel();
            // A negative stored level means no choice has been saved yet, so the engine's current
            // quality level is shown. The entries follow the order of QualitySettings.names.
            SetOptions(qualityDropdown, new List<string>(QualitySettings.names), quality);

            if (vSyncToggle != null) vSyncToggle.SetIsOnWithoutNotify(d.vSync);

            List<string> fpsOptions = new List<string>();
            foreach (int fps in GameSettings.FpsCapOptions)
                fpsOptions.Add(fps == 0 ? T("Без ограничения", "Unlimited") : fps + " FPS");
            // Array.IndexOf returns -1 when the stored cap is not an option. SetOptions then
            // clamps that to 0, the first entry.
            SetOptions(fpsCapDropdown, fpsOptions, System.Array.IndexOf(GameSettings.FpsCapOptions, d.fpsCap));
            if (fpsCapDropdown != null) fpsCapDropdown.interactable = !d.vSync;

            // The stored anti-aliasing value is the index in this list: Off, FXAA, SMAA, TAA.
            SetOptions(antiAliasingDropdown,
                new List<string> { T("Выкл", "Off"), "FXAA", "SMAA", "TAA" },
                d.antiAliasing);

            SetOptions(tessellationDropdown,
                new List<string> { T("Выкл", "Off"), T("Низкая", "Low"), T("Высокая", "High") },
                d.tessellation);
            UpdateTessellationUI();

            // --------------- audio ---------------
            InitSlider(masterSlider, masterLabel, 0f, 1f, d.masterVolume, Percent);
            InitSlider(musicSlider, musicLabel, 0f, 1f, d.musicVolume, Percent);
            InitSlider(sfxSlider, sfxLabel, 0f, 1f, d.sfxVolume, Percent);
            InitSlider(voiceSlider, voiceLabel, 0f, 1f, d.voiceVolume, Percent);

            // UI-звуки: заполняем списки именами из библиотеки.
            FillSoundDropdown(uiHoverSoundDropdown, d.uiHoverSound);
            FillSoundDropdown(uiClickSoundDropdown, d.uiClickSound);
            FillSoundDropdown(uiSliderSoundDropdown, d.uiSliderSound);

            // --------------- controls ---------------
            float sens = d.mouseSensitivity > 0f ? d.mouseSensitivity : 2f;
            // A sensitivity or field of view of zero or less means no value is saved. Field of
            // view then uses the main camera, or 70 when there is none. A stored 120 is shown as
            // 110 after the clamp.
            float fov = d.fov > 0f ? d.fov : (Camera.main != null ? Camera.main.fieldOfView : 70f);
            InitSlider(sensitivitySlider, sensitivityLabel, 0.2f, 6f, sens, v => v.ToString("0.0"));
            InitSlider(fovSlider, fovLabel, 60f, 110f, fov, v => Mathf.RoundToInt(v) + "°");
            if (invertYToggle != null) invertYToggle.SetIsOnWithoutNotify(d.invertY);

            // --------------- game ---------------
            SetOptions(languageDropdown, new List<string> { "Русский", "English" }, d.language);
            if (subtitlesToggle != null) subtitlesToggle.SetIsOnWithoutNotify(d.subtitles);
            // Subtitle scale runs from 0.75 to 1.5, shown as 75% to 150%.
            InitSlider(subtitleScaleSlider, subtitleScaleLabel, 0.75f, 1.5f, d.subtitleScale, Percent);

            // Any hint text left from an earlier language or hover is replaced by the default
            // hint.
            ShowDefaultHint();
        }

        /// <summary>
        /// Runs once, from EnsureWired. The key strings are passed to SettingsHints.TryGet when the
        /// pointer is over that control.
        /// </summary>
        private void AttachHints()
        {
            // Без заголовка и текста подсказки выводить некуда.
            if (hintTitle == null && hintBody == null) return;

            Hint(resolutionDropdown, "resolution");
            Hint(displayModeDropdown, "displayMode");
            Hint(applyDisplayButton, "apply");
            Hint(qualityDropdown, "quality");
            Hint(vSyncToggle, "vsync");
            Hint(fpsCapDropdown, "fpsCap");
            Hint(antiAliasingDropdown, "antiAliasing");
            Hint(tessellationDropdown, "tessellation");
            Hint(masterSlider, "masterVolume");
            Hint(musicSlider, "musicVolume");
            Hint(sfxSlider, "sfxVolume");
            Hint(voiceSlider, "voiceVolume");
            Hint(uiHoverSoundDropdown, "uiHoverSound");
            Hint(uiClickSoundDropdown, "uiClickSound");
            Hint(uiSliderSoundDropdown, "uiSliderSound");
            Hint(sensitivitySlider, "sensitivity");
            Hint(invertYToggle, "invertY");
            Hint(fovSlider, "fov");
            Hint(languageDropdown, "language");
            Hint(subtitlesToggle, "subtitles");
            Hint(subtitleScaleSlider, "subtitleScale");
        }

        private void Hint(Component control, string key)
        {
            // An existing SettingHintTrigger on the control is reused, so a control never gets a
            // second trigger from this method.
            if (control == null) return;
            SettingHintTrigger trigger = control.GetComponent<SettingHintTrigger>();
            if (trigger == null) trigger = control.gameObject.AddComponent<SettingHintTrigger>();
            // The trigger gets the key and two callbacks: ShowHint to show that key's text and
            // ShowDefaultHint to go back to the default text.
            trigger.Init(key, ShowHint, ShowDefaultHint);
        }

        private void ShowHint(string key)
        {
            string title;
            string body;
            bool english = GameSettings.CurrentLanguage == GameLanguage.English;
            // The lookup is by key and by language, so the same key gives text in the current
            // language.
            if (!SettingsHints.TryGet(key, english, out title, out body))
            {
                // Для этого ключа текста нет — показываем подсказку по умолчанию.
                ShowDefaultHint();
                return;
            }
            SetHintText(title, body);
        }

        private void ShowDefaultHint()
        {
            SetHintText(T("Подсказка", "Hint"),
                        T("Наведите курсор на настройку, чтобы узнать, что она делает.",
                          "Hover over a setting to see what it does."));
        }

        /// <summary>
        /// With a title field, the title and the body go to separate fields. Without one, the body
        /// field shows the title in bold TMP rich text, then an empty line. With neither field,
        /// nothing is shown.
        /// </summary>
        private void SetHintText(string title, string body)
        {
            if (hintTitle != null)
            {
                hintTitle.text = title;
                if (hintBody != null) hintBody.text = body;
            }
            else if (hintBody != null)
            {
                hintBody.text = "<b>" + title + "</b>\n\n" + body;
            }
        }

        /// <summary>
        /// The selection is set without notify, so filling the list never runs the listeners.
        /// Math.Max keeps an empty list at index 0.
        /// </summary>
        private static void SetOptions(TMP_Dropdown dropdown, List<string> options, int selected)
        {
            if (dropdown == null) return;
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.SetValueWithoutNotify(Mathf.Clamp(selected, 0, Mathf.Max(0, options.Count - 1)));
            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// The range is set before the value, so the clamp uses the new limits. The label is built
        /// from the clamped slider value.
        /// </summary>
        private static void InitSlider(Slider slider, TMP_Text label, float min, float max, float value,
                                       System.Func<float, string> format)
        {
            if (slider == null) return;
            slider.minValue = min;
            slider.maxValue = max;
            slider.SetValueWithoutNotify(Mathf.Clamp(value, min, max));
            if (label != null) label.text = format(slider.value);
        }

        /// <summary>
        /// Index of the requested resolution, or — when that resolution is not in the
        /// list at all — the entry closest to it by pixel count.
        /// </summary>
        private static int IndexOfResolution(IReadOnlyList<Vector2Int> list, int width, int height)
        {
            // An empty list gives 0, which ApplyDisplayClicked then rejects as out of range.
            if (list.Count == 0) return 0;
            // A width or height of zero or less means no resolution is saved, so the current
            // screen size is searched for instead.
            if (width <= 0 || height <= 0)
            {
                // Nothing saved yet: use the current display size.
                width = Screen.width;
                height = Screen.height;
            }
            int best = 0;
            long bestDiff = long.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                // The product is computed in long to avoid int overflow. For 1600×900 (1,440,000
                // px) against 1280×720 and 1920×1080, the differences are 518,400 and 633,600, so
                // index 0 wins. Ties keep the earlier entry.
                long diff = System.Math.Abs((long)list[i].x * list[i].y - (long)width * height);
                // An exact match returns at once, even if an earlier entry had a smaller pixel
                // difference.
                if (list[i].x == width && list[i].y == height) return i;
                if (diff < bestDiff) { bestDiff = diff; best = i; }
            }
            return best;
        }

        private void UpdateTessellationUI()
        {
            // Тесселяция доступна только на максимальном уровне качества.
            bool allowed = GameSettings.IsTopQuality;
            if (tessellationDropdown != null) tessellationDropdown.interactable = allowed;
            // The warning shows only when tessellation is allowed and set above Off. The locked
            // hint shows whenever tessellation is not allowed.
            if (tessellationWarning != null) tessellationWarning.SetActive(allowed && D.tessellation > 0);
            if (tessellationLockedHint != null) tessellationLockedHint.SetActive(!allowed);
        }

        // -------------------------------------------------------------------------
        // Tabs
        // -------------------------------------------------------------------------
        public void SelectTab(int index)
        {
            // The index is clamped to the four tabs. The pressed tab's button is disabled, so it
            // reads as the selected one.
            _currentTab = Mathf.Clamp(index, 0, 3);

            if (tabPanels != null)
                for (int i = 0; i < tabPanels.Length; i++)
                    if (tabPanels[i] != null) tabPanels[i].SetActive(i == _currentTab);

            if (tabButtons != null)
                for (int i = 0; i < tabButtons.Length; i++)
                    if (tabButtons[i] != null)
                        tabButtons[i].interactable = (i != _currentTab);
        }

        private void ResetCurrentTab()
        {
            // Ignored while a display change awaits confirmation. _currentTab is cast straight to
            // SettingsGroup, so the tab order must match the enum's values.
            if (_confirmActive) return;
            GameSettings.Instance.ResetGroup((SettingsGroup)_currentTab);
            Refresh();
        }

        // -------------------------------------------------------------------------
        // Display: change -> Apply -> confirm or auto-revert
        // -------------------------------------------------------------------------
        private void UpdateApplyButton()
        {
            if (applyDisplayButton == null) return;
            GameSettings gs = GameSettings.Instance;
            // Compares the pending index with the index of the stored resolution, found by the
            // same nearest-match search that Refresh uses.
            int current = IndexOfResolution(gs.Resolutions, gs.Data.resolutionWidth, gs.Data.resolutionHeight);
            bool changed = _pendingResolution != current || _pendingMode != gs.Data.displayMode;
            applyDisplayButton.interactable = changed && !_confirmActive;
        }

        private void ApplyDisplayClicked()
        {
            GameSettings gs = GameSettings.Instance;
            IReadOnlyList<Vector2Int> list = gs.Resolutions;
            // Returns before taking a backup if the pending index is outside the list, so Data
            // stays unchanged.
            if (_pendingResolution < 0 || _pendingResolution >= list.Count) return;

            // The backup is taken before Data is changed; otherwise a revert would return to the
            // new values.
            _backup = gs.CaptureDisplay();

            SettingsData d = gs.Data;
            d.resolutionWidth = list[_pendingResolution].x;
            d.resolutionHeight = list[_pendingResolution].y;
            d.displayMode = _pendingMode;
            // The new mode is applied before the dialog opens, so the user sees it while deciding.
            gs.ApplyDisplay();

            if (confirmDialog == null)
            {
                // Без диалога подтверждения сохраняем сразу.
                gs.Save();
                UpdateApplyButton();
                return;
            }

            // From here, Update counts down, KeepDisplay saves, and RevertDisplay or a timeout
            // restores _backup.
            _confirmActive = true;
            _confirmTimer = confirmSeconds;
            confirmDialog.SetActive(true);
            UpdateConfirmText();
            UpdateApplyButton();
        }

        private void UpdateConfirmText()
        {
            if (confirmText == null) return;
            // Rounded up, so 9.3 seconds left shows as 10. A timer just below zero shows 0, not a
            // negative number.
            int seconds = Mathf.Max(0, Mathf.CeilToInt(_confirmTimer));
            confirmText.text = T("Оставить эти настройки экрана? Возврат через " + seconds + " с",
                                 "Keep these display settings? Reverting in " + seconds + " s");
        }

        private void KeepDisplay()
        {
            _confirmActive = false;
            if (confirmDialog != null) confirmDialog.SetActive(false);
            // Saving is the step that makes the confirmed display state permanent. Apply is then
            // enabled again if the pending values differ.
            GameSettings.Instance.Save();
            UpdateApplyButton();
        }

        private void RevertDisplay()
        {
            _confirmActive = false;
            if (confirmDialog != null) confirmDialog.SetActive(false);
            // Refresh afterwards resets the pending values and the Apply button to the restored
            // state. Close or the hidden-root branch in Update does the save.
            GameSettings.Instance.RestoreDisplay(_backup);
            Refresh();
        }
    }
}
