// Settings issue: the settings screen (S3), its display apply with confirmation (S4), hints (S5) and
// the interface sounds (S10), built as a scene holds them and driven with the mouse and keys.
using System.Linq;
using JamSettings;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Drives a settings screen end to end through simulated mouse, key and frame input, and checks
    /// the shared settings data, the engine state, the saved prefs and the log. Boot builds the
    /// screen inside a scene, wiring every control and dialog into the menu component, and leaves
    /// its root inactive so the screen starts closed. The coordinate helpers map the layout's
    /// 1280×720 positions onto the live window before each click or hover. Each test opens the
    /// screen, acts through the tabs and dialogs, and reads back captions, labels and values.
    /// Sounds drains the log so each check sees only the sounds played since the last call.
    /// </summary>
    public class SettingsMenuTests : EngineTest
    {
        /// <summary>
        /// Every assertion on stored values goes through this live settings object, so a change by
        /// the menu shows up here immediately.
        /// </summary>
        static SettingsData D => GameSettings.Current;
        /// <summary>
        /// Assigned inside Boot; tests read and replace its fields directly, such as nulling the
        /// dialog or the hint title.
        /// </summary>
        SettingsMenuUI menu;

        // Controls stand in a column at x = 300, one row each 50 px from y = 620 down; the screen's
        // layout is centred, so it moves with the window's size.
        const float X = 300f;
        /// <summary>
        /// Rows run downward from the top, so Row(0) = 620, Row(3) = 470 and Row(6) = 320.
        /// </summary>
        static float Row(int i) => 620f - 50f * i;
        /// <summary>
        /// Shifts layout coordinates by half the size difference from 1280×720; at 1600×900 the
        /// point (300, 570) becomes (460, 660), and at 1280×720 nothing moves.
        /// </summary>
        static Vector2 At(float x, float y) => new Vector2(x + (Screen.width - 1280) / 2f, y + (Screen.height - 720) / 2f);
        static void Click(float x, float y) { Vector2 p = At(x, y); ClickAt(p.x, p.y); }
        /// <summary>
        /// Runs one frame after moving the pointer so that pointer-enter and hint or sound
        /// reactions happen before the next assertion.
        /// </summary>
        static void Hover(float x, float y) { Host.SetMousePosition(At(x, y)); Host.Frame(); }
        // A dropdown's option rows open below it, each as high as the dropdown.
        static void Pick(int row, int option) { Click(X, Row(row)); Click(X, Row(row) - 30f * (option + 1)); }
        /// <summary>
        /// Clears the whole log, not only the sound lines, so the next call returns only sounds
        /// played after this one.
        /// </summary>
        string[] Sounds() { var s = Log.Where(l => l.StartsWith("[AudioSource]")).ToArray(); Log.Clear(); return s; }

        /// <summary>
        /// The Image gives the control a graphic that pointer raycasts can hit, and the component
        /// is added on that same object.
        /// </summary>
        static T Control<T>(string name, float x, float y, Transform parent, float w = 200f, float h = 30f) where T : Component
            => Ui<Image>(name, x, y, w, h, parent).gameObject.AddComponent<T>();

        static TMP_Dropdown Dropdown(string name, int row, Transform parent)
        {
            var dropdown = Control<TMP_Dropdown>(name, X, Row(row), parent);
            // The caption text is what the tests read to see which option a dropdown currently
            // shows.
            dropdown.captionText = Ui<TextMeshProUGUI>("Label", X, Row(row), 180, 30, dropdown.transform);
            return dropdown;
        }

        static Slider SliderRow(string name, int row, Transform parent, out TMP_Text label)
        {
            // The value label sits 160 px to the right of its slider, clear of the 200 px slider
            // spanning x 200 to 400.
            label = Ui<TextMeshProUGUI>(name + " Value", X + 160, Row(row), 80, 30, parent);
            return Control<Slider>(name, X, Row(row), parent);
        }

        /// <summary>The settings screen, closed, with its open button at (1150, 680), tabs along
        /// y = 680, Back at (1150, 40), Reset at (950, 40) and the confirm dialog's Keep/Revert at
        /// (840/960, 220).</summary>
        void Boot()
        {
            // The input module is required for the event system to turn mouse and key input into
            // clicks, drags and hovers on the controls.
            Scene(() =>
            {
                Obj("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
                var cam = Obj("Main Camera");
                cam.tag = "MainCamera";
                cam.AddComponent<Camera>();
                var canvas = Ui<RectTransform>("Canvas", 640, 360, 1280, 720);
                var m = menu = canvas.gameObject.AddComponent<SettingsMenuUI>();
                // The open button sits on the canvas rather than under the root, so it stays
                // clickable while the root is inactive.
                Control<Button>("Settings", 1150, 680, canvas, 160, 40).onClick.AddListener(m.Open);
                var root = Ui<RectTransform>("Root", 640, 360, 1280, 720, canvas);
                m.root = root.gameObject;
                m.tabButtons = new Button[4];
                m.tabPanels = new GameObject[4];
                // All four panels cover the whole canvas at the same spot, so controls on
                // different panels share positions and only the active panel's controls can be
                // hit.
                for (int i = 0; i < 4; i++)
                {
                    m.tabButtons[i] = Control<Button>("Tab " + i, 200 + 200 * i, 680, root, 180, 40);
                    m.tabPanels[i] = Ui<RectTransform>("Panel " + i, 640, 360, 1280, 720, root).gameObject;
                }
                // Panels 0 to 3 hold the display and graphics rows, the volume and sound rows, the
                // sensitivity rows, and the language and subtitle rows.
                Transform g = m.tabPanels[0].transform, a = m.tabPanels[1].transform, c = m.tabPanels[2].transform, p = m.tabPanels[3].transform;
                m.resolutionDropdown = Dropdown("Resolution", 0, g);
                m.displayModeDropdown = Dropdown("Mode", 1, g);
                // Apply stands to the right of the mode dropdown on row 1, at (600, 570).
                m.applyDisplayButton = Control<Button>("Apply", 600, Row(1), g);
                m.qualityDropdown = Dropdown("Quality", 2, g);
                m.vSyncToggle = Control<Toggle>("VSync", X, Row(3), g);
                m.fpsCapDropdown = Dropdown("FPS", 4, g);
                m.antiAliasingDropdown = Dropdown("AA", 5, g);
                m.tessellationDropdown = Dropdown("Tessellation", 6, g);
                // Warning and locked hint are plain objects; the tests only check whether they are
                // active.
                m.tessellationWarning = Obj("Warning", default, g);
                m.tessellationLockedHint = Obj("Locked", default, g);
                m.masterSlider = SliderRow("Master", 0, a, out m.masterLabel);
                m.musicSlider = SliderRow("Music", 1, a, out m.musicLabel);
                m.sfxSlider = SliderRow("SFX", 2, a, out m.sfxLabel);
                m.voiceSlider = SliderRow("Voice", 3, a, out m.voiceLabel);
                m.uiHoverSoundDropdown = Dropdown("Hover sound", 4, a);
                m.uiClickSoundDropdown = Dropdown("Click sound", 5, a);
                m.uiSliderSoundDropdown = Dropdown("Slider sound", 6, a);
                m.sensitivitySlider = SliderRow("Sensitivity", 0, c, out m.sensitivityLabel);
                m.invertYToggle = Control<Toggle>("Invert Y", X, Row(1), c);
                m.fovSlider = SliderRow("FOV", 2, c, out m.fovLabel);
                m.languageDropdown = Dropdown("Language", 0, p);
                m.subtitlesToggle = Control<Toggle>("Subtitles", X, Row(1), p);
                m.subtitleScaleSlider = SliderRow("Subtitle scale", 2, p, out m.subtitleScaleLabel);
                m.backButton = Control<Button>("Back", 1150, 40, root, 160, 40);
                m.resetTabButton = Control<Button>("Reset", 950, 40, root, 160, 40);
                // The dialog lives under the root, so closing the screen also hides it.
                var dialog = Ui<Image>("Confirm", 900, 250, 300, 150, root).transform;
                m.confirmDialog = dialog.gameObject;
                m.confirmText = Ui<TextMeshProUGUI>("Confirm Text", 900, 290, 280, 40, dialog);
                m.keepButton = Control<Button>("Keep", 840, 220, dialog, 100, 40);
                m.revertButton = Control<Button>("Revert", 960, 220, dialog, 100, 40);
                m.hintTitle = Ui<TextMeshProUGUI>("Hint Title", 1000, 600, 400, 40, root);
                m.hintBody = Ui<TextMeshProUGUI>("Hint Body", 1000, 450, 400, 200, root);
                // Starting inactive makes the screen closed until the open button or an outside
                // SetActive shows it.
                root.gameObject.SetActive(false);
            });
            Host.Frame();
        }

        void Open()
        {
            Boot();
            Click(1150, 680);
            Assert.True(SettingsMenuUI.IsOpen);
        }

        [Fact]
        public void ScreenOpensFillsItsControlsAndWritesBackThroughTheMouse()
        {
            Boot();
            Assert.False(menu.root.activeSelf);
            Click(1150, 680);
            Assert.True(SettingsMenuUI.IsOpen && menu.root.activeSelf && menu.tabPanels[0].activeSelf);
            // The open tab's own button is not interactable, and every other panel is hidden.
            Assert.False(menu.tabPanels[1].activeSelf || menu.tabButtons[0].interactable);
            Assert.Equal("1280 × 720", menu.resolutionDropdown.captionText.text);
            Assert.Equal("Окно", menu.displayModeDropdown.captionText.text);
            Assert.Equal("Ultra", menu.qualityDropdown.captionText.text);
            Assert.Equal(("2.0", "60°", "100%"), (menu.sensitivityLabel.text, menu.fovLabel.text, menu.subtitleScaleLabel.text));
            Assert.True(menu.vSyncToggle.isOn);
            // While vSync is on the frame-cap dropdown is locked.
            Assert.False(menu.fpsCapDropdown.interactable);

            // vSync off unlocks the frame cap.
            Click(X, Row(3));
            Assert.False(D.vSync);
            Assert.True(menu.fpsCapDropdown.interactable);
            // Clicks the FPS dropdown at (300, 420), then its second option at (300, 360), which
            // these asserts show is a 60 cap.
            Pick(4, 1);
            Assert.Equal((60, 60), (D.fpsCap, Application.targetFrameRate));

            // Below the top quality tessellation is locked and its hint shown.
            Pick(2, 2);
            Assert.Equal((2, 2, "Medium"), (D.qualityLevel, QualitySettings.GetQualityLevel(), menu.qualityDropdown.captionText.text));
            Assert.False(menu.tessellationDropdown.interactable);
            Assert.True(menu.tessellationLockedHint.activeSelf);

            // Tab 1 sits at x = 200 + 200·1 = 400.
            Click(400, 680);
            Assert.True(menu.tabPanels[1].activeSelf);
            Assert.False(menu.tabPanels[0].activeSelf);
            Assert.Equal("80%", menu.musicLabel.text);
            // The music slider spans x 200 to 400, so pressing at 300 and dragging to 250 sets
            // (250 − 200) / 200 = 0.25.
            Hover(X, Row(1));
            Host.MouseDown();
            Host.Frame();
            Hover(250, Row(1));
            Host.MouseUp();
            Host.Frame();
            Assert.Equal(0.25f, D.musicVolume, 3);
            Assert.Equal("25%", menu.musicLabel.text);
            // The mixer receives the volume in decibels: 20·log10(0.25) ≈ −12.04.
            Assert.True(GameSettings.Instance.mixer.GetFloat("MusicVolume", out float db));
            Assert.Equal(-12.04f, db, 2);

            // Esc closes and saves; other menus see it handled in that frame only.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Assert.False(SettingsMenuUI.IsOpen || menu.root.activeSelf);
            Assert.True(SettingsMenuUI.EscapeHandledThisFrame);
            Host.Frame();
            // The handled flag lasts only for the frame in which Esc was consumed.
            Assert.False(SettingsMenuUI.EscapeHandledThisFrame);
            string saved = PlayerPrefs.GetString(GameSettings.PrefsKey);
            Assert.Contains("\"qualityLevel\":2", saved);
            Assert.Contains("\"musicVolume\":0.25", saved);

            Click(1150, 680);
            Click(1150, 40); // Back
            Assert.False(SettingsMenuUI.IsOpen || menu.root.activeSelf);

            // A panel shown or hidden by other means is noticed.
            menu.root.SetActive(true);
            Host.Frame();
            Assert.True(SettingsMenuUI.IsOpen);
            menu.root.SetActive(false);
            Host.Frame();
            Assert.False(SettingsMenuUI.IsOpen);
        }

        [Fact]
        public void TessellationWarningResetOfTheTabAndLanguageSwitch()
        {
            Open();
            // At the default Ultra quality the tessellation dropdown is unlocked and both hints
            // are hidden.
            Assert.True(menu.tessellationDropdown.interactable);
            Assert.False(menu.tessellationLockedHint.activeSelf || menu.tessellationWarning.activeSelf);
            Pick(6, 2);
            Assert.Equal(2, D.tessellation);
            Assert.True(menu.tessellationWarning.activeSelf);

            // The language re-renders the screen a frame later.
            Click(800, 680);
            Pick(0, 1);
            Assert.Equal(1, D.language);
            Assert.Equal("Русский", menu.languageDropdown.options[0].text);
            // In the frame of the change the lists still carry the old language's text; the next
            // frame rebuilds them in English.
            Assert.Equal("Полный экран", menu.displayModeDropdown.options[0].text);
            Host.Frame();
            Assert.Equal("Fullscreen", menu.displayModeDropdown.options[0].text);
            Assert.Equal("English", menu.languageDropdown.captionText.text);

            // Reset touches only the open tab's group.
            Click(950, 40);
            Assert.Equal(0, D.language);
            Assert.Equal("Русский", menu.languageDropdown.captionText.text);
            Assert.Equal("Полный экран", menu.displayModeDropdown.options[0].text);
            Assert.Equal(2, D.tessellation);
        }

        [Fact]
        public void AppliedDisplayRevertsWhenTheCountdownRunsOut()
        {
            Open();
            // Apply stays disabled while the chosen resolution and mode match what is already in
            // effect.
            Assert.False(menu.applyDisplayButton.interactable);
            Pick(0, 3);
            Assert.True(menu.applyDisplayButton.interactable);
            // Choosing an option only stages it; the window size changes on Apply.
            Assert.Equal(1280, Screen.width);

            Click(600, Row(1));
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            Assert.True(menu.confirmDialog.activeSelf);
            Assert.False(menu.applyDisplayButton.interactable);
            Assert.Equal("Оставить эти настройки экрана? Возврат через 10 с", menu.confirmText.text);
            // After four seconds of play the countdown text reads 6, that is 10 − 4.
            Host.Play(4f, 0.25f);
            Assert.EndsWith("через 6 с", menu.confirmText.text);

            // When the remaining time runs out the dialog closes and the previous size, mode,
            // settings and saved prefs all come back, with the screen still open.
            Host.Play(6f, 0.25f);
            Assert.False(menu.confirmDialog.activeSelf);
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal((1280, 720), (D.resolutionWidth, D.resolutionHeight));
            Assert.Contains("\"resolutionWidth\":1280,\"resolutionHeight\":720", PlayerPrefs.GetString(GameSettings.PrefsKey));
            Assert.Equal("1280 × 720", menu.resolutionDropdown.captionText.text);
            Assert.True(SettingsMenuUI.IsOpen);
        }

        [Fact]
        public void KeepSavesEscRevertsAndWithoutADialogApplySavesAtOnce()
        {
            // A saved size the monitor does not offer shows as the closest by pixel count.
            PlayerPrefs.SetString(GameSettings.PrefsKey, "{\"resolutionWidth\":1000,\"resolutionHeight\":700,\"displayMode\":2}");
            Open();
            Assert.Equal("1024 × 768", menu.resolutionDropdown.captionText.text);
            Assert.False(menu.applyDisplayButton.interactable);

            Pick(0, 3);
            Click(600, Row(1));
            // Keep closes the dialog and saves the applied size to prefs.
            Click(840, 220); // Keep
            Assert.False(menu.confirmDialog.activeSelf);
            Assert.Contains("\"resolutionWidth\":1600", PlayerPrefs.GetString(GameSettings.PrefsKey));

            Pick(0, 4);
            Click(600, Row(1));
            Assert.Equal(1920, Screen.width);
            // Esc with the dialog open reverts to the last kept size, 1600×900, and is used up by
            // that, so the screen stays open.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            Assert.True(SettingsMenuUI.IsOpen); // the same Esc does not close the screen
            Host.Frame();
            Pick(0, 4);
            Click(600, Row(1));
            // Revert does the same as Esc, restoring 1600×900 and closing the dialog.
            Click(960, 220); // Revert
            Assert.Equal((1600, 900, false), (Screen.width, Screen.height, menu.confirmDialog.activeSelf));

            // With no dialog assigned, Apply takes effect and saves at once, with no countdown.
            menu.confirmDialog = null;
            Pick(1, 0);
            Click(600, Row(1));
            // Mode option 0 maps to exclusive fullscreen and is saved as displayMode 0.
            Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
            Assert.Contains("\"displayMode\":0", PlayerPrefs.GetString(GameSettings.PrefsKey));
        }

        [Fact]
        public void HoveringASettingShowsItsHint()
        {
            Open();
            // The default title shows as soon as the screen opens, before anything is hovered.
            Assert.Equal("Подсказка", menu.hintTitle.text);
            Hover(X, Row(3));
            Assert.Equal("Вертикальная синхронизация (VSync)", menu.hintTitle.text);
            Assert.StartsWith("Согласует частоту кадров", menu.hintBody.text);
            // Hovering a spot with no control brings back the default title and body.
            Hover(640, 150);
            Assert.Equal("Подсказка", menu.hintTitle.text);
            Assert.Equal("Наведите курсор на настройку, чтобы узнать, что она делает.", menu.hintBody.text);

            // The language is changed on the data directly, and the next hover already produces
            // English hint text.
            D.language = (int)GameLanguage.English;
            Hover(X, Row(2));
            Assert.Equal("Graphics quality", menu.hintTitle.text);

            // Without a title field the title goes bold at the top of the body.
            menu.hintTitle = null;
            Hover(X, Row(3));
            Assert.StartsWith("<b>Vertical sync (VSync)</b>\n\nMatches the frame rate", menu.hintBody.text);
        }

        [Fact]
        public void InterfaceSoundsFollowTheSettingsAndTheLibrary()
        {
            Open();
            D.uiClickSound = 2;
            // Drains sounds from opening and earlier actions so the next check starts empty.
            Sounds();
            // Hovering tab 1 plays the hover sound; clicking it plays the click sound chosen
            // above, soft at 0.60.
            Hover(400, 680);
            Assert.Equal(new[] { "[AudioSource] play click volume 0.80" }, Sounds());
            Click(400, 680);
            Assert.Equal(new[] { "[AudioSource] play soft volume 0.60" }, Sounds());

            // The sound dropdowns list the library, and a choice is previewed.
            Assert.Equal(new[] { "Нет", "Щелчок", "Мягкий", "Тик" }, menu.uiHoverSoundDropdown.options.Select(o => o.text));
            // Choosing option 3 for hover previews it at once, and that sound then plays on
            // hovering the master slider.
            Pick(4, 3);
            Assert.Equal(3, D.uiHoverSound);
            Assert.Contains("[AudioSource] play tick volume 0.50", Sounds());
            Hover(X, Row(0));
            Assert.Equal(new[] { "[AudioSource] play tick volume 0.50" }, Sounds());
            // Pressing the slider plays the slider sound, which here is click at 0.80.
            Host.MouseDown();
            Host.Frame();
            Host.MouseUp();
            Assert.Equal(new[] { "[AudioSource] play click volume 0.80" }, Sounds()); // the slider sound

            // Without the mixer's SFX group the effects volume scales them.
            GameSettings.Instance.mixer = null;
            D.sfxVolume = 0.5f;
            Hover(X, Row(1));
            Assert.Equal(new[] { "[AudioSource] play tick volume 0.25" }, Sounds());

            // Option 0 is silence, and a locked cursor gives none.
            D.uiHoverSound = 0;
            Hover(X, Row(2));
            Assert.Empty(Sounds());
            D.uiHoverSound = 1;
            // A locked cursor suppresses interface sounds even for a click on a control.
            Cursor.lockState = CursorLockMode.Locked;
            Click(X, Row(3));
            Assert.Empty(Sounds());
        }
    }
}
