// Quest issue: the quest (P2), dialogue (P3), sitting (P4), fear (P5) and sky body (P6).
using System.Reflection;
using JamSettings;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;
using Type = QuestDirector.StepType;

namespace JamGame.Tests
{
    public class QuestTests : EngineTest
    {
        /// <summary>
        /// Follows one quest through all five step kinds in order: Reach, Leave, Interact, Collect
        /// and Notify. It checks the panel text, the outlines and the one-second pause after each
        /// step, and then checks that the game quits and saves once the last step is done.
        /// </summary>
        [Fact]
        public void QuestWalksThroughItsStepsAndQuits()
        {
            // These locals are declared outside the scene lambda so that the assertions can read
            // what the lambda builds.
            QuestDirector quest = null;
            QuestUI ui = null;
            GameObject player = null, outlineA = null, outlineB = null;
            Scene(() =>
            {
                player = Obj("Player");
                ui = QuestUi();
                // The player starts at the origin, so the tower is 10 m away and the panel 20 m
                // away, both straight along z.
                Transform a = Obj("Tower", new Vector3(0f, 0f, 10f)).transform, b = Obj("Panel", new Vector3(0f, 0f, 20f)).transform;
                // Both outlines start hidden; the director is expected to show only the outline of
                // the current step.
                outlineA = Obj("OutlineA", parent: a); outlineA.SetActive(false);
                outlineB = Obj("OutlineB", parent: b); outlineB.SetActive(false);
                // The Leave step reuses the tower with radius 5, so it finishes only once the
                // player is more than 5 m from the tower. The Collect step has no target and needs
                // two AddCollect calls.
                quest = Quest(player.transform, ui,
                    Step(Type.Reach, "Дойти до вышки", a, 2f, outlineA), Step(Type.Leave, "Отойти", a, 5f),
                    Step(Type.Interact, "Осмотреть", b, 2f, outlineB), Step(Type.Collect, "Собрать", count: 2),
                    Step(Type.Notify, "Связь есть"));
            });
            // One frame is enough for the director to put the first step on the panel.
            Host.Frame();
            Assert.Equal("Дойти до вышки", ui.titleText.text);
            Assert.Equal("Дойти до вышки: цель", ui.descriptionText.text);
            // The distance from the origin to the tower at z = 10 is 10 m.
            Assert.Equal("10 м", ui.distanceText.text);
            Assert.True(ui.distanceText.gameObject.activeSelf && outlineA.activeSelf);

            // At z = 8.5 the player is 1.5 m from the tower, inside the 2 m radius, so the Reach
            // step completes on the next frame.
            player.transform.position = new Vector3(0f, 0f, 8.5f);
            Host.Frame();
            Assert.Equal("Этап выполнен!", ui.notificationText.text);
            Assert.True(ui.notificationText.gameObject.activeSelf);
            // The next step appears only after a delay of about one second, which is why 1.1 s is
            // played.
            Host.Play(1.1f);
            Assert.Equal("Отойти", ui.titleText.text);
            // The player at 8.5 is 1.5 m from the tower, and the panel shows "2 м", so the
            // distance is rounded to whole metres.
            Assert.Equal("2 м", ui.distanceText.text);
            // Once its step has passed, the outline of that step is hidden again.
            Assert.False(outlineA.activeSelf);

            player.transform.position = new Vector3(0f, 0f, 4f); // 6 m out of 5
            // At z = 4 the player is 6 m from the tower, past the 5 m radius, so the Leave step
            // ends; 1.1 s later the Interact step is shown.
            Host.Play(1.1f);
            Assert.Equal("Осмотреть", ui.titleText.text);
            Assert.True(outlineB.activeSelf);
            Host.Play(2f);
            // From z = 4 to the panel at z = 20 is 16 m. After these 2 s the completion
            // notification has been hidden again.
            Assert.Equal("16 м", ui.distanceText.text);
            Assert.False(ui.notificationText.gameObject.activeSelf);
            // The Interact step is completed by calling the director directly instead of using an
            // interactor.
            quest.CompleteStep();
            Host.Play(1.1f);
            Assert.Equal("Собрать", ui.titleText.text);
            // A Collect step has no target, so the distance line is hidden, and the outline of the
            // previous step goes out.
            Assert.False(ui.distanceText.gameObject.activeSelf || outlineB.activeSelf);

            quest.AddCollect();
            // Once a step needs more than one item, the description gets a "(got/needed)" counter
            // after it.
            Assert.Equal("Собрать: цель (1/2)", ui.descriptionText.text);
            quest.AddCollect();
            // The second item reaches the required count of 2, and after the delay the Notify step
            // is running.
            Host.Play(1.1f);
            // A Notify step puts its title into the notification line.
            Assert.Equal("Связь есть", ui.notificationText.text);
            Assert.False(Host.HasQuit);
            // The key is deleted first so that the HasKey check below proves the settings were
            // written when the game quit, not earlier.
            PlayerPrefs.DeleteKey(GameSettings.PrefsKey);
            Host.Play(3.2f); // the Notify step passes, the end follows a second later
            Assert.True(Host.HasQuit);
            // At the end of the quest the title is cleared.
            Assert.Equal("", ui.titleText.text);
            Assert.Contains("Игра пройдена! Выход...", Log);
            Assert.True(PlayerPrefs.HasKey(GameSettings.PrefsKey)); // saved on OnApplicationQuit
        }

        /// <summary>
        /// Checks two rules. AddCollect counts only while a Collect step is current, and
        /// CompleteStep is ignored during the pause between steps.
        /// </summary>
        [Fact]
        public void QuestCountsOnlyInCollectAndIgnoresCompletionDuringTheDelay()
        {
            QuestDirector quest = null;
            QuestUI ui = null;
            Scene(() =>
            {
                ui = QuestUi();
                // The Gate is 30 m from the player at the origin, which gives the "30 м" asserted
                // for step C.
                quest = Quest(Obj("Player").transform, ui, Step(Type.Reach, "A"), Step(Type.Collect, "B", count: 2),
                    Step(Type.Notify, "Сядь в кресло"), Step(Type.Reach, "C", Obj("Gate", new Vector3(0f, 0f, 30f)).transform));
            });
            Host.Frame();
            // Step A is a Reach step, so this item is not counted and the description stays
            // without a counter.
            quest.AddCollect();
            Assert.Equal("A: цель", ui.descriptionText.text);
            quest.CompleteStep();
            Host.Frame();
            // This second CompleteStep and the AddCollect that follows fall inside the pause after
            // A. If either had counted, 2.5 s later B would have moved on or would show "(1/2)".
            quest.CompleteStep();
            quest.AddCollect();
            Host.Play(2.5f);
            Assert.Equal("B", ui.titleText.text);
            Assert.Equal("B: цель", ui.descriptionText.text);
            quest.AddCollect();
            // Now that B is current, the same call is counted.
            Assert.Equal("B: цель (1/2)", ui.descriptionText.text);

            // A Notify step completed early: its own timer leaves the next step alone.
            quest.AddCollect();
            // The second item finishes B, and after the pause the Notify step shows its title.
            Host.Play(1.5f);
            Assert.Equal("Сядь в кресло", ui.notificationText.text);
            quest.CompleteStep();
            Host.Play(2.6f);
            // C is shown and the game has not quit, because C is still open.
            Assert.Equal(("C", "30 м"), (ui.titleText.text, ui.distanceText.text));
            Assert.False(Host.HasQuit);
        }

        /// <summary>
        /// Plays a two-line dialogue started by pressing E near an NPC. It checks the typewriter
        /// timing, the pause after punctuation, skipping to the end of a line, walking away and
        /// coming back to resume, and that the last line completes the quest step.
        /// </summary>
        [Fact]
        public void DialogueTypesPausesResumesAndCompletesTheStep()
        {
            GameObject player = null, prompt = null;
            PlayerInteractor interactor = null;
            DialogueUI dlg = null;
            QuestUI ui = null;
            int finished = 0;
            Scene(() =>
            {
                player = Obj("Player");
                interactor = player.AddComponent<PlayerInteractor>();
                prompt = Obj("Prompt");
                interactor.promptRoot = prompt;
                // The interactor writes its "[E] …" prompt into this text and shows or hides
                // promptRoot.
                interactor.promptText = Ui<TextMeshProUGUI>("PromptText", 640, 100, 300, 40);
                dlg = DialogueUi(false);
                // At 24 characters per second one character takes about 0.042 s. The 0.2 s pause
                // after punctuation is checked below.
                dlg.charsPerSecond = 24f;
                dlg.punctuationPause = 0.2f;
                ui = QuestUi();
                // The guide stands 2 m in front of the player, who stays at the origin.
                var npc = Box("Guide", new Vector3(0f, 1f, 2f), new Vector3(0.6f, 2f, 0.6f)).gameObject.AddComponent<DialogueTrigger>();
                // The first line has rich-text tags. It shows 17 characters, "Привет. Как дела?":
                // 7 for "Привет.", then 1, 3, 1, 4 and 1 more.
                npc.lines.Add(new DialogueLine { speaker = "Гид", text = "<b>Привет.</b> Как <color=#f00>дела</color>?" });
                npc.lines.Add(new DialogueLine { speaker = "Игрок", text = "Надо идти." });
                npc.onFinished = new UnityEngine.Events.UnityEvent();
                npc.onFinished.AddListener(() => finished++);
                // The dialogue is the target of the Interact step, so finishing it should complete
                // that step.
                npc.director = Quest(player.transform, ui, Step(Type.Interact, "Поговорить", npc.transform), Step(Type.Reach, "К шлюзу"));
            });
            Host.Frame();
            Assert.True(prompt.activeSelf);
            // The prompt shows the title of the Interact step, "Поговорить".
            Assert.Equal("[E] Поговорить", interactor.promptText.text);

            Tap(KeyCode.E);
            // Opening the dialogue hides the interaction prompt and frees the cursor.
            Assert.True(dlg.root.activeSelf && !prompt.activeSelf);
            Assert.Equal("Гид", dlg.speakerText.text);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            // Typing has only just started, so at most one character is visible.
            Assert.InRange(dlg.bodyText.maxVisibleCharacters, 0, 1);
            // At 24 characters per second and 60 frames per second, 7 characters take about 0.29
            // s, or about 18 frames; 30 frames is a safe limit.
            for (int i = 0; i < 30 && dlg.bodyText.maxVisibleCharacters < 7; i++) Host.Frame();
            Assert.Equal(7, dlg.bodyText.maxVisibleCharacters); // "Привет."
            float onMark = 0f;
            // Counts how long, in steps of 1/60 s, the text stays at 7 characters, stopping after
            // 1 s.
            for (; dlg.bodyText.maxVisibleCharacters == 7 && onMark < 1f; onMark += 1f / 60f) Host.Frame();
            // The wait after the full stop must be at least the 0.2 s pause. It may be at most
            // that pause plus one character time of 1/24 s, with a little slack for frame
            // rounding.
            Assert.InRange(onMark, 0.2f, 0.2f + 1f / 24f + 0.001f); // the pause after the full stop, once
            Assert.Equal(8, dlg.bodyText.maxVisibleCharacters);

            Tap(KeyCode.Space); // the line is finished first
            // Tags are not counted, so the finished line shows 17 characters.
            Assert.Equal(17, dlg.bodyText.maxVisibleCharacters); // tags are not shown
            // The hint to continue appears only when the line is fully shown.
            Assert.True(dlg.continueHint.activeSelf);
            Tap(KeyCode.Space);
            Assert.Equal("Игрок", dlg.speakerText.text);
            // While the next line is typing, the hint is hidden again.
            Assert.False(dlg.continueHint.activeSelf);

            // Here the player is 4 m from the guide at z = 2. The dialogue closes and the prompt
            // hides too.
            player.transform.position = new Vector3(0f, 0f, 6f);
            Host.Frame();
            Assert.False(dlg.root.activeSelf || prompt.activeSelf);
            player.transform.position = Vector3.zero;
            Host.Frame();
            Assert.True(prompt.activeSelf);
            Tap(KeyCode.E);
            Assert.True(dlg.root.activeSelf);
            // When the player interacts again, the dialogue resumes at the line where it stopped,
            // not at the first line.
            Assert.Equal("Игрок", dlg.speakerText.text); // resumed on the same line

            Tap(KeyCode.Return);
            // Return works like Space: the first press finishes the typing, the second ends the
            // dialogue.
            Tap(KeyCode.Return);
            // onFinished runs once, the cursor is locked again, and the Interact step counts as
            // completed.
            Assert.Equal(1, finished);
            Assert.False(dlg.root.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal("Этап выполнен!", ui.notificationText.text);
            Host.Play(1.1f);
            Assert.Equal("К шлюзу", ui.titleText.text);
        }

        /// <summary>
        /// Drives dialogues through on-screen buttons. It checks that an empty dialogue finishes at
        /// once without opening the panel, and that starting a second trigger takes the panel from
        /// the first without finishing it.
        /// </summary>
        [Fact]
        public void DialogueClicksSkipsEmptyAndTakeover()
        {
            DialogueUI dlg = null;
            DialogueTrigger a = null, b = null, empty = null;
            int doneA = 0, doneB = 0, doneEmpty = 0;
            Scene(() =>
            {
                // The true argument adds an EventSystem and the click area and skip button, which
                // ClickAt presses by screen position.
                dlg = DialogueUi(true);
                a = Trigger("A", () => doneA++, "Раз. Два.", "Три.");
                b = Trigger("B", () => doneB++, "Это Б.");
                empty = Trigger("Empty", () => doneEmpty++);
            });
            Host.Frame();
            // The cursor is locked beforehand so that the test can see that both dialogues leave
            // it locked afterwards.
            Cursor.lockState = CursorLockMode.Locked;
            empty.Play();
            // A trigger with no lines fires onFinished at once and never opens the panel.
            Assert.Equal(1, doneEmpty);
            Assert.False(dlg.root.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            a.Play();
            // (640, 150) is the centre of the click area.
            ClickAt(640, 150); // finishes the line being typed
            Assert.Equal("Раз. Два.", dlg.bodyText.text);
            // "Раз. Два." has 9 visible characters.
            Assert.Equal(9, dlg.bodyText.maxVisibleCharacters);
            ClickAt(640, 150);
            Assert.Equal("Три.", dlg.bodyText.text);

            b.Play(); // takes over without finishing A
            Assert.Same(b, dlg.CurrentOwner);
            Assert.Equal("Это Б.", dlg.bodyText.text);
            // (1100, 650) is the centre of the skip button. Skipping ends B, so B's onFinished
            // runs, while A, which was taken over, never reports finishing.
            ClickAt(1100, 650);
            Assert.Equal((0, 1), (doneA, doneB));
            Assert.False(dlg.root.activeSelf);
            Assert.Null(dlg.CurrentOwner);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        /// <summary>
        /// Sitting on a seat should work only from nearby. It narrows the camera, moves and turns
        /// the player to the seat point, completes the step, and shows a loading screen for about 3
        /// s before the picture screen.
        /// </summary>
        [Fact]
        public void SittingFocusesLoadsThenShowsThePicture()
        {
            FPSController fps = null;
            SitAndLoad seat = null;
            QuestUI ui = null;
            Scene(() =>
            {
                Ground();
                // The player starts 6 m from the seat at z = 2.
                fps = Player(new Vector3(0f, 0f, -4f));
                ui = QuestUi();
                seat = Obj("Seat", new Vector3(0f, 0.5f, 2f)).AddComponent<SitAndLoad>();
                seat.player = fps;
                seat.sitPosition = Obj("SitPoint", new Vector3(0f, 0f, 2.3f)).transform;
                // The seat point faces back along −z (a yaw of 180°), so the player is turned to
                // face that way.
                seat.sitPosition.rotation = Quaternion.Euler(0f, 180f, 0f);
                seat.loadingScreen = Obj("Loading");
                seat.pictureScreen = Obj("Picture");
                seat.director = Quest(fps.transform, ui, Step(Type.Interact, "Сесть", seat.transform), Step(Type.Reach, "Снимок"));
            });
            Host.Frame();
            Assert.False(seat.loadingScreen.activeSelf || seat.pictureScreen.activeSelf);
            Tap(KeyCode.E); // 6 m away
            Assert.False(seat.loadingScreen.activeSelf);

            // From the origin the seat is about 2 m away, close enough for the second press of E.
            fps.transform.position = Vector3.zero;
            Host.Frame();
            Tap(KeyCode.E);
            var cam = fps.cameraTransform.GetComponent<Camera>();
            // Sitting sets the field of view to 40°.
            Assert.Equal(40f, cam.fieldOfView);
            Assert.True(seat.loadingScreen.activeSelf);
            Assert.False(seat.pictureScreen.activeSelf);
            // The player is placed on the seat point at z = 2.3 and given its yaw of 180°.
            Assert.Equal(2.3f, fps.transform.position.z, 2);
            Assert.Equal(180f, fps.transform.eulerAngles.y, 1);
            Assert.Equal("Этап выполнен!", ui.notificationText.text);

            Host.Hold(KeyCode.W);
            Host.Play(2.8f);
            // Holding W while seated does not move the player away from the seat point.
            Assert.Equal(2.3f, fps.transform.position.z, 2);
            Assert.True(seat.loadingScreen.activeSelf);
            // The next step is shown after the usual delay, while the loading screen is still up.
            Assert.Equal("Снимок", ui.titleText.text);
            Host.Play(0.2f);
            // Between 2.8 s and 3.0 s after sitting, the loading screen gives way to the picture
            // screen.
            Assert.False(seat.loadingScreen.activeSelf);
            Assert.True(seat.pictureScreen.activeSelf);
            // The field of view stays at 40° after the picture is shown.
            Assert.Equal(40f, cam.fieldOfView);
        }

        /// <summary>
        /// Checks how a fear value drives the post-processing overrides and the heartbeat and
        /// breathing volumes. A spike holds for 1.5 s and then falls at 0.25 per second; sustained
        /// fear rises at 0.8 per second up to 1.
        /// </summary>
        [Fact]
        public void FearSpikeHoldsThenFallsAndSustainedFearRises()
        {
            FearController fear = null;
            AudioSource heart = null, breath = null;
            // The profile is created here so the test keeps direct references to the three
            // overrides it reads.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            Vignette vignette = profile.Add<Vignette>();
            ChromaticAberration chroma = profile.Add<ChromaticAberration>();
            FilmGrain grain = profile.Add<FilmGrain>();
            Scene(() =>
            {
                var volume = Obj("Global Volume").AddComponent<Volume>();
                volume.sharedProfile = profile;
                heart = Obj("Heartbeat").AddComponent<AudioSource>();
                heart.clip = Resources.Load<AudioClip>("UISounds/tick");
                heart.loop = true;
                fear = Obj("Fear").AddComponent<FearController>();
                // Set assigns the controller's fields by name.
                Set(fear, "targetVolume", volume);
                Set(fear, "heartbeatSource", heart);
                breath = Obj("Breathing").AddComponent<AudioSource>();
                Set(fear, "breathingSource", breath);
            });
            Host.Frame();
            // These are the values at zero fear: vignette 0.15, chromatic aberration 0, grain 0.2.
            Assert.Equal((0.15f, 0f, 0.2f), (vignette.intensity.value, chroma.intensity.value, grain.intensity.value));
            Assert.False(heart.isPlaying);

            fear.AddFearSpike(0.8f);
            Host.Frame();
            // The values fit linear mappings. Vignette is 0.15 + 0.3 × fear, so fear 0.8 gives
            // 0.39. Chroma is 0.4 × fear, giving 0.32. Grain is 0.2 + 0.4 × fear, giving 0.52. At
            // fear 1 below, these give 0.45, 0.4 and 0.6.
            Assert.Equal(0.39f, vignette.intensity.value, 3);
            Assert.Equal(0.32f, chroma.intensity.value, 3);
            Assert.Equal(0.52f, grain.intensity.value, 3);
            // The heartbeat volume fits (fear − 0.3) / 0.7 × 0.8. Fear 0.8 gives about 0.571,
            // logged as 0.57, and fear 1 gives 0.8.
            Assert.Equal(0.5f / 0.7f * 0.8f, heart.volume, 3);
            Assert.Equal(heart.volume, breath.volume);
            Assert.True(heart.isPlaying);
            Assert.Contains("[AudioSource] play tick volume 0.57", Log);
            Host.Play(1.4f);
            // After 1.4 s the spike is still inside its hold and stays at 0.8.
            Assert.Equal(0.8f, fear.CurrentFear);
            Host.Play(1.1f); // the hold ends at 1.5 s, then 0.25 per second
            // Play has now run 2.5 s, which is 1 s past the hold. At 0.25 per second that gives
            // 0.8 − 0.25 = 0.55.
            Assert.InRange(fear.CurrentFear, 0.53f, 0.57f);
            Host.Play(1.3f);
            // Another 1.3 s takes fear down by about 0.325, to about 0.225.
            Assert.InRange(fear.CurrentFear, 0.2f, 0.3f);
            // Below the 0.3 threshold the heartbeat is silent and stops playing.
            Assert.Equal(0f, heart.volume);
            Assert.False(heart.isPlaying);

            fear.SetSustainedFear(1f);
            float before = fear.CurrentFear;
            Host.Play(0.5f);
            // Sustained fear rises 0.4 in 0.5 s, which is 0.8 per second.
            Assert.Equal(before + 0.4f, fear.CurrentFear, 2);
            Host.Play(1f);
            // After another second the value is held at 1.
            Assert.Equal(1f, fear.CurrentFear);
            Assert.Equal((0.45f, 0.4f, 0.6f, 0.8f), (vignette.intensity.value, chroma.intensity.value, grain.intensity.value, heart.volume));
            Assert.True(heart.isPlaying);
        }

        /// <summary>
        /// A sky body should sit 8000 m from the main camera, in the direction given by its
        /// elevation and azimuth. It is scaled to a fixed angular size, follows the camera as it
        /// moves, and turns slowly about y.
        /// </summary>
        [Fact]
        public void SkyBodyFollowsTheMainCameraAtItsAngularSize()
        {
            SkyBody earth = null;
            Camera cam = null;
            Scene(() =>
            {
                // The extra untagged camera checks that the body follows the camera tagged
                // MainCamera and not just any camera.
                Obj("Other").AddComponent<Camera>();
                var go = Obj("Main", new Vector3(10f, 2f, -5f));
                go.tag = "MainCamera";
                cam = go.AddComponent<Camera>();
                earth = Obj("Earth").AddComponent<SkyBody>();
                // An elevation of 30° and an azimuth of 90° point along +x, tilted 30° upwards.
                earth.elevation = 30f;
                earth.azimuth = 90f;
            });
            Host.Frame();
            // 16000 is 2 × 8000, so this is the width that spans 1.9° at 8000 m, about 265 m.
            float size = 16000f * Mathf.Tan(0.95f * Mathf.Deg2Rad);
            // The far clip plane is moved out to the body's distance plus half its size, then
            // given 5% extra.
            Assert.Equal((8000f + size / 2f) * 1.05f, cam.farClipPlane, 1);
            Assert.Equal(size, earth.transform.localScale.x, 2);
            // The camera at (10, 2, −5) plus 8000 × (cos 30°, sin 30°, 0) gives about (6938, 4002,
            // −5).
            AssertNear(new Vector3(10f + 8000f * Mathf.Cos(Mathf.PI / 6f), 4002f, -5f), earth.transform.position);

            cam.transform.position = Vector3.zero;
            float spin = earth.transform.eulerAngles.y;
            Host.Play(2f);
            AssertNear(new Vector3(8000f * Mathf.Cos(Mathf.PI / 6f), 4000f, 0f), earth.transform.position);
            // The body turns 1° about y in 2 s, which is 0.5° per second.
            Assert.Equal(spin + 1f, earth.transform.eulerAngles.y, 2);
        }

        // ------------------------------------------------------------------ helpers
        static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.05f, $"{actual} != {expected}");

        /// <summary>
        /// Builds the four quest text fields at fixed screen positions. The grabber test builds its
        /// own copy without the distance line.
        /// </summary>
        static QuestUI QuestUi()
        {
            var ui = Obj("QuestUI").AddComponent<QuestUI>();
            ui.titleText = Ui<TextMeshProUGUI>("Title", 200, 680, 300, 40);
            ui.descriptionText = Ui<TextMeshProUGUI>("Description", 200, 640, 300, 40);
            ui.distanceText = Ui<TextMeshProUGUI>("Distance", 200, 600, 300, 40);
            ui.notificationText = Ui<TextMeshProUGUI>("Notification", 640, 500, 400, 40);
            return ui;
        }

        /// <summary>
        /// The description is always the title followed by ": цель", which is what the description
        /// assertions compare against. The radius defaults to 2 and the count to 1.
        /// </summary>
        static QuestDirector.Step Step(Type type, string title, Transform target = null, float radius = 2f, GameObject outline = null, int count = 1)
            => new QuestDirector.Step { type = type, title = title, description = title + ": цель", target = target, radius = radius, outlineObject = outline, requiredCount = count };

        static QuestDirector Quest(Transform player, QuestUI ui, params QuestDirector.Step[] steps)
        {
            var q = Obj("Quest").AddComponent<QuestDirector>();
            q.player = player;
            q.ui = ui;
            q.steps.AddRange(steps);
            return q;
        }

        /// <summary>
        /// Without buttons the dialogue can be driven only by keys. With buttons, an EventSystem
        /// with an input module is added so that ClickAt can press the click area and the skip
        /// button.
        /// </summary>
        static DialogueUI DialogueUi(bool buttons)
        {
            var dlg = Obj("DialogueCanvas").AddComponent<DialogueUI>();
            // The panel covers 1280 × 720 around (640, 360).
            dlg.root = Ui<RectTransform>("Panel", 640, 360, 1280, 720).gameObject;
            dlg.speakerText = Ui<TextMeshProUGUI>("Speaker", 300, 400, 200, 40, dlg.root.transform);
            dlg.bodyText = Ui<TextMeshProUGUI>("Body", 640, 350, 800, 60, dlg.root.transform);
            dlg.continueHint = Obj("Hint", parent: dlg.root.transform);
            if (!buttons) return dlg;
            new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
            dlg.clickArea = Ui<Image>("ClickArea", 640, 150, 800, 200, dlg.root.transform).gameObject.AddComponent<Button>();
            dlg.skipButton = Ui<Image>("Skip", 1100, 650, 120, 40, dlg.root.transform).gameObject.AddComponent<Button>();
            return dlg;
        }

        static DialogueTrigger Trigger(string name, UnityEngine.Events.UnityAction done, params string[] lines)
        {
            var t = Obj(name).AddComponent<DialogueTrigger>();
            // Each line is spoken by a speaker named after the trigger.
            foreach (string line in lines) t.lines.Add(new DialogueLine { speaker = name, text = line });
            t.onFinished = new UnityEngine.Events.UnityEvent();
            t.onFinished.AddListener(done);
            return t;
        }
    }
}
