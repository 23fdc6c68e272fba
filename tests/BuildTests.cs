// Build issue: the player (P1) and the boot of the engine with the game's own bootstrap.
using JamSettings;
using UnityEngine;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Each test builds its scene inside a Scene callback, then drives the player with held keys,
    /// presses and Look input over simulated seconds.
    /// </summary>
    public class BuildTests : EngineTest
    {
        [Fact]
        public void PlayerWalksLooksAndInteracts()
        {
            // These locals are assigned inside the Scene callback, which captures them, so they
            // hold values only after Scene returns.
            FPSController fps = null;
            VoltageSwitch sw = null;
            TMPro.TextMeshProUGUI prompt = null;
            Scene(() =>
            {
                Ground();
                fps = Player(Vector3.zero);
                prompt = Ui<TMPro.TextMeshProUGUI>("Prompt", 960, 100, 400, 40);
                fps.promptText = prompt;
                sw = Box("Switch", new Vector3(0f, 1.6f, 3f), new Vector3(0.4f, 0.4f, 0.2f)).gameObject.AddComponent<VoltageSwitch>();
            });
            // A short play lets the controller run its start-up, after which the cursor is
            // expected to be locked.
            Host.Play(0.2f);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // W is held for half a second of frames and then released. The player should end
            // between 1.2 and 1.7 m along +z, which leaves room for acceleration and frame timing.
            // The y check keeps the player within 5 cm of the ground.
            Host.Hold(KeyCode.W);
            Host.Play(0.5f);
            Host.Release(KeyCode.W);
            Host.Frame();
            float z = fps.transform.position.z;
            Assert.InRange(z, 1.2f, 1.7f);
            Assert.InRange(fps.transform.position.y, -0.05f, 0.05f);

            // From about z 1.5 the player looks at the switch at z 3, so the prompt carries the
            // switch text with its first voltage. One E press changes it from 12 to 27, and the
            // prompt follows.
            Assert.Equal("[E] Привод: 12 В. Переключить", prompt.text);
            Host.Press(KeyCode.E);
            Host.Play(0.05f);
            Assert.Equal(27f, sw.Voltage);
            Assert.Equal("[E] Привод: 27 В. Переключить", prompt.text);

            // Paused (PauseMenu's timeScale 0): no E, no mouse, no prompt; a free cursor: no mouse look.
            Time.timeScale = 0f;
            // With time scale 0, an E press and a mouse move to (640, 120) leave the voltage at
            // 27, keep the yaw at 0 and hide the prompt.
            Host.Press(KeyCode.E);
            Host.Play(0.1f);
            Host.SetMousePosition(640f, 120f);
            Host.Frame();
            // Mathf.DeltaAngle maps an Euler angle into -180..180, so 359.9 reads as -0.1 and
            // rounds to 0.
            Assert.Equal((27f, 0f), (sw.Voltage, Mathf.Round(Mathf.DeltaAngle(0f, fps.transform.eulerAngles.y))));
            Assert.False(prompt.gameObject.activeSelf);
            Time.timeScale = 1f;
            // With time running again but the cursor free, moving the mouse back to the origin
            // must change neither yaw nor pitch.
            Cursor.lockState = CursorLockMode.None;
            Host.SetMousePosition(0f, 0f);
            Host.Play(0.1f);
            Assert.Equal((0f, 0f), (Mathf.Round(Mathf.DeltaAngle(0f, fps.transform.eulerAngles.y)), Mathf.Round(Mathf.DeltaAngle(0f, fps.cameraTransform.localEulerAngles.x))));
            Cursor.lockState = CursorLockMode.Locked;

            // Mouse look: yaw turns the body, pitch the camera; invertY flips pitch.
            Host.Look(10f, 5f);
            // Look(10, 5) gives a yaw of 20° and a camera pitch of -10°. The Look input therefore
            // maps to two degrees per unit, and a positive vertical input tilts the camera to a
            // negative x angle.
            Host.Frame();
            Assert.Equal(20f, fps.transform.eulerAngles.y, 2);
            Assert.Equal(-10f, Mathf.DeltaAngle(0f, fps.cameraTransform.localEulerAngles.x), 2);
            // With invertY on, the same +5 vertical input moves the pitch back from -10 to 0
            // instead of on to -20.
            fps.invertY = true;
            Host.Look(0f, 5f);
            Host.Frame();
            Assert.Equal(0f, Mathf.DeltaAngle(0f, fps.cameraTransform.localEulerAngles.x), 2);

            // Locks stop each part; a locked look hides the prompt and ignores E.
            fps.SetMovementLocked(true);
            fps.SetLookLocked(true);
            // The position is stored so the check below can show that 0.3 s of held W under both
            // locks keeps z to three decimals. Yaw stays at 20 and the switch at 27.
            Vector3 before = fps.transform.position;
            Host.Hold(KeyCode.W);
            Host.Look(10f, 0f);
            Host.Press(KeyCode.E);
            Host.Play(0.3f);
            Host.Release(KeyCode.W);
            Assert.Equal(before.z, fps.transform.position.z, 3);
            Assert.Equal(20f, fps.transform.eulerAngles.y, 2);
            Assert.Equal(27f, sw.Voltage);
            Assert.False(prompt.gameObject.activeSelf);
        }

        /// <summary>
        /// Setting the camera FOV to 40 by hand survives the next frame, because the controller
        /// writes its base FOV to the camera only when that base value changes.
        /// </summary>
        [Fact]
        public void BaseFovReachesTheCameraOnlyWhenItChanges()
        {
            FPSController fps = null;
            Scene(() => { Ground(); fps = Player(Vector3.zero); });
            Host.Frame();
            var cam = fps.cameraTransform.GetComponent<Camera>();
            // Private reads the non-public field by name. Its value after the first frame is 60.
            Assert.Equal(60f, Private<float>(fps, "_baseFov"));

            cam.fieldOfView = 40f; // another script's focus stays
            Host.Frame();
            Assert.Equal(40f, cam.fieldOfView);

            // The field is written through reflection, so the change is noticed only when the
            // controller compares it on the next frame. That frame copies 90 to the camera.
            typeof(FPSController).GetField("_baseFov", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(fps, 90f);
            Host.Frame();
            Assert.Equal(90f, cam.fieldOfView);
        }

        /// <summary>
        /// Two GameSettings are placed in the scene: the first becomes Instance and the second is
        /// removed.
        /// </summary>
        [Fact]
        public void GameSettingsBootsItselfAndASceneDuplicateIsRemoved()
        {
            GameSettings first = null, second = null;
            Scene(() =>
            {
                first = new GameObject("Settings A").AddComponent<GameSettings>();
                second = new GameObject("Settings B").AddComponent<GameSettings>();
            });
            Host.Frame();
            Assert.Same(first, GameSettings.Instance);
            // Unity's overloaded == reports the destroyed component as null, but its GameObject
            // still exists, so only the duplicate component is removed.
            Assert.True(second == null);
            Assert.False(second.gameObject == null);

            // After the reset an empty scene still ends with exactly one GameSettings and a
            // UISoundPlayer, so both are created without being placed in the scene.
            Host.Reset();
            Scene(() => { });
            Assert.Single(Object.FindObjectsByType<GameSettings>(FindObjectsSortMode.None));
            Assert.NotNull(Object.FindFirstObjectByType<JamSettings.UISoundPlayer>());
        }
    }
}
