// VRM issue: the avatar's walking (V1), procedural animation (V2), follow camera (V3) and spring
// bone forces (V4), on an avatar built as the avatar scene holds it.
using UniVRM10;
using UnityEngine;
using VrmCharacterEditor;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Each test builds its scene inside a Scene callback, drives it with Host key holds, presses
    /// and frames, then asserts on transforms, speeds and spring forces.
    /// </summary>
    public class VrmTests : EngineTest
    {
        [Fact]
        public void AvatarWalksRunsTurnsAndJumps()
        {
            VrmDemoController avatar = null;
            // The avatar is assigned inside the callback, so it is declared null first and read
            // only after Scene has returned.
            Scene(() => { Ground(); avatar = Avatar(Vector3.zero, controller: true); });
            Host.Hold(KeyCode.W);
            Host.Hold(KeyCode.D);
            // One second of W plus D gives the speed time to settle at the walk value.
            Host.Play(1f);
            // A diagonal walks at walk speed and faces its motion.
            Assert.Equal(1.5f, avatar.CurrentSpeed, 3);
            // W and D together ask for +z and +x, a direction whose yaw is atan2(1, 1) = 45°.
            Assert.Equal(45f, avatar.transform.eulerAngles.y, 1);
            Assert.InRange(avatar.transform.position.y, -0.01f, 0.01f);

            Host.Hold(KeyCode.LeftShift);
            Host.Frame();
            // Holding Shift for one 1/60 s frame at 14 per second squared moves the speed from 1.5
            // to about 1.733, short of the run speed.
            Assert.Equal(1.5f + 14f / 60f, avatar.CurrentSpeed, 3); // acceleration limits the change
            Host.Play(1f);
            // Covering 1.5 to 3.5 at 14 per second squared takes about 0.14 s, so after one second
            // the speed sits at the run value.
            Assert.Equal(3.5f, avatar.CurrentSpeed, 3);

            Host.Release(KeyCode.W);
            Host.Release(KeyCode.D);
            Host.Release(KeyCode.LeftShift);
            // Half a second with no input lets the avatar stop and settle before grounding is
            // checked.
            Host.Play(0.5f);
            var cc = avatar.GetComponent<CharacterController>();
            Assert.True(cc.isGrounded);
            Host.Press(KeyCode.Space);
            float peak = 0f;
            // Thirty frames cover the rise, so the highest y seen is the jump's peak.
            for (int i = 0; i < 30; i++) { Host.Frame(); peak = Mathf.Max(peak, avatar.transform.position.y); }
            Assert.InRange(peak, 0.6f, 0.75f);
            // A further second brings the avatar back down onto the ground.
            Host.Play(1f);
            Assert.True(cc.isGrounded);
            Assert.InRange(avatar.transform.position.y, -0.01f, 0.01f);
        }

        [Fact]
        public void WalkingSwingsThighsAndShinsFromTheRestPoseUntilDisabled()
        {
            VrmDemoController avatar = null;
            Scene(() => avatar = Avatar(Vector3.zero));
            Transform thigh = Bone(avatar, "LeftUpperLeg"), shin = Bone(avatar, "LeftLowerLeg");
            Quaternion thighRest = thigh.localRotation, shinRest = shin.localRotation;
            Host.Hold(KeyCode.W);
            // Sixty frames sample the largest swing of each bone away from its rest rotation.
            float thighMax = 0f, shinMax = 0f;
            for (int i = 0; i < 60; i++)
            {
                Host.Frame();
                thighMax = Mathf.Max(thighMax, Quaternion.Angle(thigh.localRotation, thighRest));
                shinMax = Mathf.Max(shinMax, Quaternion.Angle(shin.localRotation, shinRest));
            }
            // At walk speed (intensity 1.5/3.5) the thigh swings up to 26° * 0.43, the knee bends up to 30° * 0.43 + 0.86°.
            Assert.InRange(thighMax, 10f, 11.2f);
            Assert.InRange(shinMax, 12f, 13.8f);

            // The rest pose must be back right after disabling, with no frame run in between.
            avatar.enabled = false;
            Assert.Equal(0f, Quaternion.Angle(thigh.localRotation, thighRest), 2);
            Assert.Equal(0f, Quaternion.Angle(shin.localRotation, shinRest), 2);
        }

        [Fact]
        public void ASpineStandsInForAMissingChestAndAnAnimatorControllerKeepsTheBones()
        {
            VrmDemoController noChest = null, animated = null;
            Scene(() =>
            {
                // With chest false the head and arms hang from the spine, so the idle sway has to
                // land on the spine.
                noChest = Avatar(new Vector3(-5f, 0f, 0f), chest: false);
                // Placing the avatars 10 units apart keeps the two from touching.
                animated = Avatar(new Vector3(5f, 0f, 0f));
                animated.gameObject.AddComponent<Animator>();
            });
            Transform spine = Bone(noChest, "Spine");
            Quaternion spineRest = spine.localRotation;
            Host.Play(1f);
            // Idle sway tilts the chest, here the spine, by up to 0.9°.
            Assert.InRange(Quaternion.Angle(spine.localRotation, spineRest), 0.5f, 0.9f);

            // An Animator without a controller leaves the procedural animation on; one with a
            // controller puts the rest pose back once and then leaves the bones to it.
            Transform thigh = Bone(animated, "RightUpperLeg");
            Quaternion thighRest = thigh.localRotation;
            Host.Hold(KeyCode.W);
            Host.Play(0.3f);
            // A swing above 1° shows the procedural walk still runs while the Animator has no
            // controller.
            Assert.True(Quaternion.Angle(thigh.localRotation, thighRest) > 1f);
            animated.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            // One frame after a controller is set, the thigh is back at its rest rotation.
            Host.Frame();
            Assert.Equal(0f, Quaternion.Angle(thigh.localRotation, thighRest), 2);
            Quaternion posed = Quaternion.Euler(20f, 0f, 0f);
            thigh.localRotation = posed;
            // A hand-set pose survives 0.3 s of held W, so the controller no longer writes the
            // bones.
            Host.Play(0.3f);
            Assert.Equal(0f, Quaternion.Angle(thigh.localRotation, posed), 2);
        }

        [Fact]
        public void CameraRelativeInputTurnsWithTheCameraButNotWhenItLooksStraightDown()
        {
            VrmDemoController avatar = null;
            Camera cam = null;
            Scene(() =>
            {
                avatar = Avatar(Vector3.zero);
                avatar.cameraRelative = true;
                cam = Obj("Main Camera", new Vector3(0f, 10f, 0f)).AddComponent<Camera>();
                cam.tag = "MainCamera";
                // A 30° pitch and 90° yaw give the camera a forward whose ground part points along
                // +x, so W should move the avatar along +x with no z.
                cam.transform.rotation = Quaternion.Euler(30f, 90f, 0f);
            });
            Host.Hold(KeyCode.W);
            Host.Play(1f);
            Host.Release(KeyCode.W);
            // Releasing W and waiting lets the avatar stop, making p a fixed reference for the
            // next leg.
            Host.Play(0.5f);
            Vector3 p = avatar.transform.position;
            Assert.True(p.x > 1f);
            Assert.Equal(0f, p.z, 3);

            // Pitched to 90° the camera's forward has no ground part, and the test expects W to
            // move along world +z while x stays at p.x.
            cam.transform.rotation = Quaternion.Euler(90f, 90f, 0f);
            Host.Hold(KeyCode.W);
            Host.Play(1f);
            Assert.Equal(p.x, avatar.transform.position.x, 3);
            Assert.True(avatar.transform.position.z > 1f);
        }

        [Fact]
        public void FollowCameraKeepsItsOffsetAndLooksAtLookHeight()
        {
            Transform target = null, other = null;
            VrmFollowCamera follow = null;
            Scene(() =>
            {
                target = Avatar(Vector3.zero).transform;
                other = Obj("Other", new Vector3(10f, 0f, 0f)).transform;
                // Against the target at the origin, the start offset from this camera position is
                // (0, 1.5, -3).
                var cam = Obj("Main Camera", new Vector3(0f, 1.5f, -3f));
                cam.AddComponent<Camera>();
                follow = cam.AddComponent<VrmFollowCamera>();
                follow.target = target;
            });
            Host.Frame();
            target.position = new Vector3(3f, 0f, 5f);
            Host.Frame();
            Vector3 cam = follow.transform.position;
            // One frame after the target jumps to (3, 0, 5), the camera has moved only part of the
            // way toward (3, 1.5, 2).
            Assert.True(cam.x > 0.1f && cam.x < 2.9f); // smoothed on the way
            Host.Play(2f);
            // After two seconds the camera sits at target (3, 0, 5) plus offset (0, 1.5, -3).
            AssertNear(new Vector3(3f, 1.5f, 2f), follow.transform.position);
            // The camera aims at a point 1.2 above the target, and the test allows 0.1° of error.
            Vector3 look = (target.position + Vector3.up * 1.2f - follow.transform.position).normalized;
            Assert.True(Vector3.Angle(look, follow.transform.forward) < 0.1f);

            // SetTarget takes the offset again from where the camera stands.
            follow.SetTarget(other);
            Host.Frame();
            // The new offset from Other at (10, 0, 0) is (-7, 1.5, 2), so the camera stays at (3,
            // 1.5, 2).
            AssertNear(new Vector3(3f, 1.5f, 2f), follow.transform.position);
            other.position += Vector3.forward;
            Host.Play(2f);
            // Moving Other one unit along +z carries the camera to (3, 1.5, 3).
            AssertNear(new Vector3(3f, 1.5f, 3f), follow.transform.position);

            // Without the start offset the `offset` field places the camera.
            follow.useInitialOffset = false;
            Host.Play(2f);
            AssertNear(other.position + follow.offset, follow.transform.position);
        }

        [Fact]
        public void SpringBonesGetDragClampedOnATeleportAndZeroWhenDisabled()
        {
            VrmDemoController avatar = null;
            Scene(() => avatar = Avatar(Vector3.zero));
            var physics = avatar.gameObject.GetComponent<VrmMotionPhysics>();
            var springs = avatar.GetComponent<Vrm10Instance>().Runtime.SpringBone;
            Host.Hold(KeyCode.W);
            Host.Play(1f);
            // Steady walk: -velocity * airDrag, no acceleration.
            AssertNear(new Vector3(0f, 0f, -1.5f * 0.8f), springs.GetModelLevel(avatar.transform).ExternalForce);

            // A 100-unit jump within one frame reads as a huge velocity along +x.
            avatar.transform.position += new Vector3(100f, 0f, 0f);
            Host.Frame();
            Vector3 force = springs.GetModelLevel(avatar.transform).ExternalForce;
            // However large that velocity, the force magnitude is capped at 5 and points back
            // along -x.
            Assert.Equal(5f, force.magnitude, 3);
            Assert.True(force.x < -4.9f);

            physics.enabled = false;
            // The force reads zero straight after disabling, with no frame run.
            Assert.Equal(Vector3.zero, springs.GetModelLevel(avatar.transform).ExternalForce);
            // The first frame after enabling only records where the avatar stands.
            physics.enabled = true;
            Host.Frame();
            Assert.Equal(Vector3.zero, springs.GetModelLevel(avatar.transform).ExternalForce);
        }

        /// <summary>
        /// Two vectors count as equal when they lie within 0.01 units of each other.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual)
            => Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");

        /// <summary>
        /// Enum.Parse throws on a name that is not a HumanBodyBones member, so a misspelt bone name
        /// fails the test at once.
        /// </summary>
        static Transform Bone(Component avatar, string name) => avatar.GetComponent<UniHumanoid.Humanoid>().GetBoneTransform(System.Enum.Parse<HumanBodyBones>(name));

        /// <summary>An avatar as the avatar scene holds it: humanoid bones below a root with
        /// Vrm10Instance, VrmDemoController and VrmMotionPhysics.</summary>
        static VrmDemoController Avatar(Vector3 position, bool controller = false, bool chest = true)
        {
            // The root sits at position, and each bone below it is placed at an offset from that
            // position: hips at 1, spine at 1.1, chest at 1.3 and head at 1.7.
            var root = Obj("Avatar", position);
            root.AddComponent<UniHumanoid.Humanoid>();
            Transform hips = Obj("Hips", position + Vector3.up, root.transform).transform;
            Transform spine = Obj("Spine", position + new Vector3(0f, 1.1f, 0f), hips).transform;
            // Without a chest, the spine serves as the parent of the head and arms.
            Transform upper = chest ? Obj("Chest", position + new Vector3(0f, 1.3f, 0f), spine).transform : spine;
            Obj("Head", position + new Vector3(0f, 1.7f, 0f), upper);
            // x = -0.1 builds the left side and x = 0.1 the right, so the legs stand 0.1 off
            // centre, the upper arms 0.2 and the lower arms 0.4.
            foreach (float x in new[] { -0.1f, 0.1f })
            {
                string side = x < 0f ? "Left" : "Right";
                // The inner call creates the upper leg at height 1 under the hips, and the lower
                // leg at 0.55 is created under it.
                Obj(side + "LowerLeg", position + new Vector3(x, 0.55f, 0f), Obj(side + "UpperLeg", position + new Vector3(x, 1f, 0f), hips).transform);
                Obj(side + "LowerArm", position + new Vector3(4f * x, 1.6f, 0f), Obj(side + "UpperArm", position + new Vector3(2f * x, 1.6f, 0f), upper).transform);
            }
            root.AddComponent<Vrm10Instance>();
            // Only avatars built with controller true get a CharacterController, with its centre
            // raised one unit.
            if (controller) root.AddComponent<CharacterController>().center = Vector3.up;
            root.AddComponent<VrmMotionPhysics>();
            // VrmDemoController is added last and returned, so its siblings can be reached through
            // GetComponent.
            return root.AddComponent<VrmDemoController>();
        }
    }
}
