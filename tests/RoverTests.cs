// Rover issue (R1–R8): driving on WheelColliders, operator console, manipulator and hinges, camera
// feed, grabber, trajectory, lunar gravity, pushing.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace JamGame.Tests
{
    public class RoverTests : EngineTest
    {
        // The rover as the scene holds it: a 200 kg box body with four wheel children.
        static RoverController Rover()
        {
            // The body's centre starts 0.6 m above the origin.
            var at = new Vector3(0f, 0.6f, 0f);
            var body = Obj("Rover", at);
            body.AddComponent<Rigidbody>().mass = 200f;
            body.AddComponent<BoxCollider>().size = new Vector3(1.2f, 0.4f, 1.6f);
            var rover = body.AddComponent<RoverController>();
            // The wheels are added in this order: front-left, front-right, rear-left, rear-right.
            // The torque arrays asserted below, such as { 60, 18, 60, 18 }, follow that order. A
            // negative x marks a left wheel.
            foreach (var (x, z) in new[] { (-0.6f, 0.6f), (0.6f, 0.6f), (-0.6f, -0.6f), (0.6f, -0.6f) })
            {
                var wheel = Obj("Wheel", at + new Vector3(x, -0.2f, z), body.transform).AddComponent<WheelCollider>();
                wheel.radius = 0.3f;
                // A radius of 0.3 and a suspension travel of 0.3 also feed the spring numbers
                // checked in the suspension test.
                wheel.suspensionDistance = 0.3f;
                rover.wheels.Add(new RoverController.Wheel { collider = wheel, left = x < 0f });
            }
            return rover;
        }

        /// <summary>
        /// Motor torques are rounded so that small float differences do not break the exact array
        /// comparisons.
        /// </summary>
        static float[] Motor(RoverController r) => r.wheels.Select(w => Mathf.Round(w.collider.motorTorque)).ToArray();
        static float[] Brake(RoverController r) => r.wheels.Select(w => w.collider.brakeTorque).ToArray();
        static float[] Four(float v) => new[] { v, v, v, v };
        /// <summary>
        /// This hides the base Tap. It presses the key and then plays 0.1 s so that the press is
        /// acted on.
        /// </summary>
        new static void Tap(KeyCode key) { Host.Press(key); Host.Play(0.1f); }
        /// <summary>
        /// True while the player's movement or look is locked, read from the controller's private
        /// fields.
        /// </summary>
        static bool Locked(FPSController p) => Private<bool>(p, "_movementLocked") || Private<bool>(p, "_lookLocked");
        static void HoldFor(KeyCode key, float seconds) { Host.Hold(key); Host.Play(seconds); Host.Release(key); }

        [Fact]
        public void RoverDrivesTurnsAndBrakesByWheelTorque()
        {
            RoverController rover = null;
            Scene(() => { Ground(); rover = Rover(); });
            // The rover is given 2 s to settle on its suspension before any input.
            Host.Play(2f);
            Assert.All(rover.wheels, w => Assert.True(w.collider.isGrounded));
            Assert.InRange(rover.TotalSpeed, 0f, 0.05f);
            float y = rover.transform.position.y;

            Host.Hold(KeyCode.W);
            Host.Play(1f);
            // Holding W puts 60 torque on every wheel and releases all brakes.
            Assert.Equal(Four(60f), Motor(rover));
            Assert.Equal(Four(0f), Brake(rover));
            Assert.InRange(rover.Speed, 1f, 8f);

            Host.Hold(KeyCode.D);
            Host.Play(0.5f);
            // Turning right keeps 60 on the left wheels and cuts the right wheels to 18, or 0.3 of
            // full torque, so the rover yaws right.
            Assert.Equal(new[] { 60f, 18f, 60f, 18f }, Motor(rover));
            Assert.True(rover.transform.eulerAngles.y is > 1f and < 90f); // turns right

            Host.Release(KeyCode.W);
            Host.Release(KeyCode.D);
            HoldFor(KeyCode.Space, 2f);
            Assert.Equal(Four(0f), Motor(rover));
            // Braking removes motor torque and puts 120 brake torque on each wheel. The rover
            // stops within 5 cm of the height it settled at.
            Assert.Equal(Four(120f), Brake(rover));
            Assert.InRange(rover.TotalSpeed, 0f, 0.05f);
            Assert.InRange(rover.transform.position.y, y - 0.05f, y + 0.05f);
        }

        // An operator of the rover with the player, and its console.
        static RoverOperator Operator(RoverController rover, FPSController player, Vector3 consoleAt)
        {
            // The console box is placed where the test puts the player, so pressing E there
            // reaches it.
            var op = Obj("Operator").AddComponent<RoverOperator>();
            op.rover = rover;
            op.player = player;
            var console = Box("Console", consoleAt, new Vector3(0.6f, 0.4f, 0.2f)).gameObject.AddComponent<OperatorConsole>();
            console.roverOperator = op;
            return op;
        }

        [Fact]
        public void PlayerSeatsAtTheConsoleSwitchesModesAndStandsUp()
        {
            RoverController rover = null; RoverOperator op = null; FPSController fps = null; RoverLamp lamp = null;
            Scene(() =>
            {
                Ground();
                rover = Rover();
                // The player stands at x = 10, away from the rover, with the console 1.5 m ahead.
                fps = Player(new Vector3(10f, 0f, 0f));
                op = Operator(rover, fps, new Vector3(10f, 1.6f, 1.5f));
                lamp = Obj("Lamp", Vector3.zero, rover.transform).AddComponent<RoverLamp>();
                lamp.lampLight = lamp.gameObject.AddComponent<Light>();
                op.lamp = lamp;
                op.arm = Obj("Arm", Vector3.zero, rover.transform).AddComponent<RoverManipulator>();
                op.viewCamera = Obj("SeatCamera").AddComponent<Camera>();
                op.seatView = Obj("Seat", new Vector3(10f, 1.2f, 1f)).transform;
                op.head = Obj("Head", Vector3.zero, rover.transform).AddComponent<RoverCameraHead>();
                op.head.yawHinge = op.head.gameObject.AddComponent<PivotHinge>();
                op.hintText = Ui<TextMeshProUGUI>("Hint", 640, 40, 800, 30);
            });
            var said = new List<string>();
            op.Message += said.Add;
            var console = Object.FindFirstObjectByType<OperatorConsole>();
            int refused = 0;
            // A locked console refuses E and fires onLockedAttempt instead of seating the player.
            console.onLockedAttempt.AddListener(() => refused++);
            console.Lock();
            Host.Play(2f);
            // After settling, the rover is held by its parking brake and the lamp is off.
            Assert.Equal((true, false), (rover.parkingBrake, lamp.lampLight.enabled));
            Tap(KeyCode.E);
            Assert.Equal((1, RoverOperator.Mode.Off), (refused, op.Current));

            console.Unlock();
            Tap(KeyCode.E);
            // Sitting down starts Drive mode, releases the parking brake, shows the driving hint
            // and locks the player.
            Assert.Equal((RoverOperator.Mode.Drive, false), (op.Current, rover.parkingBrake));
            Assert.StartsWith("WASD: езда", op.hintText.text);
            Assert.True(Locked(fps));
            Host.Play(0.6f); // the view glides to the seat
            // After the 0.6 s glide the seat camera is active, the player's camera is off, and the
            // view sits exactly at the seat point.
            Assert.True(op.viewCamera.enabled && !fps.cameraTransform.GetComponent<Camera>().enabled);
            Assert.Equal(op.seatView.position, op.viewCamera.transform.position);
            Host.MouseDown(1);
            Host.Look(10f, 0f);
            Host.Frame();
            Host.MouseUp(1);
            // Moving the mouse by 10 while the right button is held turns the camera head's yaw
            // target to 30.
            Assert.Equal(30f, op.head.yawHinge.TargetAngle);
            Tap(KeyCode.C);
            // C brings the camera head back to 0.
            Assert.Equal(0f, op.head.yawHinge.TargetAngle);
            // The player's standing position is kept so the test can show that driving does not
            // move the player.
            Vector3 standing = fps.transform.position;

            Host.Hold(KeyCode.W);
            Host.Play(0.6f);
            Tap(KeyCode.G);
            Host.Release(KeyCode.W);
            // Switching to the arm is refused while the rover is moving, with a message telling
            // the driver to brake. The player stays where they were.
            Assert.Equal((RoverOperator.Mode.Drive, "Сначала остановите робота (Space: тормоз)"), (op.Current, said.Last()));
            Assert.Equal(standing.z, fps.transform.position.z, 3);

            HoldFor(KeyCode.Space, 2f);
            Tap(KeyCode.G);
            // Once stopped, G enters Arm mode. The parking brake goes on and driving input is
            // switched off.
            Assert.Equal((RoverOperator.Mode.Arm, true, false), (op.Current, rover.parkingBrake, rover.inputEnabled));

            Tap(KeyCode.F);
            Assert.True(lamp.IsOn && lamp.lampLight.enabled);

            Tap(KeyCode.Q);
            Assert.Equal((RoverOperator.Mode.Off, true), (op.Current, rover.parkingBrake));
            // Leaving the seat turns the parking brake on, with 120 brake torque on every wheel,
            // and clears the hint.
            Assert.Equal(Four(120f), Brake(rover));
            Assert.Equal("", op.hintText.text);
            Assert.True(Locked(fps)); // until the view is back at the eyes
            Host.Play(0.6f);
            // After the 0.6 s glide back, the player is unlocked and the player's own camera is
            // active again.
            Assert.False(Locked(fps) || op.viewCamera.enabled);
            Assert.True(fps.cameraTransform.GetComponent<Camera>().enabled);
        }

        // Yaw and boom hinges at the rover's front, the tip 1 m along the boom, one finger.
        static RoverManipulator Arm(RoverController rover, out PivotHinge boom, out PivotHinge finger)
        {
            // The arm is mounted 0.2 m above and 0.8 m ahead of the rover's origin.
            Vector3 at = rover.transform.position + new Vector3(0f, 0.2f, 0.8f);
            var arm = Obj("Arm", at, rover.transform).AddComponent<RoverManipulator>();
            arm.yawHinge = Obj("Yaw", at, arm.transform).AddComponent<PivotHinge>();
            // The yaw hinge can turn as far as −90°.
            arm.yawHinge.minAngle = -90f;
            boom = Obj("Boom", at, arm.yawHinge.transform).AddComponent<PivotHinge>();
            // The boom turns about x, so reaching tips it down. Fully extended it is at 60°.
            boom.axis = Vector3.right;
            arm.reachJoints.Add(new RoverManipulator.ReachJoint { hinge = boom, extendedAngle = 60f });
            // The tip and the finger sit 1 m ahead of the boom pivot and move with the boom.
            arm.tip = Obj("Tip", at + Vector3.forward, boom.transform).transform;
            finger = Obj("Finger", at + Vector3.forward, boom.transform).AddComponent<PivotHinge>();
            // The finger is open at 30° and starts open; closing sets its target to 0.
            finger.openAngle = 30f;
            finger.startOpen = true;
            arm.gripperFingers.Add(finger);
            Box("Casing", at + new Vector3(0f, 0.2f, 1f), Vector3.one * 0.2f, arm.transform); // the rover's own, not ground
            return arm;
        }

        /// <summary>
        /// Checks four things: a hinge switch in the room opens its lid, the arm extends until its
        /// tip is below ground, the gripper takes and drops a sample, and the arm stows itself when
        /// the operator switches back to driving.
        /// </summary>
        [Fact]
        public void ArmReachesDownTakesASampleAndASwitchOpensItsHinge()
        {
            RoverOperator op = null; RoverManipulator arm = null; PivotHinge boom = null, finger = null, lid = null;
            Scene(() =>
            {
                Ground();
                var rover = Rover();
                arm = Arm(rover, out boom, out finger);
                var fps = Player(new Vector3(10f, 0f, 0f));
                // The console is 1.5 m behind the player and the lid 1.5 m in front, so E first
                // reaches the lid.
                op = Operator(rover, fps, new Vector3(10f, 1.6f, -1.5f));
                op.arm = arm;
                lid = Box("Lid", new Vector3(10f, 1.6f, 1.5f), new Vector3(0.6f, 0.4f, 0.1f)).gameObject.AddComponent<PivotHinge>();
                lid.gameObject.AddComponent<HingeSwitch>().hinge = lid;
            });
            int opened = 0;
            lid.onOpened.AddListener(() => opened++);
            var said = new List<string>();
            op.Message += said.Add;
            Host.Play(2f);

            Tap(KeyCode.E);
            // Right after E the lid is still moving, and onOpened has not fired yet.
            Assert.Equal((true, 0), (lid.IsMoving, opened));
            Host.Play(2f);
            // After 2 s the lid is open, and onOpened has fired once.
            Assert.Equal((true, 1), (lid.IsOpen, opened));

            Host.Look(90f, 0f); // turn round to the console, sit, take the arm
            Host.Frame();
            Tap(KeyCode.E);
            Tap(KeyCode.G);
            Assert.Equal(RoverOperator.Mode.Arm, op.Current);

            HoldFor(KeyCode.W, 4f);
            Host.Play(1.5f);
            // Four seconds of W, plus time to settle, take the reach to 1 with the boom at 60°.
            Assert.Equal((1f, 60f), (arm.Reach, boom.Angle));
            // A 1 m tip tilted 60° down drops about 0.87 m below the boom pivot, which puts it
            // under the ground plane.
            Assert.True(arm.tip.position.y < 0f); // down at the ground
            Tap(KeyCode.E);
            // Closing near the ground takes a sample; the finger's target closes to 0.
            Assert.Equal((true, true, 0f), (arm.HasSample, arm.GripperClosed, finger.TargetAngle));
            Assert.Equal("Образец грунта взят", said.Last());
            Tap(KeyCode.E);
            Assert.Equal((false, "Образец сброшен"), (arm.HasSample, said.Last()));

            // Back to driving stows the arm by itself; the gripper closes over air empty.
            Host.Press(KeyCode.G);
            // Four seconds are allowed for the arm to fold back before the test checks IsStowed.
            Host.Play(4f);
            Assert.True(arm.IsStowed);
            Host.Press(KeyCode.G);
            Host.Play(1f);
            Tap(KeyCode.E);
            // Closing the stowed gripper over air takes nothing, and the count of samples stays at
            // 1.
            Assert.Equal((true, false, 1), (arm.GripperClosed, arm.HasSample, arm.SamplesCollected));
            Assert.Equal("Захват пуст: опустите манипулятор к грунту", said.Last());
        }

        /// <summary>
        /// Checks the camera feed texture: its size, that it is bound to the camera, the monitor
        /// material and the fullscreen image, the fullscreen toggle on V, and that it is released
        /// on destroy.
        /// </summary>
        [Fact]
        public void CameraFeedShowsOnTheMonitorAndFullscreen()
        {
            RoverCameraFeed feed = null; Camera cam = null; MeshRenderer monitor = null; Material shared = null;
            Scene(() =>
            {
                cam = Obj("RoverCamera").AddComponent<Camera>();
                // A shared unlit material lets the test check that the feed writes to the
                // renderer's own material and leaves the shared one untouched.
                shared = new Material(Shader.Find("HDRP/Unlit"));
                monitor = Obj("Monitor").AddComponent<MeshRenderer>();
                monitor.sharedMaterial = shared;
                feed = Obj("Feed").AddComponent<RoverCameraFeed>();
                feed.roverCamera = cam;
                feed.screenRenderer = monitor;
                feed.fullscreenImage = Ui<UnityEngine.UI.RawImage>("Fullscreen", 640, 360, 1280, 720);
                var lit = Obj("LitMonitor").AddComponent<MeshRenderer>();
                lit.sharedMaterial = new Material(Shader.Find("HDRP/Lit"));
                // This second feed has a lit monitor whose material has no _UnlitColorMap, which
                // produces the warning checked below.
                Obj("LitFeed").AddComponent<RoverCameraFeed>().screenRenderer = lit;
            });
            Host.Frame();
            RenderTexture texture = feed.Texture;
            // The feed texture is 640 × 360 and has been created.
            Assert.Equal((true, 640, 360), (texture.IsCreated(), texture.width, texture.height));
            Assert.Same(texture, cam.targetTexture);
            Assert.Same(texture, monitor.material.GetTexture("_UnlitColorMap"));
            // Only the renderer's instance material gets the texture; the shared material has
            // none.
            Assert.Null(shared.GetTexture("_UnlitColorMap"));
            Assert.Same(texture, feed.fullscreenImage.texture);
            Assert.Contains("[RoverCameraFeed] У материала монитора нет свойства _UnlitColorMap", Log);

            var full = feed.fullscreenImage.gameObject;
            Tap(KeyCode.V);
            // V does nothing until useFullscreenKey is set.
            Assert.False(full.activeSelf);
            feed.useFullscreenKey = true;
            Tap(KeyCode.V);
            Assert.True(full.activeSelf);
            Tap(KeyCode.V);
            Assert.False(full.activeSelf);

            Object.Destroy(feed.gameObject);
            Host.Frame();
            Assert.Null(cam.targetTexture);
            // Destroying the feed clears the camera's target and releases the texture.
            Assert.False(texture.IsCreated());
        }

        /// <summary>
        /// Checks that the grabber freezes the rover while active, picks up the two regolith pieces
        /// on the regolith layer, and then completes the Interact step. It then frees the rover,
        /// moves the player to the exit and unlocks them.
        /// </summary>
        [Fact]
        public void GrabberTakesTheLastRegolithReturnsThePlayerAndCompletesTheStep()
        {
            RoverController rover = null; RoverGrabber grabber = null; FPSController fps = null; QuestUI ui = null;
            Transform exit = null; GameObject first = null;
            Scene(() =>
            {
                Ground();
                rover = Rover();
                fps = Player(new Vector3(10f, 0f, 0f));
                exit = Obj("Exit", new Vector3(-5f, 0f, 2f)).transform;
                // The arm base and joint share one point, (0, 0.8, 0.8), and the claw is 1 m ahead
                // of it at z = 1.8.
                var armBase = Obj("ArmBase", new Vector3(0f, 0.8f, 0.8f), rover.transform);
                var joint = Obj("ArmJoint", new Vector3(0f, 0.8f, 0.8f), armBase.transform);
                // The first piece lies 0.1 m past the claw. The last piece is 1 m to the side of
                // the joint along +x.
                first = Box("Regolith", new Vector3(0f, 0.8f, 1.9f), Vector3.one * 0.2f).gameObject;
                var last = Box("Regolith", new Vector3(1f, 0.8f, 0.8f), Vector3.one * 0.2f).gameObject;
                // Layer 8 matches the grabber's mask 1 << 8.
                first.layer = last.layer = 8;
                ui = Obj("QuestUI").AddComponent<QuestUI>();
                ui.titleText = Ui<TextMeshProUGUI>("Title", 640, 700, 400, 30);
                ui.descriptionText = Ui<TextMeshProUGUI>("Description", 640, 670, 400, 30);
                ui.notificationText = Ui<TextMeshProUGUI>("Note", 640, 400, 400, 30);
                var director = Obj("Quest").AddComponent<QuestDirector>();
                director.ui = ui;
                // With quitOnFinish off, completing the only step does not end the game.
                director.quitOnFinish = false;
                director.steps.Add(new QuestDirector.Step { type = QuestDirector.StepType.Interact, title = "Соберите грунт" });
                var g = grabber = Obj("Grabber").AddComponent<RoverGrabber>();
                g.roverMovement = rover;
                g.roverRb = rover.GetComponent<Rigidbody>();
                g.armBase = armBase.transform;
                g.armJoint = joint.transform;
                g.clawTip = Obj("Claw", new Vector3(0f, 0.8f, 1.8f), joint.transform).transform;
                g.regolithLayer = 1 << 8;
                g.totalRegoliths = 2;
                g.director = director;
                g.questUI = ui;
                g.player = fps;
                g.exitPosition = exit;
            });
            int complete = 0;
            grabber.onCollectionComplete.AddListener(() => complete++);
            Host.Play(2f);
            // The player is locked here, and the test checks that the grabber unlocks them at the
            // end.
            fps.SetMovementLocked(true);
            fps.SetLookLocked(true);

            Tap(KeyCode.G);
            Tap(KeyCode.G); // on and off again: the rover is released
            // Turning the grabber on and off gives the rover back its controller and makes its
            // body non-kinematic again.
            Assert.Equal((true, false), (rover.enabled, grabber.roverRb.isKinematic));
            Tap(KeyCode.G);
            Assert.False(rover.enabled);
            float y = rover.transform.position.y;
            Tap(KeyCode.E);
            // The picked piece has been destroyed; Unity's == null is true for a destroyed object.
            Assert.True(first == null);
            Assert.Equal("Соберите образцы: 1 / 2", ui.descriptionText.text);
            Host.Play(3f); // the frozen rover stays on the ground
            // Over 3 s the frozen rover keeps its height to within 1 mm.
            Assert.Equal(y, rover.transform.position.y, 3);

            // Turning right by 90° swings the claw from +z to +x, which points it at the last
            // piece 1 m from the joint.
            HoldFor(KeyCode.D, 1.5f); // the arm turns 90° to the last piece beside the rover
            Tap(KeyCode.E);
            // The second piece reaches the total of 2. onCollectionComplete fires once and the
            // rover is re-enabled.
            Assert.Equal((1, true), (complete, rover.enabled));
            // The player is moved onto the exit point and unlocked.
            Assert.InRange((exit.position - fps.transform.position).magnitude, 0f, 0.05f);
            Assert.False(Locked(fps));
            Assert.Equal("Этап выполнен!", ui.notificationText.text);
            Host.Play(1.1f);
            Assert.Equal("", ui.titleText.text);
            Assert.False(grabber.roverRb.isKinematic);
            HoldFor(KeyCode.W, 1f);
            // The rover can be driven again afterwards.
            Assert.InRange(rover.Speed, 0.5f, 8f);
        }

        /// <summary>
        /// Checks the predicted arc: it starts 0.4 m above the body, each 0.1 s step follows lunar
        /// gravity, it ends on the ground where the marker is placed, and both are hidden at low
        /// speed.
        /// </summary>
        [Fact]
        public void TrajectoryRunsToTheGroundWithTheMarkerAndHidesWhenSlow()
        {
            Rigidbody body = null; LineRenderer line = null; Transform marker = null;
            Scene(() =>
            {
                Ground();
                body = Obj("Body", new Vector3(0f, 5f, 0f)).AddComponent<Rigidbody>();
                // LunarBody makes the arc use lunar gravity, 1.62 here.
                body.gameObject.AddComponent<LunarBody>();
                line = Obj("Arc").AddComponent<LineRenderer>();
                marker = Obj("Marker").transform;
                var arc = Obj("Predictor").AddComponent<TrajectoryPredictor>();
                arc.body = body;
                arc.line = line;
                arc.landingMarker = marker;
            });
            // Moving sideways at 3 m/s is fast enough for the arc to be shown.
            body.linearVelocity = new Vector3(3f, 0f, 0f);
            Host.Frame();
            Assert.True(line.enabled && marker.gameObject.activeSelf);
            Vector3 start = line.GetPosition(0), end = line.GetPosition(line.positionCount - 1);
            Assert.Equal(body.position + Vector3.up * 0.4f, start);
            Vector3 step = line.GetPosition(1) - start; // one 0.1 s step under lunar gravity
            // With no vertical speed, one step falls 0.5 × 1.62 × 0.1² = 0.0081 m.
            Assert.Equal(body.linearVelocity.y * 0.1f - 0.5f * 1.62f * 0.01f, step.y, 4);
            Assert.Equal(0f, end.y, 3);
            Assert.InRange(end.x - start.x, 6.5f, 9f); // ≈ 3 m/s × √(2 × 5.4 m / 1.62)
            // The marker sits 2 cm above the landing point.
            Assert.Equal(end + Vector3.up * 0.02f, marker.position);

            body.linearVelocity = new Vector3(1f, 0f, 0f);
            Host.Frame();
            // At 1 m/s the arc and marker are hidden.
            Assert.False(line.enabled || marker.gameObject.activeSelf);
        }

        /// <summary>
        /// The gravity settings are added after both bodies, yet both bodies fall at the set
        /// gravity. The gravity scale of each body applies, and mass makes no difference.
        /// </summary>
        [Fact]
        public void LunarBodiesFallAtTheLunarGravitySetFirst()
        {
            Rigidbody rock = null, heavy = null;
            Scene(() =>
            {
                rock = Obj("Rock", new Vector3(0f, 10f, 0f)).AddComponent<Rigidbody>();
                rock.gameObject.AddComponent<LunarBody>();
                heavy = Obj("Heavy", new Vector3(3f, 10f, 0f)).AddComponent<Rigidbody>();
                heavy.mass = 50f;
                heavy.gameObject.AddComponent<LunarBody>().gravityScale = 0.5f;
                Obj("Gravity").AddComponent<LunarGravitySettings>().gravity = 2f;
            });
            Host.Play(1f);
            Assert.Equal(2f, Lunar.G);
            // Velocity divided by elapsed fixed time gives the acceleration. The rock falls at −2
            // and the half-scaled body at −1, even though it weighs 50.
            Assert.InRange(rock.linearVelocity.y / Time.fixedTime, -2.001f, -1.999f);
            Assert.InRange(heavy.linearVelocity.y / Time.fixedTime, -1.001f, -0.999f);
        }

        /// <summary>
        /// Three players walk forward at once. Only the one that walks into a dynamic crate pushes
        /// it: the kinematic wall does not move, and the platform that a player lands on and walks
        /// across is not shoved.
        /// </summary>
        [Fact]
        public void PlayerPushesABodyItWalksIntoButNotKinematicOrLandedOn()
        {
            FPSController pusher = null, lander = null; Rigidbody crate = null, wall = null, platform = null;
            Scene(() =>
            {
                Ground();
                pusher = Player(Vector3.zero);
                // The crate is 1.5 m ahead of the first player.
                crate = Box("Crate", new Vector3(0f, 0.5f, 1.5f), Vector3.one).gameObject.AddComponent<Rigidbody>();
                var other = Player(new Vector3(4f, 0f, 0f));
                wall = Box("Kinematic", new Vector3(4f, 0.5f, 1.5f), Vector3.one).gameObject.AddComponent<Rigidbody>();
                wall.isKinematic = true;
                // This player starts 1.4 m up above the platform and lands on it.
                lander = Player(new Vector3(8f, 1.4f, 0f));
                platform = Box("Platform", new Vector3(8f, 0.2f, 3f), new Vector3(2f, 0.4f, 8f)).gameObject.AddComponent<Rigidbody>();
                foreach (var p in new[] { pusher, other, lander }) p.gameObject.AddComponent<CharacterPush>();
            });
            Host.Hold(KeyCode.W);
            var landerBody = lander.GetComponent<CharacterController>();
            // At most 300 frames are spent waiting for the landing.
            for (int i = 0; i < 300 && !landerBody.isGrounded; i++) Host.Frame();
            Assert.True(landerBody.isGrounded);
            Assert.Equal(Vector3.zero, platform.linearVelocity); // came down onto it: not shoved
            Host.Play(0.3f);
            Assert.Equal((0f, 0f), (crate.linearVelocity.x, crate.linearVelocity.y));
            // The crate moves only along z, at 1.5–2 m/s.
            Assert.InRange(crate.linearVelocity.z, 1.5f, 2.001f);
            Assert.True(crate.position.z > 1.6f);
            Assert.Equal(Vector3.zero, wall.linearVelocity);
            Assert.Equal(Vector3.zero, platform.linearVelocity); // walked across: not shoved
        }

        /// <summary>
        /// Checks five rules. The idle brake is applied only to undriven wheels. Drive availability
        /// scales torque. A drive system sets availability back to 1. Max speed cuts only the
        /// torque that pushes faster, not torque against the motion.
        /// </summary>
        [Fact]
        public void SpeedLimitOnlyAgainstDriveIdleBrakeOnlyUndrivenAndDriveSystemOverrides()
        {
            RoverController rover = null; SubsystemNode drive = null;
            Scene(() =>
            {
                Ground();
                rover = Rover();
                rover.idleBrake = 30f;
                // With a turn share of 1, the inner side gets no drive at all when turning.
                rover.turnShare = 1f;
                drive = Obj("Drive").AddComponent<SubsystemNode>();
            });
            Host.Play(2f);
            // With no input, all four wheels get the 30 idle brake.
            Assert.Equal(Four(30f), Brake(rover));

            rover.driveAvailability = 0.5f;
            Host.Hold(KeyCode.W);
            Host.Hold(KeyCode.D); // left side full drive, right side none
            Host.Play(0.05f);
            // Half availability gives the left side 60 × 0.5 = 30. The right side gets 0, and
            // being undriven it gets the idle brake.
            Assert.Equal(new[] { 30f, 0f, 30f, 0f }, Motor(rover));
            Assert.Equal(new[] { 0f, 30f, 0f, 30f }, Brake(rover));
            rover.driveSystem = drive;
            Host.Play(0.05f);
            // Once a drive system is assigned, availability is back to 1, so the left side gets
            // the full 60.
            Assert.Equal(new[] { 60f, 0f, 60f, 0f }, Motor(rover));
            Assert.Equal(1f, rover.driveAvailability);

            Host.Release(KeyCode.D);
            Host.Play(1f);
            rover.maxSpeed = 1f;
            Host.Play(0.1f);
            Assert.True(rover.Speed > 1f);
            // Above the 1 m/s limit, forward torque is removed.
            Assert.Equal(Four(0f), Motor(rover));
            Host.Release(KeyCode.W);
            Host.Hold(KeyCode.S);
            Host.Play(0.1f);
            Assert.True(rover.Speed > 1f);
            // Reverse torque still applies, because it acts against the motion.
            Assert.Equal(Four(-60f), Motor(rover));
        }

        /// <summary>
        /// Checks two things: only a jump longer than some time between 0.1 s and 0.5 s raises
        /// Landed with its air time, and a tilted rover levels itself while in the air.
        /// </summary>
        [Fact]
        public void LandedOnlyAfterALongJumpAndTheRoverLevelsInTheAir()
        {
            RoverController rover = null; GameObject ground = null;
            Scene(() => { ground = Ground().gameObject; rover = Rover(); });
            var jumps = new List<float>();
            rover.Landed += jumps.Add;
            Host.Play(2f);

            foreach (float gap in new[] { 0.1f, 0.5f })
            {
                ground.SetActive(false);
                // Disabling the ground lets the rover fall for the gap, then it lands again.
                Host.Play(gap);
                Assert.False(rover.IsGrounded);
                ground.SetActive(true);
                Host.Play(0.5f);
                Assert.True(rover.IsGrounded);
            }
            // Only the 0.5 s gap is reported, with an air time of 0.5–0.6 s.
            Assert.InRange(Assert.Single(jumps), 0.5f, 0.6f);

            // The rover is lifted 3 m and rolled 30° so that it has to level itself while in the
            // air.
            rover.Teleport(rover.transform.position + Vector3.up * 3f, Quaternion.Euler(0f, 0f, 30f));
            Host.Play(1f);
            Assert.InRange(Vector3.Angle(rover.transform.up, Vector3.up), 0f, 25f);
            Host.Play(2f);
            Assert.Equal(2, jumps.Count);
            // The landing is the second jump reported, and the rover is now within 2° of upright.
            Assert.InRange(Vector3.Angle(rover.transform.up, Vector3.up), 0f, 2f);
        }

        /// <summary>
        /// Checks that the suspension spring and damper are derived from the rover's mass and the
        /// gravity, that SetGrip sets the friction instead of multiplying it, and that the tyre
        /// visual is drawn at the contact point.
        /// </summary>
        [Fact]
        public void SuspensionAndGripAreTunedFromMassAndLunarGravity()
        {
            RoverController rover = null; Transform visual = null;
            Scene(() =>
            {
                Ground();
                rover = Rover();
                visual = Obj("Tyre").transform;
                rover.wheels[0].visual = visual;
                Obj("Gravity").AddComponent<LunarGravitySettings>().gravity = 2f; // wakes before the rover
            });
            WheelCollider wheel = rover.wheels[0].collider;
            JointSpring spring = wheel.suspensionSpring;
            // The load per wheel is 200 × 2 / 4 = 100. Dividing by 0.5 × 0.3 gives about 666.7,
            // and times 1.5 gives 1000.
            Assert.Equal(1.5f * (200f * 2f / 4f) / (0.5f * 0.3f), spring.spring, 2); // boost × load / (sag × travel)
            // The critical damping is 2 × √(1000 × 50), where 50 kg is the mass on each wheel.
            // Half of it is √50000, about 223.6.
            Assert.Equal(2f * 0.5f * Mathf.Sqrt(spring.spring * 50f), spring.damper, 2);
            Assert.Equal(0.5f, spring.targetPosition);
            // The default grip gives forward stiffness 2 and sideways stiffness 1.2, so sideways
            // is 0.6 × grip.
            Assert.Equal((2f, 1.2f), (wheel.forwardFriction.stiffness, wheel.sidewaysFriction.stiffness));
            rover.SetGrip(1f);
            rover.SetGrip(1f);
            // Calling SetGrip(1) twice gives the same values, so grip is set, not compounded.
            Assert.Equal((1f, 0.6f), (wheel.forwardFriction.stiffness, wheel.sidewaysFriction.stiffness));

            Host.Play(3f); // settled: the tyre is drawn on the ground below its wheel
            // The tyre's centre rests about one radius, 0.3 m, above the ground.
            Assert.InRange(visual.position.y, 0.28f, 0.32f);
            Assert.Equal(wheel.transform.position.x, visual.position.x, 3);
        }

        /// <summary>
        /// Checks a hinge: targets clamp to 0–90°, Toggle goes by the target and not by the current
        /// angle, and the events fire on arrival. It also checks a switch that refuses while
        /// locked, while moving, or when its mode does not allow the move.
        /// </summary>
        [Fact]
        public void HingeKeepsItsLimitsTogglesByTargetAndItsSwitchRefuses()
        {
            PivotHinge lid = null; HingeSwitch sw = null;
            Scene(() =>
            {
                var pivot = Obj("Pivot", new Vector3(0f, 1f, 0f));
                lid = Box("Lid", new Vector3(0f, 1f, 0.5f), new Vector3(1f, 0.05f, 1f)).gameObject.AddComponent<PivotHinge>();
                // The lid turns about −x through a pivot 1 m up, with its centre 0.5 m ahead of
                // the pivot.
                lid.axis = Vector3.left;
                lid.pivotPoint = pivot.transform;
                sw = lid.gameObject.AddComponent<HingeSwitch>();
                sw.hinge = lid;
                sw.locked = true;
            });
            int opened = 0, closed = 0, refused = 0;
            lid.onOpened.AddListener(() => opened++);
            lid.onClosed.AddListener(() => closed++);
            sw.onLockedAttempt.AddListener(() => refused++);

            lid.SetTarget(200f);
            // 200° is clamped to the 90° maximum.
            Assert.Equal(90f, lid.TargetAngle);
            lid.Nudge(-500f);
            // Nudging by −500° is clamped to 0°.
            Assert.Equal(0f, lid.TargetAngle);
            lid.Open();
            Host.Play(0.2f);
            Assert.InRange(lid.Angle, 1f, 45f);
            lid.Toggle(); // by target: it was heading open, so it closes
            Host.Play(2f);
            // Closing fires onClosed once. onOpened never fires, since the lid never reached open.
            Assert.Equal((0, 1), (opened, closed));

            Assert.Equal("Заперто", sw.PromptText);
            sw.Interact();
            // A locked switch reports the attempt and leaves the target at 0.
            Assert.Equal((1, 0f), (refused, lid.TargetAngle));
            sw.Unlock();
            sw.Interact();
            Host.Play(0.2f);
            Assert.False(sw.IsAvailable); // refused while moving
            Host.Play(2f);
            Assert.Equal((1, true), (opened, sw.IsAvailable));
            // Turned 90°, the 0.5 m offset now points up, so the lid centre is at (0, 1.5, 0).
            Assert.InRange((lid.transform.position - new Vector3(0f, 1.5f, 0f)).magnitude, 0f, 1e-3f);
            sw.mode = HingeSwitch.SwitchMode.OpenOnly;
            // OpenOnly is unavailable because the lid is already open.
            Assert.False(sw.IsAvailable); // already open
            sw.mode = HingeSwitch.SwitchMode.CloseOnly;
            Assert.Equal("Закрыть", sw.PromptText);
            sw.Interact();
            Host.Play(2f);
            Assert.Equal(2, closed);
            // After closing, CloseOnly has nothing left to do and reports that it is unavailable.
            Assert.False(sw.IsAvailable);
        }
    }
}
