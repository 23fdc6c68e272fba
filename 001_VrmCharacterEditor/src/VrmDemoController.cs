/*
 * Moves a VRM humanoid from keyboard input and, while no animator drives it, swings its limbs
 * procedurally. Update turns the movement axes into a horizontal velocity eased toward walk or run
 * speed and turns the root toward the move direction. It then moves through a CharacterController
 * with gravity and jump when one is present, or shifts the transform directly when not. LateUpdate
 * either adds rotations about the character's right axis, driven by a gait phase that advances
 * with distance travelled, or writes back the rest rotations captured in Awake. The _bonesDirty
 * flag ties these together so bones are restored once after procedural animation stops, and again
 * on disable.
 */
using UnityEngine;
using UniVRM10;
using UniHumanoid;

namespace VrmCharacterEditor
{
    [RequireComponent(typeof(Vrm10Instance))]
    [DisallowMultipleComponent]
    public sealed class VrmDemoController : MonoBehaviour
    {
        [Header("Движение")]
        [Tooltip("Скорость шага, м/с")]
        [Range(0f, 5f)]
        public float walkSpeed = 1.5f;

        [Tooltip("Скорость бега (Shift), м/с")]
        [Range(0f, 10f)]
        public float runSpeed = 3.5f;

        [Tooltip("Разгон/торможение, м/с²")]
        [Range(1f, 40f)]
        public float acceleration = 14f;

        [Tooltip("Скорость поворота к направлению движения")]
        [Range(1f, 30f)]
        public float turnSpeed = 10f;

        [Tooltip("Считать WASD относительно камеры, а не мира")]
        public bool cameraRelative = false;

        [Range(0f, 40f)]
        public float gravity = 20f;

        [Tooltip("Высота прыжка, м (0 — без прыжка)")]
        [Range(0f, 3f)]
        public float jumpHeight = 0.7f;

        [Header("Процедурная анимация")]
        [Tooltip("Отключается автоматически, если на модели есть Animator с контроллером")]
        public bool proceduralAnimation = true;

        [Range(0f, 45f)]
        public float legSwing = 26f;

        [Range(0f, 45f)]
        public float armSwing = 16f;

        [Range(0f, 60f)]
        public float kneeBend = 30f;

        [Tooltip("Шагов на метр пути")]
        [Range(0.2f, 3f)]
        public float stride = 1.1f;

        /// <summary>
        /// Horizontal speed only; vertical motion is held separately in _verticalVelocity and is
        /// not part of this value.
        /// </summary>
        public float CurrentSpeed => _velocity.magnitude;

        private Vrm10Instance _vrm;
        private Humanoid _humanoid;
        private CharacterController _controller;
        private Animator _animator;
        private Animation _legacyAnimation;
        private Camera _camera;

        /// <summary>
        /// Bones written by Animate; each is paired by name with the rest local rotation on the
        /// next line, which CaptureBones fills.
        /// </summary>
        private Transform _chest, _head, _leftThigh, _rightThigh, _leftShin, _rightShin, _leftArm, _rightArm, _leftForearm, _rightForearm;
        private Quaternion _chestBase, _headBase, _leftThighBase, _rightThighBase, _leftShinBase, _rightShinBase, _leftArmBase, _rightArmBase, _leftForearmBase, _rightForearmBase;

        private Vector3 _velocity;
        private float _verticalVelocity;
        /// <summary>
        /// Gait phase in radians. It is wrapped back into one cycle once it passes 2π.
        /// </summary>
        private float _phase;
        private bool _bonesCaptured;
        /// <summary>
        /// Set after Animate writes bones and cleared by RestoreBones, so unforced restores happen
        /// only after bones were actually changed.
        /// </summary>
        private bool _bonesDirty;

        private void Awake()
        {
            _vrm = GetComponent<Vrm10Instance>();
            _humanoid = _vrm != null ? _vrm.Humanoid : null;
            _controller = GetComponent<CharacterController>();
            _animator = GetComponent<Animator>();
            _legacyAnimation = GetComponent<Animation>();
            // Must run after _humanoid is assigned, because CaptureBones returns early on a null
            // humanoid. In that case LateUpdate stays on the restore path for the rest of the
            // component's life.
            CaptureBones();
        }

        private void Start()
        {
            _camera = Camera.main;
            // The camera is only read when cameraRelative is on; any camera in the scene serves
            // when there is no main one.
            if (_camera == null) _camera = FindAnyObjectByType<Camera>();
        }

        private void OnDisable()
        {
            // force bypasses the dirty check, so every captured bone goes back to its rest pose on
            // disable.
            RestoreBones(force: true);
            _velocity = Vector3.zero;
            _verticalVelocity = 0f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // A zero delta, for example with time scale 0, would stall the MoveTowards step and
            // the jump integration, so the frame is skipped.
            if (dt <= 0f) return;

            Vector3 input = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));

            // Diagonal keys give (1,0,1), of length about 1.41. Normalizing keeps the diagonal the
            // same as straight input, while smaller analog values are left as they are.
            if (input.sqrMagnitude > 1f) input.Normalize();

            Vector3 forward = Vector3.forward, right = Vector3.right;
            if (cameraRelative && _camera != null)
            {
                forward = Vector3.ProjectOnPlane(_camera.transform.forward, Vector3.up);
                // A camera looking straight down projects to almost nothing, so world forward is
                // used instead.
                if (forward.sqrMagnitude < 0.0001f) forward = Vector3.forward;
                forward.Normalize();
                // With forward (0,0,1) this gives (1,0,0), the right-hand direction in Unity's
                // left-handed axes.
                right = Vector3.Cross(Vector3.up, forward);
            }

            Vector3 moveDir = forward * input.z + right * input.x;
            bool hasInput = moveDir.sqrMagnitude > 0.0001f;

            bool running = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            float targetSpeed = running ? runSpeed : walkSpeed;
            // The direction is normalized, so any non-zero input asks for the full walk or run
            // speed.
            Vector3 targetVelocity = hasInput ? moveDir.normalized * targetSpeed : Vector3.zero;

            // Velocity changes by at most acceleration·dt per frame. At 14 m/s² and 60 fps that is
            // about 0.23 m/s per frame, so 1.5 m/s is reached in about 0.11 s.
            _velocity = Vector3.MoveTowards(_velocity, targetVelocity, acceleration * dt);

            if (hasInput)
            {
                Quaternion look = Quaternion.LookRotation(moveDir, Vector3.up);
                // The factor 1 − e^(−turnSpeed·dt) makes turning independent of frame rate. At
                // turnSpeed 10 and 60 fps it covers about 15% of the remaining angle each frame.
                transform.rotation = Quaternion.Slerp(transform.rotation, look, 1f - Mathf.Exp(-turnSpeed * dt));
            }

            if (_controller != null)
            {
                if (_controller.isGrounded)
                {
                    // A small downward speed keeps each Move pressing into the ground, so
                    // isGrounded stays true on the next frame instead of flickering.
                    if (_verticalVelocity < 0f) _verticalVelocity = -2f;
                    if (jumpHeight > 0.01f && Input.GetKeyDown(KeyCode.Space))
                        _verticalVelocity = Mathf.Sqrt(2f * gravity * jumpHeight);
                }
                else
                {
                    _verticalVelocity -= gravity * dt;
                }

                // Move takes a displacement, so horizontal and vertical velocity are combined and
                // scaled by dt.
                _controller.Move((_velocity + Vector3.up * _verticalVelocity) * dt);
            }
            else
            {
                // Without a controller there is no gravity, jump or collision, only horizontal
                // sliding.
                transform.position += _velocity * dt;
            }
        }

        private void LateUpdate()
        {
            bool hasAnimator = (_animator != null && _animator.runtimeAnimatorController != null)
                            || (_legacyAnimation != null && _legacyAnimation.isPlaying);

            // Any of these conditions hands the bones back to their rest pose. The unforced
            // restore only does work if Animate ran since the last restore.
            if (!proceduralAnimation || hasAnimator || _humanoid == null || !_bonesCaptured)
            {
                RestoreBones(force: false);
                return;
            }

            Animate(Time.deltaTime);
        }

        private void Animate(float dt)
        {
            if (dt <= 0f) return;

            float speed = _velocity.magnitude;
            // Fraction of run speed, from 0 to 1. Walking at 1.5 m/s with runSpeed 3.5 gives about
            // 0.43, and the Max keeps a zero runSpeed from dividing by zero.
            float intensity = Mathf.Clamp01(speed / Mathf.Max(0.01f, runSpeed));
            // speed·stride is cycles per second. At 1.5 m/s and stride 1.1 the phase advances
            // about 1.65 full cycles per second.
            _phase += speed * stride * Mathf.PI * 2f * dt;
            if (_phase > Mathf.PI * 2f) _phase %= Mathf.PI * 2f;

            float legAngle = Mathf.Sin(_phase) * legSwing * intensity;
            // Scales legAngle so the arms peak at armSwing·intensity; the floor of 1 avoids
            // dividing by zero when legSwing is 0.
            float armToLegRatio = armSwing / Mathf.Max(1f, legSwing);

            // Дыхание в покое: плавный сдвиг грудью и головой.
            float breath = Mathf.Sin(Time.time * 1.5f) * (1f - intensity);
            // Breath and sway fade as intensity rises and vanish at full run speed.
            float sway = Mathf.Sin(Time.time * 1.4f) * (1f - intensity);

            // Every bone pitches about the character's world right axis, so all motion stays in
            // the forward-back plane.
            Vector3 axis = transform.right;
            // cos(2·phase) bobs the chest and head once per step, twice per full leg cycle.
            Additive(_chest, _chestBase, sway * 0.9f + Mathf.Cos(_phase * 2f) * 1.2f * intensity, axis);
            Additive(_head, _headBase, sway * 0.6f - Mathf.Cos(_phase * 2f) * 0.8f * intensity, axis);

            // Opposite signs swing the thighs in antiphase.
            Additive(_leftThigh, _leftThighBase, -legAngle, axis);
            Additive(_rightThigh, _rightThighBase, legAngle, axis);

            // Each knee bends on only one half of the cycle, lagging the thigh by 0.6 rad, and
            // keeps a 2°·intensity base bend. The left knee uses positive sine and the right knee
            // negative sine.
            float leftKnee = Mathf.Max(0f, Mathf.Sin(_phase - 0.6f)) * kneeBend * intensity + 2f * intensity;
            float rightKnee = Mathf.Max(0f, -Mathf.Sin(_phase - 0.6f)) * kneeBend * intensity + 2f * intensity;
            Additive(_leftShin, _leftShinBase, leftKnee, axis);
            Additive(_rightShin, _rightShinBase, rightKnee, axis);

            Additive(_leftArm, _leftArmBase, legAngle * armToLegRatio + breath * 1.2f, axis);
            Additive(_rightArm, _rightArmBase, -legAngle * armToLegRatio - breath * 1.2f, axis);

            // Elbows bend from 6° at rest to 11° at full run speed.
            float elbow = 6f + 5f * intensity;
            Additive(_leftForearm, _leftForearmBase, -elbow, axis);
            Additive(_rightForearm, _rightForearmBase, -elbow, axis);

            _bonesDirty = true;
        }

        /// <summary>
        /// Rebuilds the rest world rotation from the parent's current rotation and the captured
        /// local rotation, then applies the extra rotation in world space. The bone is overwritten
        /// each frame rather than rotated further, so offsets do not accumulate. A child set after
        /// its parent inherits the parent's offset.
        /// </summary>
        private static void Additive(Transform bone, Quaternion baseLocal, float degrees, Vector3 axis)
        {
            if (bone == null) return;
            Transform parent = bone.parent;
            Quaternion restWorld = parent != null ? parent.rotation * baseLocal : baseLocal;
            bone.rotation = Quaternion.AngleAxis(degrees, axis) * restWorld;
        }

        private void CaptureBones()
        {
            if (_humanoid == null || _bonesCaptured) return;

            _chest = _humanoid.GetBoneTransform(HumanBodyBones.Chest);
            // Falls back to Spine when no Chest bone is mapped.
            if (_chest == null) _chest = _humanoid.GetBoneTransform(HumanBodyBones.Spine);
            _head = _humanoid.GetBoneTransform(HumanBodyBones.Head);
            _leftThigh = _humanoid.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            _rightThigh = _humanoid.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            _leftShin = _humanoid.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            _rightShin = _humanoid.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            _leftArm = _humanoid.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            _rightArm = _humanoid.GetBoneTransform(HumanBodyBones.RightUpperArm);
            _leftForearm = _humanoid.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            _rightForearm = _humanoid.GetBoneTransform(HumanBodyBones.RightLowerArm);

            // Missing bones get identity here, but Additive and Restore skip null bones, so that
            // value is never applied.
            _chestBase = LocalRotation(_chest);
            _headBase = LocalRotation(_head);
            _leftThighBase = LocalRotation(_leftThigh);
            _rightThighBase = LocalRotation(_rightThigh);
            _leftShinBase = LocalRotation(_leftShin);
            _rightShinBase = LocalRotation(_rightShin);
            _leftArmBase = LocalRotation(_leftArm);
            _rightArmBase = LocalRotation(_rightArm);
            _leftForearmBase = LocalRotation(_leftForearm);
            _rightForearmBase = LocalRotation(_rightForearm);

            // Capture happens only once, so the rest pose is whatever the bones held when Awake
            // ran.
            _bonesCaptured = true;
        }

        private static Quaternion LocalRotation(Transform bone)
        {
            return bone != null ? bone.localRotation : Quaternion.identity;
        }

        private void RestoreBones(bool force)
        {
            if (!_bonesDirty && !force) return;
            // Without a capture the stored rest rotations have never been set.
            if (!_bonesCaptured) return;

            Restore(_chest, _chestBase);
            Restore(_head, _headBase);
            Restore(_leftThigh, _leftThighBase);
            Restore(_rightThigh, _rightThighBase);
            Restore(_leftShin, _leftShinBase);
            Restore(_rightShin, _rightShinBase);
            Restore(_leftArm, _leftArmBase);
            Restore(_rightArm, _rightArmBase);
            Restore(_leftForearm, _leftForearmBase);
            Restore(_rightForearm, _rightForearmBase);

            _bonesDirty = false;
        }

        private static void Restore(Transform bone, Quaternion local)
        {
            if (bone != null) bone.localRotation = local;
        }
    }
}
