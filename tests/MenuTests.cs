// Menu issue: hover effects, tabs, slider colour, sound waves, UI sounds, link popup, music ducking,
// pause and scene loading (M1–M9), driven by the pointer through the event system and by keys.
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// UI tests place elements by screen position and drive them through the host's mouse, the
    /// event system and key presses, then check transforms, colours, alphas and log lines.
    /// </summary>
    public class MenuTests : EngineTest
    {
        /// <summary>
        /// The event system and the standalone input module turn the host's mouse into pointer
        /// events for the UI.
        /// </summary>
        static void Events() => new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

        /// <summary>
        /// By default the pointer is moved and held for one frame at 60 fps.
        /// </summary>
        static void Point(float x, float y, float seconds = 1f / 60f)
        {
            Host.SetMousePosition(x, y);
            Host.Play(seconds);
        }

        /// <summary>
        /// Each button is a 160 × 50 image. The click handler is optional.
        /// </summary>
        static Button Btn(string name, float x, float y, UnityAction onClick = null, Transform parent = null)
        {
            var b = Ui<Image>(name, x, y, 160, 50, parent).gameObject.AddComponent<Button>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// Three 10 × 40 images, 20 px apart, each with a CanvasGroup that starts at the given
        /// alpha.
        /// </summary>
        static CanvasGroup[] Waves(string name, float x, float alpha)
            => Enumerable.Range(0, 3).Select(i =>
            {
                var cg = Ui<Image>(name + i, x + i * 20, 600, 10, 40).gameObject.AddComponent<CanvasGroup>();
                cg.alpha = alpha;
                return cg;
            }).ToArray();

        /// <summary>
        /// Counts exact matches, so lines at another volume or with another clip are not counted.
        /// </summary>
        int Count(string line) => Log.Count(l => l == line);

        [Fact]
        public void HoverScalesSlidesAndSpinsOnce()
        {
            Image row = null, arrow = null, icon = null;
            Scene(() =>
            {
                Events();
                row = Ui<Image>("Row", 300, 360, 200, 50);
                row.gameObject.AddComponent<HoverScale>();
                arrow = Ui<Image>("Arrow", 640, 360, 60, 60);
                arrow.gameObject.AddComponent<SlideOnHover>().targetToSlide = arrow.rectTransform;
                var spin = Ui<Image>("Spin", 1000, 360, 80, 80);
                // The icon ignores raycasts, so the pointer's enter and exit events reach its
                // parent, which spins it.
                icon = Ui<Image>("Icon", 1000, 360, 40, 40, spin.transform);
                icon.raycastTarget = false;
                spin.gameObject.AddComponent<RotateOnHover>().targetToRotate = icon.transform;
            });
            // After a second of hover the row scales to 1.05. Moving to the arrow restores the row
            // to 1 and slides the arrow 10 px left.
            Point(300, 360, 1f);
            Assert.Equal(1.05f, row.transform.localScale.x, 3);
            Point(640, 360, 1f);
            Assert.Equal(1f, row.transform.localScale.x, 3);
            Assert.Equal(-10f, arrow.rectTransform.anchoredPosition.x, 2);

            // At 0.2 s into a spin the icon is between 120° and 240°.
            Point(1000, 360, 0.2f);
            Assert.InRange(icon.transform.eulerAngles.z, 120f, 240f);
            Point(10, 10);
            Point(1000, 360); // hovering again mid-spin starts no second spin
            // After about 0.45 s the spin has ended at a full turn. The arrow is back at 0 since
            // the pointer left it.
            Host.Play(0.25f);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, icon.transform.eulerAngles.z), 2);
            Assert.Equal(0f, arrow.rectTransform.anchoredPosition.x, 0.1f);

            Point(10, 10);
            Point(1000, 360, 0.2f); // closed mid-spin: the icon is set back and spins on the next hover
            var spin = icon.transform.parent.gameObject;
            // Disabling the parent mid-spin puts the icon back at 0 at once.
            spin.SetActive(false);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, icon.transform.eulerAngles.z), 2);
            spin.SetActive(true);
            Point(10, 10);
            Point(1000, 360, 0.2f);
            Assert.InRange(icon.transform.eulerAngles.z, 120f, 240f);
        }

        (ButtonHeightExpander a, ButtonHeightExpander b, GameObject pa, GameObject pb) Tabs()
        {
            // Two tabs share one manager. Each opens a hidden panel and moves between 50 and 300
            // px in height.
            ButtonHeightExpander a = null, b = null;
            GameObject pa = null, pb = null;
            Scene(() =>
            {
                Events();
                var manager = new GameObject("Tabs").AddComponent<TabGroupManager>();
                ButtonHeightExpander Tab(string name, float x, out GameObject panel)
                {
                    var tab = Btn(name, x, 300).gameObject.AddComponent<ButtonHeightExpander>();
                    panel = new GameObject(name + " Panel");
                    panel.SetActive(false);
                    tab.targetObjectToCheck = panel;
                    tab.manager = manager;
                    tab.collapsedHeight = 50f;
                    tab.expandedHeight = 300f;
                    manager.tabs.Add(tab);
                    return tab;
                }
                a = Tab("TabA", 400, out pa);
                b = Tab("TabB", 900, out pb);
            });
            // One frame lets the tabs initialise before their heights are read.
            Host.Frame();
            return (a, b, pa, pb);
        }

        /// <summary>
        /// targetImage is not assigned in Tab, so the component must set it itself by the first
        /// frame.
        /// </summary>
        static float Height(ButtonHeightExpander tab) => tab.targetImage.rectTransform.sizeDelta.y;

        [Fact]
        public void ClickedTabOpensClosesTheOtherAndStaysExpanded()
        {
            var (a, b, pa, pb) = Tabs();
            Assert.Equal(50f, Height(a));
            // After a click and a second away, A's panel is open and A stays at 300 px without
            // hover.
            ClickAt(400, 300);
            Point(10, 10, 1f);
            Assert.True(pa.activeSelf);
            Assert.Equal(300f, Height(a), 1);

            // Clicking B closes A's panel and collapses A while B expands.
            ClickAt(900, 300);
            Point(10, 10, 1f);
            Assert.False(pa.activeSelf);
            Assert.True(pb.activeSelf);
            Assert.Equal(50f, Height(a), 1);
            Assert.Equal(300f, Height(b), 1);
        }

        [Fact]
        public void SecondClickClosesTheTabAndHoverExpandsOnlyWhileHovered()
        {
            var (a, b, pa, pb) = Tabs();
            // The first click opens B and the second closes it again.
            ClickAt(900, 300);
            ClickAt(900, 300);
            Point(10, 10, 1f);
            Assert.False(pb.activeSelf);
            Assert.Equal(50f, Height(b), 1);

            // Hover alone expands A without opening its panel, and leaving collapses it.
            Point(400, 300, 1f);
            Assert.Equal(300f, Height(a), 1);
            Assert.False(pa.activeSelf);
            Point(10, 10, 1f);
            Assert.Equal(50f, Height(a), 1);
        }

        [Fact]
        public void SliderFillColourFollowsTheNormalizedValue()
        {
            Image fill = null;
            Scene(() =>
            {
                Events();
                var slider = Ui<Image>("Volume", 640, 200, 400, 20).gameObject.AddComponent<Slider>();
                // The slider spans x 440 to 840, so a click at 740 sits 300/400 = 0.75 along the
                // range 0..10.
                slider.maxValue = 10f;
                fill = Ui<Image>("Fill", 460, 200, 40, 20, slider.transform);
                slider.fillRect = fill.rectTransform;
                slider.gameObject.AddComponent<SliderFillColor>();
            });
            Host.Play(2f);
            // At value 0 the fill is grey, checked after 2 s.
            Assert.True(fill.color == new Color(0.5f, 0.5f, 0.5f));
            ClickAt(740, 200); // three quarters along
            Host.Play(2f);
            Assert.True(fill.color == new Color(0.875f, 0.6875f, 0.275f));
        }

        [Fact]
        public void WavesFadeInTurnAlwaysOrWhileHovered()
        {
            CanvasGroup[] always = null, hover = null;
            Scene(() =>
            {
                Events();
                // These waves start hidden and fade in one after another without hover. At 0.2 s
                // the first is ahead of the second and the third has not started.
                always = Waves("Always", 100, 0f);
                new GameObject("Anim").AddComponent<SoundWaveAnim>().soundWaves = always;
                // The hover waves start at full alpha and do not change until the speaker is
                // hovered.
                hover = Waves("Hover", 600, 1f);
                Ui<Image>("Speaker", 640, 360, 100, 100).gameObject.AddComponent<SoundWaveAnimator>().soundWaves = hover;
            });
            Host.Play(0.2f);
            Assert.True(always[0].alpha > always[1].alpha && always[1].alpha > 0f && always[2].alpha == 0f);
            Assert.All(hover, w => Assert.Equal(1f, w.alpha));

            Point(640, 360, 0.2f);
            // Hovering restarts the round from a fade: the first two are fading and the third is
            // still at 1 until its turn, within the next 0.3 s.
            Assert.True(hover[0].alpha > hover[1].alpha && hover[1].alpha < 1f && hover[2].alpha == 1f);
            Host.Play(0.3f);
            Assert.True(hover[2].alpha < 1f);
        }

        [Fact]
        public void LeavingTheSpeakerResetsAndStopsTheWaves()
        {
            CanvasGroup[] hover = null;
            Scene(() =>
            {
                Events();
                hover = Waves("Hover", 600, 0f);
                Ui<Image>("Speaker", 640, 360, 100, 100).gameObject.AddComponent<SoundWaveAnimator>().soundWaves = hover;
            });
            Point(640, 360, 0.2f); // the third wave has not started yet
            // Leaving mid-round sets every wave back to full alpha.
            Point(10, 10, 0.5f);
            for (int i = 0; i < 90; i++) // all shown, and no new round starts
            {
                Assert.All(hover, w => Assert.Equal(1f, w.alpha));
                Host.Frame();
            }
        }

        [Fact]
        public void ButtonSoundsOnHoverAndPressSliderSoundOnEachChange()
        {
            var tick = Resources.Load<AudioClip>("UISounds/tick");
            var soft = Resources.Load<AudioClip>("UISounds/soft");
            Scene(() =>
            {
                Events();
                var sound = Btn("Play", 640, 500).gameObject.AddComponent<UIButtonSound>();
                sound.hoverSound = tick;
                sound.clickSound = soft;
                var slider = Ui<Image>("Music", 640, 200, 400, 20).gameObject.AddComponent<Slider>();
                slider.gameObject.AddComponent<UISliderSound>().sliderSound = soft;
                // This AudioSource plays the slider sound, as the 0.50 volume in its log lines
                // shows.
                slider.GetComponent<AudioSource>().volume = 0.5f;
            });
            // Entering the button plays the tick once. Pressing plays the soft clip once.
            Point(640, 500);
            Assert.Equal(1, Count("[AudioSource] play tick volume 1.00"));
            Assert.Equal(0, Count("[AudioSource] play soft volume 1.00"));
            Host.MouseDown();
            Host.Frame();
            Assert.Equal(1, Count("[AudioSource] play soft volume 1.00"));
            Host.MouseUp();
            // Staying on the button for 0.2 s does not replay the hover sound.
            Point(640, 500, 0.2f);
            Assert.Equal(1, Count("[AudioSource] play tick volume 1.00"));
            Assert.Equal(1, Count("[AudioSource] play soft volume 1.00"));

            // Pressing at 540 jumps the value and plays one sound. Dragging to 740 plays a second;
            // the repeat at 740 plays none.
            Point(540, 200);
            Host.MouseDown();
            Host.Frame();
            Assert.Equal(1, Count("[AudioSource] play soft volume 0.50"));
            Point(740, 200);
            Point(740, 200); // no change, no sound
            Host.MouseUp();
            Host.Frame();
            Assert.Equal(2, Count("[AudioSource] play soft volume 0.50"));
        }

        (SocialLinkButton link, GameObject panel) LinkScene()
        {
            // The link button calls ShowConfirmation. The popup is hidden after the first frame
            // and shown by the click.
            SocialLinkButton link = null;
            GameObject panel = null;
            Scene(() =>
            {
                Events();
                link = new GameObject("Link").AddComponent<SocialLinkButton>();
                link.targetURL = "https://example.org/jam";
                Btn("Github", 100, 600, link.ShowConfirmation);
                panel = Ui<Image>("Popup", 640, 360, 500, 300).gameObject;
                link.confirmationPanel = panel;
                link.warningText = Ui<TextMeshProUGUI>("Warning", 640, 420, 480, 100, panel.transform);
                link.confirmButton = Btn("Open", 540, 260, null, panel.transform);
                link.cancelButton = Btn("Back", 740, 260, null, panel.transform);
            });
            Host.Frame();
            Assert.False(panel.activeSelf);
            ClickAt(100, 600);
            Assert.True(panel.activeSelf);
            return (link, panel);
        }

        [Fact]
        public void LinkPopupShowsTheUrlAndConfirmOpensIt()
        {
            var (link, panel) = LinkScene();
            Assert.Contains("<b>https://example.org/jam</b>", link.warningText.text);
            // Confirming hides the popup and logs exactly one OpenURL with the target.
            ClickAt(540, 260);
            Assert.False(panel.activeSelf);
            Assert.Equal(1, Count("[Application] OpenURL https://example.org/jam"));
        }

        [Fact]
        public void CancelOrAnEmptyUrlOnlyClosesThePopup()
        {
            var (link, panel) = LinkScene();
            // Cancel only closes the popup.
            ClickAt(740, 260);
            Assert.False(panel.activeSelf);

            // With an empty target, confirm closes the popup and nothing is opened.
            link.targetURL = "";
            ClickAt(100, 600);
            Assert.True(panel.activeSelf);
            ClickAt(540, 260);
            Assert.False(panel.activeSelf);
            Assert.DoesNotContain(Log, l => l.StartsWith("[Application] OpenURL"));
        }

        [Fact]
        public void MusicDucksWhileTheSettingsMenuIsOpen()
        {
            AudioSource music = null;
            Scene(() =>
            {
                Events();
                var menu = Ui<Image>("Settings", 640, 360, 600, 400).gameObject;
                Btn("Back", 640, 200, () => menu.SetActive(false), menu.transform);
                menu.SetActive(false);
                Btn("Open", 100, 650, () => menu.SetActive(true));
                music = new GameObject("Music").AddComponent<AudioSource>();
                music.volume = 0.8f;
                // In Both mode, while the menu is open, the volume drops from 0.8 to 0.1 and the
                // pitch to 0.5. Both return when the menu closes.
                var duck = music.gameObject.AddComponent<SmoothAudioController>();
                duck.effectMode = SmoothAudioController.EffectMode.Both;
                duck.mutedVolume = 0.1f;
                duck.settingsMenu = menu;
            });
            ClickAt(100, 650);
            Time.timeScale = 0f; // unscaled: it fades while the game is paused too
            Host.Play(4f);
            Assert.Equal(0.1f, music.volume, 2);
            Assert.Equal(0.5f, music.pitch, 2);

            // Back hides the menu, and four seconds restore volume 0.8 and pitch 1.
            ClickAt(640, 200);
            Host.Play(4f);
            Assert.Equal(0.8f, music.volume, 2);
            Assert.Equal(1f, music.pitch, 2);
        }

        [Fact]
        public void EscapeTogglesPauseAndDisablingUnpauses()
        {
            PauseMenu pause = null;
            GameObject menu = null;
            Rigidbody crate = null;
            JamSettings.SettingsMenuUI settings = null;
            Scene(() =>
            {
                menu = new GameObject("PauseMenu");
                pause = new GameObject("Managers").AddComponent<PauseMenu>();
                // Set writes the non-public pauseMenuObject field by name.
                Set(pause, "pauseMenuObject", menu);
                // The crate falls from 10 m, so frozen physics shows as an unchanged height.
                crate = Box("Crate", new Vector3(0f, 10f, 0f), Vector3.one).gameObject.AddComponent<Rigidbody>();
                settings = Obj("Settings").AddComponent<JamSettings.SettingsMenuUI>();
                settings.root = Obj("Root", default, settings.transform);
                settings.root.SetActive(false);
            });
            Host.Frame();
            Assert.False(menu.activeSelf);

            // Escape pauses: time scale 0, menu shown, cursor freed, crate and Time.time frozen.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            float y = crate.position.y, t = Time.time;
            Host.Play(0.5f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(menu.activeSelf);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            Assert.Equal(y, crate.position.y);
            Assert.Equal(t, Time.time);

            // The settings screen opened over the pause menu takes the Esc that closes it.
            settings.Open();
            Host.Frame();
            // A single Esc closes only the settings screen, and the pause stays.
            Tap(KeyCode.Escape);
            Assert.False(JamSettings.SettingsMenuUI.IsOpen);
            Assert.Equal((0f, true, CursorLockMode.None), (Time.timeScale, menu.activeSelf, Cursor.lockState));

            // The next Esc resumes. Half a second of gravity drops the crate about 1.2 m, more
            // than the 0.5 m checked.
            Host.Press(KeyCode.Escape);
            Host.Play(0.5f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(menu.activeSelf);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.True(crate.position.y < y - 0.5f);

            // After pausing again, disabling the component restores time scale 1 but leaves the
            // cursor free.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            pause.enabled = false;
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        }

        [Fact]
        public void SceneLoaderLoadsByIndexNameNextAndReload()
        {
            int loads = 0;
            // Every scene gets the same loader and buttons.
            void Build()
            {
                Events();
                var loader = new GameObject("Loader").AddComponent<SceneLoader>();
                Btn("Next", 100, 600, loader.LoadNextScene);
                Btn("Level2", 300, 600, () => loader.LoadSceneByName("Level2"));
                Btn("Menu", 500, 600, () => loader.LoadSceneByIndex(0));
                Btn("Reload", 700, 600, loader.ReloadCurrentScene);
            }
            // Registration order sets the build indices Menu 0, Level1 1 and Level2 2. Boot starts
            // on Menu.
            Host.RegisterScene("Menu", Build);
            Host.RegisterScene("Level1", Build);
            Host.RegisterScene("Level2", Build);
            Host.Boot();
            // Subscribing after Boot leaves the first load out. The five clicks that follow each
            // load a scene, giving 5.
            SceneManager.sceneLoaded += (s, m) => loads++;
            string Active() => SceneManager.GetActiveScene().name + " " + SceneManager.GetActiveScene().buildIndex;

            ClickAt(100, 600);
            Assert.Equal("Level1 1", Active());
            ClickAt(300, 600);
            Assert.Equal("Level2 2", Active());
            var before = Object.FindFirstObjectByType<SceneLoader>();
            // Reload builds the scene afresh: the old loader is destroyed and exactly one remains.
            ClickAt(700, 600);
            Assert.Equal("Level2 2", Active());
            Assert.True(before == null);
            Assert.Single(Object.FindObjectsByType<SceneLoader>(FindObjectsSortMode.None));
            ClickAt(100, 600); // after the last scene comes the first
            Assert.Equal("Menu 0", Active());
            // Loading index 0 from Menu loads Menu again and still counts as a load.
            ClickAt(500, 600);
            Assert.Equal("Menu 0", Active());
            Assert.Equal(5, loads);
        }
    }
}
