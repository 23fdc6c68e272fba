// Settings issue: GameSettings load/save/apply (S1, S2) and the listeners of GameSettings.Applied
// (S6 FPSSettingsBridge, S7 HDRPGraphicsExtras, S8 TessellationSwitcher, S9 PerformanceLogger,
// S11 TMPLocalized).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using JamSettings;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Each case boots a one-scene game through Scene and Host.Frame, then reads
    /// GameSettings.Current and the engine state it was applied to; EngineTest resets the host
    /// before and after every case.
    /// </summary>
    public class SettingsTests : EngineTest
    {
        /// <summary>
        /// Shorthand for the live settings. The sanitize case reads it right after destroying the
        /// GameSettings object and saving new JSON, and expects values taken from that new save.
        /// </summary>
        static SettingsData D => GameSettings.Current;
        /// <summary>
        /// The file the host keeps PlayerPrefs in. Its root is a JSON object whose PrefsKey
        /// property holds the settings as a JSON string.
        /// </summary>
        static string PrefsFile => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        /// <summary>
        /// Plants a save under PrefsKey before boot, as a previous run would have left it.
        /// </summary>
        static void SaveJson(string json) => PlayerPrefs.SetString(GameSettings.PrefsKey, json);

        /// <summary>
        /// Reads an exposed mixer parameter in decibels, and fails the case if the mixer has no
        /// such parameter.
        /// </summary>
        static float Db(string parameter)
        {
            Assert.True(GameSettings.Instance.mixer.GetFloat(parameter, out float db));
            return db;
        }

        [Fact]
        public void SettingsSurviveARestartThroughThePrefsFile()
        {
            Scene(() => { });
            Host.Frame();
            // First run: the window's mode and size.
            Assert.Equal((1280, 720, (int)DisplayMode.Windowed), (D.resolutionWidth, D.resolutionHeight, D.displayMode));
            D.musicVolume = 0.25f;
            Application.Quit(); // OnApplicationQuit saves

            string prefs = File.ReadAllText(PrefsFile);
            // The settings are stored as a string inside the prefs JSON, so the outer document is
            // parsed and the inner string is searched as plain text.
            string saved = JsonDocument.Parse(prefs).RootElement.GetProperty(GameSettings.PrefsKey).GetString();
            Assert.Contains("\"musicVolume\":0.25", saved);

            // The next run starts in another window but reads the save from disk and applies it.
            Host.Reset();
            // Puts the captured file back after the reset, so the second boot reads the first
            // run's save.
            File.WriteAllText(PrefsFile, prefs);
            // Changes the window's size and mode, so the last assertion passes only if the saved
            // 1280x720 windowed mode is applied over them.
            Screen.SetResolution(800, 600, FullScreenMode.ExclusiveFullScreen);
            Scene(() => { });
            Host.Frame();
            Assert.Equal(0.25f, D.musicVolume);
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        }

        [Fact]
        public void LoadSanitizesKeepsMissingDefaultsAndFallsBackOnACorruptSave()
        {
            // Every value here is out of range or not allowed. Volumes 1.5, -1, 2 and -0.5 clamp
            // to 1, 0, 1 and 0. Sensitivity 9 drops to 6, FOV 20 rises to 50 and subtitle scale 3
            // drops to 1.5. Language 7 becomes 1 and tessellation 9 becomes 2. The fps cap of 75
            // falls back to 0, while a cap of 60 is kept in the apply case.
            SaveJson("{\"masterVolume\":1.5,\"musicVolume\":-1,\"sfxVolume\":2,\"voiceVolume\":-0.5," +
                     "\"uiHoverSound\":-3,\"uiClickSound\":-1,\"uiSliderSound\":-2,\"mouseSensitivity\":9,\"fov\":20," +
                     "\"subtitleScale\":3,\"displayMode\":-3,\"language\":7,\"antiAliasing\":-1,\"tessellation\":9," +
                     "\"fpsCap\":75,\"qualityLevel\":12,\"invertY\":true}");
            // Set before boot; the saved quality level 12 ends up as this level, 3.
            QualitySettings.SetQualityLevel(3);
            Scene(() => { });
            Host.Frame();
            var d = D;
            Assert.Equal(new[] { 1f, 0f, 1f, 0f }, new[] { d.masterVolume, d.musicVolume, d.sfxVolume, d.voiceVolume });
            Assert.Equal(new[] { 0, 0, 0 }, new[] { d.uiHoverSound, d.uiClickSound, d.uiSliderSound });
            Assert.Equal((6f, 50f, 1.5f), (d.mouseSensitivity, d.fov, d.subtitleScale));
            Assert.Equal((0, 1, 0, 2, 0, 3), (d.displayMode, d.language, d.antiAliasing, d.tessellation, d.fpsCap, d.qualityLevel));
            // Fields the save lacks keep their defaults; a save never takes the window's size, so only the mode is applied.
            Assert.True(d.invertY && d.vSync && d.subtitles);
            Assert.Equal((0, 0), (d.resolutionWidth, d.resolutionHeight));
            // Display mode 0 stands for exclusive full screen, the same mapping the apply case
            // checks at 1600x900.
            Assert.Equal((1280, FullScreenMode.ExclusiveFullScreen), (Screen.width, Screen.fullScreenMode));

            // Zero sensitivity and FOV ("leave alone") pass unchanged.
            Object.DestroyImmediate(GameSettings.Instance.gameObject);
            SaveJson("{\"mouseSensitivity\":0,\"fov\":0}");
            // Read straight after the save, with no Scene call or frame in between.
            Assert.Equal((0f, 0f), (D.mouseSensitivity, D.fov));

            // A corrupt save: a warning and the defaults, with the window's mode and size as on a first run.
            Object.DestroyImmediate(GameSettings.Instance.gameObject);
            SaveJson("{corrupt");
            Assert.Equal(0.8f, D.musicVolume);
            // Display mode 0 is exclusive full screen, as elsewhere in this case.
            Assert.Equal((1280, 720, 0), (D.resolutionWidth, D.resolutionHeight, D.displayMode));
            Assert.Contains(Log, l => l.StartsWith("[GameSettings] Не удалось прочитать сохранённые настройки"));
        }

        [Fact]
        public void ApplyDrivesQualityFrameRateDisplayAndVolumes()
        {
            // A save with only a few fields set; all other fields keep their defaults, such as SFX
            // volume 1.
            SaveJson("{\"qualityLevel\":2,\"vSync\":false,\"fpsCap\":60,\"resolutionWidth\":1600,\"resolutionHeight\":900," +
                     "\"displayMode\":0,\"masterVolume\":0.5,\"musicVolume\":0,\"language\":1}");
            // Records the order in which the two static events fire. The handlers are removed in
            // finally because statics outlive the case.
            var events = new List<string>();
            System.Action<GameLanguage> onLanguage = l => events.Add("language " + l);
            System.Action onApplied = () => events.Add("applied");
            GameSettings.LanguageChanged += onLanguage;
            GameSettings.Applied += onApplied;
            try
            {
                Scene(() => { });
                Host.Frame();
                Assert.Equal((2, 0, 60), (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount, Application.targetFrameRate));
                Assert.Equal((1600, 900, FullScreenMode.ExclusiveFullScreen), (Screen.width, Screen.height, Screen.fullScreenMode));
                // A volume of 0.5 gives about -6.02 dB, which is 20·log10(0.5), checked to two
                // decimals.
                Assert.Equal(-6.02f, Db("MasterVolume"), 2);
                // Zero volume is pinned to -80 dB rather than minus infinity.
                Assert.Equal(-80f, Db("MusicVolume"));
                Assert.Equal(0f, Db("SFXVolume"));
                Assert.Equal(1f, AudioListener.volume); // the master volume is in the mixer
                Assert.Equal(new[] { "applied" }, events); // the loaded language is no change

                // The frame cap holds only without vSync.
                D.vSync = true;
                // Unity's target frame rate of -1 means the platform default, so the cap of 60 is
                // dropped once the vSync count is 1.
                GameSettings.Instance.ApplyQualityAndFrameRate();
                Assert.Equal((1, -1), (QualitySettings.vSyncCount, Application.targetFrameRate));

                // Without a mixer the listener's volume carries the master volume.
                GameSettings.Instance.mixer = null;
                // Called on its own, without NotifyChanged, so only the audio path is applied
                // again.
                GameSettings.Instance.ApplyAudio();
                Assert.Equal(0.5f, AudioListener.volume);

                // LanguageChanged comes before Applied and only on a real change.
                events.Clear();
                // Language 0 prints as Russian in the event. The first notify therefore sees a
                // change from the loaded 1, and the second sees none.
                D.language = 0;
                GameSettings.Instance.NotifyChanged();
                GameSettings.Instance.NotifyChanged();
                Assert.Equal(new[] { "language Russian", "applied", "applied" }, events);
            }
            finally
            {
                GameSettings.LanguageChanged -= onLanguage;
                GameSettings.Applied -= onApplied;
            }
        }

        [Fact]
        public void ResetGroupRestoresOnlyItsGroupAndSaves()
        {
            QualitySettings.SetQualityLevel(3); // the project's own start level
            Scene(() => { });
            Host.Frame();
            var gs = GameSettings.Instance;
            var d = D;
            // Every field of all four groups is moved off its default and applied. Each ResetGroup
            // call can then be checked both for what it restores and for what it leaves alone.
            d.qualityLevel = 1; d.vSync = false; d.fpsCap = 30; d.antiAliasing = 0; d.tessellation = 2; d.displayMode = 0;
            d.masterVolume = 0.1f; d.musicVolume = 0.2f; d.sfxVolume = 0.3f; d.voiceVolume = 0.4f; d.uiHoverSound = 0; d.uiClickSound = 3; d.uiSliderSound = 2;
            d.mouseSensitivity = 4f; d.invertY = true; d.fov = 100f;
            d.language = 1; d.subtitles = false; d.subtitleScale = 1.25f;
            gs.ApplyAll();

            // Graphics defaults are 1920x1080, display mode 1 (full-screen window), quality 3,
            // vSync on, no cap, anti-aliasing 2 and no tessellation. The reset also applies them
            // to the screen and quality settings and writes the save.
            gs.ResetGroup(SettingsGroup.Graphics);
            Assert.Equal((1920, 1080, 1, 3, true, 0, 2, 0), (d.resolutionWidth, d.resolutionHeight, d.displayMode, d.qualityLevel, d.vSync, d.fpsCap, d.antiAliasing, d.tessellation));
            Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow, 3, 1), (Screen.width, Screen.height, Screen.fullScreenMode, QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount));
            Assert.Equal(0.1f, d.masterVolume);
            Assert.Contains("\"resolutionWidth\":1920", PlayerPrefs.GetString(GameSettings.PrefsKey));

            gs.ResetGroup(SettingsGroup.Audio);
            Assert.Equal(new[] { 1f, 0.8f, 1f, 1f }, new[] { d.masterVolume, d.musicVolume, d.sfxVolume, d.voiceVolume });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { d.uiHoverSound, d.uiClickSound, d.uiSliderSound });
            // The default music volume of 0.8 gives 20·log10(0.8) ≈ -1.94 dB, showing that the
            // audio reset reaches the mixer too.
            Assert.Equal(-1.94f, Db("MusicVolume"), 2);
            // Sensitivity belongs to Controls, so the audio reset leaves it at 4.
            Assert.Equal(4f, d.mouseSensitivity);

            gs.ResetGroup(SettingsGroup.Controls);
            // -1 is the unset value for sensitivity and FOV; the bridge case shows such values
            // being filled from the scene.
            Assert.Equal((-1f, false, -1f), (d.mouseSensitivity, d.invertY, d.fov));
            // Language is a Game setting, so the Controls reset leaves it alone.
            Assert.Equal(1, d.language);

            gs.ResetGroup(SettingsGroup.Game);
            Assert.Equal((0, true, 1f), (d.language, d.subtitles, d.subtitleScale));
            // Saved as well, so every group reset is written to prefs at once.
            Assert.Contains("\"language\":0", PlayerPrefs.GetString(GameSettings.PrefsKey));
        }

        [Fact]
        public void ResolutionListDropsDuplicatesAndSmallSizesAddsTheWindowAndSorts()
        {
            // The monitor offers 640x480 .. 1920x1080 (1280x720 and 1920x1080 at two rates);
            // the game starts in a 1000x500 window, below the size limit.
            Screen.SetResolution(1000, 500, FullScreenMode.Windowed);
            Scene(() => { });
            // 640x480 is dropped while 800x600 stays. The two rates of 1280x720 and of 1920x1080
            // collapse to one entry each. The 1000x500 window is added despite the limit, and the
            // list runs by width.
            var expected = new[] { (800, 600), (1000, 500), (1024, 768), (1280, 720), (1600, 900), (1920, 1080) };
            Assert.Equal(expected, GameSettings.Instance.Resolutions.Select(r => (r.x, r.y)));
        }

        [Fact]
        public void BridgeHandsSensitivityInvertAndFovToThePlayer()
        {
            FPSController fps = null;
            Scene(() =>
            {
                Ground();
                fps = Player(Vector3.zero);
                // A scene value that the unset -1 sensitivity will adopt.
                fps.mouseSensitivity = 1.5f;
                Obj("Bridge").AddComponent<FPSSettingsBridge>();
            });
            // A short play lets the bridge start and read the player.
            Host.Play(0.1f);
            // Unset values take the scene's and are written back.
            Assert.Equal((1.5f, 60f), (D.mouseSensitivity, D.fov));

            D.mouseSensitivity = 3f; D.invertY = true; D.fov = 90f;
            // Applied is what makes the bridge push the new values. The field of view is set on
            // the camera found through the player's cameraTransform.
            GameSettings.Instance.NotifyChanged();
            Host.Frame();
            Assert.Equal((3f, true), (fps.mouseSensitivity, fps.invertY));
            Assert.Equal(90f, fps.cameraTransform.GetComponent<Camera>().fieldOfView);
        }

        [Fact]
        public void AntiAliasingReachesEveryCameraOnApplyAndSceneLoad()
        {
            HDAdditionalCameraData first = null, later = null;
            // Each camera gets an HDRP camera data component, whose antialiasing field is what the
            // settings drive.
            static HDAdditionalCameraData Cam() => Obj("Camera").AddComponent<Camera>().gameObject.AddComponent<HDAdditionalCameraData>();
            Scene(() => first = Cam());
            Host.Frame();
            // The default anti-aliasing level 2 maps to SMAA.
            Assert.Equal(HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntiAliasing, first.antialiasing);

            // Levels 0, 1 and 3 map to none, FXAA and TAA, and each takes effect as soon as
            // Applied fires.
            foreach (var (level, mode) in new[] { (0, HDAdditionalCameraData.AntialiasingMode.None), (1, HDAdditionalCameraData.AntialiasingMode.FastApproximateAntialiasing), (3, HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing) })
            {
                D.antiAliasing = level;
                GameSettings.Instance.NotifyChanged();
                Assert.Equal(mode, first.antialiasing);
            }

            // A camera created in a later scene gets the current level 3 when that scene loads,
            // with no further notify.
            Host.RegisterScene("Next", () => later = Cam());
            SceneManager.LoadScene("Next");
            Assert.Equal(HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing, later.antialiasing);
        }

        [Fact]
        public void TessellationSwitchesMaterialsOnlyAtTheTopQuality()
        {
            var standard = new Material(Shader.Find("HDRP/Lit"));
            var tessellated = new Material(Shader.Find("HDRP/LitTessellation"));
            tessellated.SetFloat("_Tessellation_Factor", 1f); // as the game's Shader Graph material asset holds it
            MeshRenderer renderer = null;
            Scene(() =>
            {
                var part = Obj("Part");
                renderer = Obj("Mesh", default, part.transform).AddComponent<MeshRenderer>();
                var sw = part.AddComponent<TessellationSwitcher>();
                sw.standardMaterial = standard;
                sw.tessellatedMaterial = tessellated;
            });
            Host.Frame();
            // The default tessellation 0 keeps the standard material. The switcher sits on the
            // parent and still reaches the renderer on its child.
            Assert.Same(standard, renderer.sharedMaterial);

            // Level 2 puts in place a copy of the tessellated material with factor 12. The shared
            // asset keeps its factor of 1.
            D.tessellation = 2;
            GameSettings.Instance.NotifyChanged();
            Material copy = renderer.sharedMaterial;
            Assert.NotSame(tessellated, copy);
            Assert.Equal(12f, copy.GetFloat("_Tessellation_Factor"));
            Assert.Equal(1f, tessellated.GetFloat("_Tessellation_Factor"));

            // Level 1 reuses that same copy and only lowers its factor to 4.
            D.tessellation = 1;
            GameSettings.Instance.NotifyChanged();
            Assert.Same(copy, renderer.sharedMaterial);
            Assert.Equal(4f, copy.GetFloat("_Tessellation_Factor"));

            D.qualityLevel = 4; // below the top level tessellation is off
            GameSettings.Instance.NotifyChanged();
            Assert.Same(standard, renderer.sharedMaterial);
        }

        [Fact]
        public void PerformanceLogWritesTheHeaderThenSamplesOnUnscaledTime()
        {
            // Takes a sample every 2 s.
            Scene(() => Obj("Perf").AddComponent<PerformanceLogger>().intervalSeconds = 2f);
            // Twenty frames of 0.25 s each, so the game runs at 4 FPS.
            Host.Play(5f, 0.25f);
            // Scaled time stands still from here on. The sample due at 6 s comes only because the
            // interval counts unscaled time.
            Time.timeScale = 0f;
            Host.Play(2f, 0.25f);

            string[] lines = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "performance_log.txt"));
            Assert.Equal("=== DEVICE INFO ===", lines[0]);
            Assert.Contains($"Unity version: {Application.unityVersion}", lines);
            Assert.Contains($"CPU cores: {SystemInfo.processorCount}", lines);
            Assert.Contains($"GPU: {SystemInfo.graphicsDeviceName}", lines);
            // The host's default window and refresh rate.
            Assert.Contains("Screen: 1280x720 @ 60 Hz", lines);
            Assert.Contains("Frame Timing enabled: False", lines);

            // At start, after 2 s and 4 s, and after 6 s while paused.
            var samples = lines.Where(l => l.Contains(" | FPS: ")).ToArray();
            Assert.Equal(4, samples.Length);
            // The second sample. Its FPS of 4.0 is one over the 0.25 s frame, and the CPU and GPU
            // frame times read 0.00 because frame timing is off.
            Assert.Matches(@" \| FPS: 4\.0 \| MainThread: \d+\.\d\d ms \| CPU frame: 0\.00 ms \| GPU frame: 0\.00 ms \| SysMem: ", samples[1]);
            // The last sample ends with the settings in use. FOV and sensitivity print as scene
            // because both are still unset.
            Assert.Contains(" | Texture: 0.0 MB | Settings: Quality=5, VSync=True, FpsCap=0, AA=2, Tess=0, Res=1280x720, Mode=2, FOV=scene, Sens=scene", samples[3]);
        }

        [Fact]
        public void LocalizedTextFollowsTheLanguage()
        {
            TextMeshProUGUI text = null;
            Scene(() =>
            {
                text = Ui<TextMeshProUGUI>("Title", 640, 600, 400, 60);
                var loc = text.gameObject.AddComponent<TMPLocalized>();
                loc.russian = "Настройки";
                loc.english = "Settings";
            });
            Host.Frame();
            // Language 0, Russian, is the default, so the Russian string shows after the first
            // frame.
            Assert.Equal("Настройки", text.text);
            D.language = (int)GameLanguage.English;
            // Only the field is changed, with no NotifyChanged call, and the text still follows
            // within one frame.
            Host.Frame();
            Assert.Equal("Settings", text.text);
        }
    }
}
