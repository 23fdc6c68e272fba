/*
 * Measures the model's velocity and acceleration from frame-to-frame position changes and passes a
 * force opposing them to the VRM spring-bone runtime. Running in LateUpdate at execution order
 * 1500 places it after components with lower order, so the position it reads includes this frame's
 * movement. The first frame after enabling only records the position, and disabling passes a zero
 * force.
 */
using UnityEngine;
using UniGLTF.SpringBoneJobs.Blittables;
using UniVRM10;

namespace VrmCharacterEditor
{
    [RequireComponent(typeof(Vrm10Instance))]
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(1500)]
    public sealed class VrmMotionPhysics : MonoBehaviour
    {
        [Tooltip("Сила сопротивления воздуха: чем больше, тем сильнее волосы отклоняются при ходьбе")]
        [Range(0f, 5f)]
        public float airDrag = 0.8f;

        [Tooltip("Инерция при разгоне/торможении/прыжке")]
        [Range(0f, 1f)]
        public float inertia = 0.04f;

        [Tooltip("Ограничение силы, чтобы телепорт не «срывал» волосы")]
        [Range(0f, 20f)]
        public float maxForce = 5f;

        public bool simulate = true;

        private Vrm10Instance _vrm;
        private Vector3 _lastPosition;
        private Vector3 _lastVelocity;
        private bool _initialized;

        private void Awake()
        {
            _vrm = GetComponent<Vrm10Instance>();
        }

        private void OnEnable()
        {
            // Forces a fresh baseline so time spent disabled is not read as one huge jump in
            // position.
            _initialized = false;
        }

        private void OnDisable()
        {
            Apply(Vector3.zero);
        }

        private void LateUpdate()
        {
            if (!simulate || _vrm == null || _vrm.Runtime == null) return;

            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            Vector3 position = transform.position;
            if (!_initialized)
            {
                _lastPosition = position;
                _lastVelocity = Vector3.zero;
                _initialized = true;
                return;
            }

            // Finite differences over one frame. A steady walk at 1.5 m/s gives an acceleration
            // near zero and a force of 1.2 against the motion at airDrag 0.8.
            Vector3 velocity = (position - _lastPosition) / dt;
            Vector3 acceleration = (velocity - _lastVelocity) / dt;
            _lastPosition = position;
            _lastVelocity = velocity;

            Vector3 force = -velocity * airDrag - acceleration * inertia;
            // A 10 m teleport in a 1/60 s frame reads as 600 m/s; the clamp limits the resulting
            // force to maxForce, while 0 disables the limit.
            if (maxForce > 0f) force = Vector3.ClampMagnitude(force, maxForce);

            Apply(force);
        }

        private void Apply(Vector3 force)
        {
            if (_vrm == null || _vrm.Runtime == null) return;
            try
            {
                // The model's own transform and the computed vector are handed to the spring-bone
                // runtime. Any exception from this call is caught and ignored.
                _vrm.Runtime.SpringBone.SetModelLevel(_vrm.transform,
                    new BlittableModelLevel(force, false, false));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
