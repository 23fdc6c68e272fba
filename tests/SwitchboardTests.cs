// Switchboard issue: voltage switches and the board test (W1), the drive failure zone (W2), the
// terminal panel (W3).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Each case builds its board, switches or panel the way a scene would, then drives them with
    /// key taps, clicks at computed pixels or rover motion.
    /// </summary>
    public class SwitchboardTests : EngineTest
    {
        /// <summary>
        /// A switch on a small box collider so it can be aimed at. startIndex picks its first
        /// voltage, blueprintVoltage is what the board test compares against, and requiredVoltage
        /// is what the drive needs.
        /// </summary>
        static VoltageSwitch Switch(string name, Vector3 position, int start, float blueprint, float required)
        {
            var sw = Box(name, position, new Vector3(0.3f, 0.3f, 0.1f)).gameObject.AddComponent<VoltageSwitch>();
            sw.displayName = name;
            sw.startIndex = start;
            sw.blueprintVoltage = blueprint;
            sw.requiredVoltage = required;
            return sw;
        }

        [Fact]
        public void EStepsTheDriveSwitchTo48AndTheBoardTestGoesByTheBlueprint()
        {
            VoltageSwitch drive = null;
            Switchboard board = null;
            TextMeshProUGUI label = null, message = null;
            GameObject blueprint = null;
            Scene(() =>
            {
                Ground();
                Player(Vector3.zero);
                // Straight ahead of the player's eye at 1.6 m, so E reaches it without turning. It
                // starts at 12 V, which matches the blueprint but not the 48 V the drive needs.
                drive = Switch("Привод", new Vector3(0f, 1.6f, 2f), 0, 12f, 48f);
                drive.label = label = Ui<TextMeshProUGUI>("DriveLabel", 640, 500, 100, 30);
                drive.knob = Obj("Knob", new Vector3(0f, 1.6f, 1.9f), drive.transform).transform;
                drive.audioSource = drive.gameObject.AddComponent<AudioSource>();
                drive.clickClip = Resources.Load<AudioClip>("UISounds/click");
                board = Box("Board", new Vector3(2f, 1.6f, 2f), new Vector3(0.6f, 0.6f, 0.1f)).gameObject.AddComponent<Switchboard>();
                // The second switch already matches its blueprint and sits out of reach, so only
                // the drive decides the board test.
                board.switches = new[] { drive, Switch("Свет", new Vector3(5f, 0f, 5f), 1, 27f, 27f) };
                board.driveSwitch = drive;
                board.messageText = message = Ui<TextMeshProUGUI>("Message", 640, 200, 600, 30);
                board.blueprintPanel = blueprint = Obj("Blueprint");
            });
            int changed = 0;
            drive.onChanged.AddListener(() => changed++);
            Host.Frame();
            Assert.Equal("12 В", label.text);
            Tap(KeyCode.E);
            Tap(KeyCode.E);
            // Two taps step the switch from 12 V up to 48 V. Each step raises onChanged and plays
            // the click once at full volume, and the knob ends turned 90 degrees.
            Assert.Equal(48f, drive.Voltage);
            Assert.Equal("48 В", label.text);
            Assert.Equal(90f, drive.knob.localEulerAngles.y, 2);
            Assert.Equal(2, changed);
            Assert.Equal(2, Log.FindAll(l => l == "[AudioSource] play click volume 1.00").Count);

            // Turns the view toward the board, so the next E runs the board test instead of
            // stepping the switch.
            Host.Look(22.5f, 0f);
            Tap(KeyCode.E);
            Assert.Equal("Не совпадает с чертежом: Привод", message.text);
            // 48 V differs from the blueprint's 12 V, so the test fails; since 48 V is the
            // required voltage, the drive will not fail.
            Assert.False(board.TestPassed);
            Assert.False(board.DriveWillFail);
            Tap(KeyCode.Tab);
            Assert.True(blueprint.activeSelf);
            // The message clears within 4 s.
            Host.Play(4f);
            Assert.Equal("", message.text);

            // Back to 12 V: the board passes, and the drive will fail.
            Host.Look(-22.5f, 0f);
            // One more step from 48 V wraps back to 12 V, the same wrap the rover case relies on.
            Tap(KeyCode.E);
            Host.Look(22.5f, 0f);
            Tap(KeyCode.E);
            Assert.Equal("Проверка пройдена. Щиток соответствует чертежу.", message.text);
            // Matching the blueprint passes the board but leaves the drive below its required 48
            // V, so both flags are true.
            Assert.True(board.TestPassed);
            Assert.True(board.DriveWillFail);
        }

        /// <summary>
        /// Pushes the rover along Z at 4 m/s for up to 600 frames, until it is within 0.1 m of z.
        /// The velocity is set again on every frame.
        /// </summary>
        static void DriveTo(Rigidbody rover, float z)
        {
            for (int i = 0; i < 600 && Mathf.Abs(rover.position.z - z) > 0.1f; i++)
            {
                rover.linearVelocity = new Vector3(0f, 0f, Mathf.Sign(z - rover.position.z) * 4f);
                Host.Frame();
            }
        }

        [Fact]
        public void TheRoverLosesDriveInTheZoneOnlyWhenTheSwitchIsWrongAndOnlyOnce()
        {
            VoltageSwitch drive = null;
            RoverController rover = null;
            int failed = 0, safe = 0;
            Scene(() =>
            {
                Ground();
                // Start index 2 is 48 V, the required voltage, so the first drive is safe.
                drive = Switch("Привод", new Vector3(5f, 0f, 5f), 2, 12f, 48f);
                var board = Obj("Board").AddComponent<Switchboard>();
                board.driveSwitch = drive;
                var body = Box("Rover", new Vector3(0f, 0.25f, 0f), new Vector3(1f, 0.5f, 1.5f));
                rover = body.gameObject.AddComponent<RoverController>();
                // Two 1 m deep trigger zones across the path at z 4 and z 8, both counting into
                // the shared totals.
                foreach (float z in new[] { 4f, 8f })
                {
                    var zone = Box("Zone", new Vector3(0f, 1f, z), new Vector3(4f, 2f, 1f));
                    zone.isTrigger = true;
                    var fail = zone.gameObject.AddComponent<DriveFailureZone>();
                    fail.switchboard = board;
                    fail.availabilityAfterFailure = 0.25f;
                    fail.onDriveFailed.AddListener(() => failed++);
                    fail.onPassedSafely.AddListener(() => safe++);
                }
            });
            var rb = rover.GetComponent<Rigidbody>();
            // Lets physics settle before driving.
            Host.Play(0.2f);
            // Reaching z 6 crosses only the first zone, which reports a safe pass.
            DriveTo(rb, 6f);
            Assert.Equal((0, 1, 1f), (failed, safe, rover.driveAvailability));

            drive.Interact(); // 48 -> 12 V
            // Going back through the first zone with the wrong voltage brings neither a failure
            // nor a second safe pass, so each zone reports once.
            DriveTo(rb, 0f);
            Assert.Equal((0, 1, 1f), (failed, safe, rover.driveAvailability));
            // Driving forward crosses the first zone silently and the second zone for the first
            // time. The second zone fails the drive and cuts availability to 0.25.
            DriveTo(rb, 10f);
            Assert.Equal((1, 1, 0.25f), (failed, safe, rover.driveAvailability));
        }

        /// <summary>
        /// Per-case state filled by PanelScene; xUnit creates a new instance of the class for every
        /// case.
        /// </summary>
        Terminal _a, _b, _c, _d;
        SwitchboardPanel _panel;
        FPSController _fps;
        TextMeshProUGUI _prompt;
        GameObject _hint, _crosshair;
        int _completed;

        /// <summary>A panel at 1 m before its camera (at 0, 1.6, 0, looking +Z), the player 2 m
        /// before the panel; terminals A, B at 12 V and C, D at 48 V.</summary>
        void PanelScene(bool withPairs = true)
        {
            Scene(() =>
            {
                Ground();
                // The player at z -1 stands 2 m before the panel at z 1, with its own camera
                // tagged MainCamera.
                _fps = Player(new Vector3(0f, 0f, -1f));
                _fps.promptText = _prompt = Ui<TextMeshProUGUI>("Prompt", 640, 100, 400, 40);
                var box = Box("Panel", new Vector3(0f, 1.6f, 1f), new Vector3(0.8f, 0.5f, 0.02f));
                _panel = box.gameObject.AddComponent<SwitchboardPanel>();
                _panel.player = _fps;
                // The panel camera sits at eye height 1 m before the panel, and ClickOn projects
                // through this viewpoint.
                _panel.panelCamera = Obj("PanelCamera", new Vector3(0f, 1.6f, 0f)).AddComponent<Camera>();
                _panel.wireMaterial = new Material(Shader.Find("HDRP/Unlit"));
                _panel.hintUI = _hint = Obj("Hint");
                _crosshair = Obj("Crosshair");
                _panel.hideWhileActive = new[] { _crosshair };
                // Terminals at z 0.98 stand in front of the panel's face. A and B form the upper
                // row and C and D the lower, 0.4 m apart.
                _a = Term("A", -0.2f, 0.1f, 12f);
                _b = Term("B", 0.2f, 0.1f, 12f);
                _c = Term("C", -0.2f, -0.1f, 48f);
                _d = Term("D", 0.2f, -0.1f, 48f);
                if (withPairs)
                {
                    _panel.requiredPairs.Add(new SwitchboardPanel.RequiredPair { a = _a, b = _b });
                    // Listed as D then C, while the cases link C then D, so a pair matches in
                    // either order.
                    _panel.requiredPairs.Add(new SwitchboardPanel.RequiredPair { a = _d, b = _c });
                }
                _panel.onCompleted.AddListener(() => _completed++);
            });
            Host.Frame();
        }

        Terminal Term(string name, float x, float y, float voltage)
        {
            // Each terminal is a 4 cm collider on the panel; selecting it turns on its ring
            // object.
            var t = Box(name, new Vector3(x, 1.6f + y, 0.98f), Vector3.one * 0.04f, _panel.transform).gameObject.AddComponent<Terminal>();
            t.terminalName = name;
            t.voltage = voltage;
            t.highlight = Obj(name + " ring", t.transform.position, t.transform);
            return t;
        }

        /// <summary>Left click at the terminal's point (moved by dx metres) on the panel camera's screen.</summary>
        static void ClickOn(Terminal t, float dx = 0f)
        {
            // The terminal's position relative to the panel camera at (0, 1.6, 0).
            Vector3 d = t.transform.position + new Vector3(dx, -1.6f, 0f);
            // Pixels per metre at depth d.z, for a 60 degree vertical field of view on a
            // 720-pixel-high screen: the half height of 360 pixels spans tan 30° · d.z metres. For
            // A, d = (-0.2, 0.1, 0.98) gives k ≈ 636 and a click at about (512.7, 423.6).
            float k = 360f / Mathf.Tan(30f * Mathf.Deg2Rad) / d.z;
            Host.SetMousePosition(640f + d.x * k, 360f + d.y * k);
            // The two frames after the click let the panel handle it and update the wires.
            Host.Click(0);
            Host.Frame();
            Host.Frame();
        }

        /// <summary>
        /// Each wire or preview is a named child of the panel; this returns null once the wire is
        /// removed.
        /// </summary>
        LineRenderer Line(string name) => _panel.transform.Find(name)?.GetComponent<LineRenderer>();

        [Fact]
        public void PanelModeLinksAndUnlinksTerminalsCompletesOnceAndQLeaves()
        {
            PanelScene();
            Assert.Equal("[E] Подключить щиток", _prompt.text);
            Tap(KeyCode.E);
            Assert.True(_panel.IsActive && _panel.panelCamera.enabled);
            // The player's camera, the only one tagged MainCamera, is off while the panel camera
            // renders, so Camera.main finds none.
            Assert.Null(Camera.main);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(_hint.activeSelf);
            Assert.False(_crosshair.activeSelf);

            ClickOn(_a);
            Assert.Same(_a, Terminal.Selected);
            Assert.True(_a.highlight.activeSelf);
            // The pointer at screen centre maps to the point straight ahead on the terminals'
            // plane.
            Host.SetMousePosition(640f, 360f);
            Host.Frame();
            LineRenderer preview = Line("Провод (за курсором)");
            Assert.True(preview.enabled);
            // The last of the preview's 15 points lands on that point, (0, 1.6, 0.98).
            Assert.True(Vector3.Distance(new Vector3(0f, 1.6f, 0.98f), preview.GetPosition(14)) < 1e-4f); // follows the pointer
            ClickOn(_b);
            Assert.Same(_b, _a.ConnectedTo);
            Assert.Null(Terminal.Selected);
            LineRenderer wire = Line("Провод A — B");
            // A wire has 15 points running from anchor to anchor.
            Assert.Equal(15, wire.positionCount);
            Assert.Equal(_a.AnchorPosition, wire.GetPosition(0));
            Assert.Equal(_b.AnchorPosition, wire.GetPosition(14));
            // The middle point, index 7, drops below the terminals' height of 1.7 m by 0.12 of
            // their 0.4 m span, to about 1.652.
            Assert.Equal(1.7f - 0.4f * 0.12f, wire.GetPosition(7).y, 2); // sagging in the middle

            // Clicking a connected terminal with nothing selected removes its wire.
            ClickOn(_a);
            Assert.Null(_b.ConnectedTo);
            Assert.Null(Line("Провод A — B"));

            // Links B to A and C to D, which completes the panel, then unlinks D and links C to D
            // again. The count stays at 1, so onCompleted fires once.
            foreach (Terminal t in new[] { _b, _a, _c, _d, _d, _c, _d }) ClickOn(t);
            Assert.True(_panel.IsComplete);
            Assert.Equal(1, _completed);
            // Both pairs join equal voltages.
            Assert.False(_panel.HasVoltageMismatch);

            // Q brings back the player's camera, the locked cursor, the prompt and the crosshair.
            Tap(KeyCode.Q);
            Assert.False(_panel.IsActive || _panel.panelCamera.enabled);
            Assert.NotNull(Camera.main);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal("[E] Подключить щиток", _prompt.text);
            Assert.True(_prompt.gameObject.activeSelf);
            Assert.True(_crosshair.activeSelf);
        }

        [Fact]
        public void BusyTerminalRefusalDeselectAndVoltageMismatch()
        {
            PanelScene();
            // Enters panel mode directly rather than through E.
            _panel.Enter();
            // The 0.035 m offset lies outside the collider's 2 cm half-size, so picking tolerates
            // a near miss.
            ClickOn(_a, 0.035f); // a near miss still picks the terminal
            Assert.Same(_a, Terminal.Selected);
            // Clicking the selected terminal again deselects it and hides its ring.
            ClickOn(_a);
            Assert.Null(Terminal.Selected);
            Assert.False(_a.highlight.activeSelf);

            ClickOn(_a);
            ClickOn(_c); // 12 V to 48 V
            Assert.True(_panel.HasVoltageMismatch);
            // C already holds A's wire, so linking B to it is refused with a log line. B stays
            // selected and the A–C wire stays.
            ClickOn(_b);
            ClickOn(_c);
            Assert.Contains("Клемма «C» уже занята. Сначала снимите с неё провод.", Log);
            Assert.Same(_b, Terminal.Selected);
            Assert.Same(_a, _c.ConnectedTo);
        }

        [Fact]
        public void AnEmptyBlueprintNeverCompletesAndDisablingLeavesThePanel()
        {
            // Built with no required pairs.
            PanelScene(false);
            Tap(KeyCode.E);
            ClickOn(_a);
            ClickOn(_b);
            // With an empty blueprint, no set of links ever completes the panel.
            Assert.False(_panel.IsComplete);
            Assert.Equal(0, _completed);

            // Leaves C selected, so disabling the panel has a selection to clear.
            ClickOn(_c);
            // Disabling the component leaves panel mode the same way Q does.
            _panel.enabled = false;
            Host.Frame();
            Assert.False(_panel.IsActive);
            Assert.Null(Terminal.Selected);
            Assert.NotNull(Camera.main);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal("[E] Подключить щиток", _prompt.text);
        }
    }
}
