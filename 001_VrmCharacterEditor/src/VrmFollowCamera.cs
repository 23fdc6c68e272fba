/*
 * Keeps a camera at an offset from a target and aims it at a point lookHeight above the target's
 * root, with frame-rate-independent smoothing. The offset is either the inspector value or the
 * camera-to-target offset recorded the first time a target is seen, in Start or in the first
 * LateUpdate after SetTarget.
 */
using UnityEngine;

namespace VrmCharacterEditor
{
    [DisallowMultipleComponent]
    public sealed class VrmFollowCamera : MonoBehaviour
    {
        public Transform target;

        [Tooltip("Смещение от модели, если нужно задать вручную")]
        public Vector3 offset = new Vector3(0f, 1.2f, 1.4f);

        [Tooltip("Использовать положение камеры на момент старта вместо offset")]
        public bool useInitialOffset = true;

        [Tooltip("Высота точки, на которую смотрит камера (от корня модели)")]
        [Range(0f, 2.5f)]
        public float lookHeight = 1.2f;

        [Tooltip("Плавность; 0 — жёсткая привязка")]
        [Range(0f, 30f)]
        public float smooth = 8f;

        private Vector3 _initialOffset;
        private bool _hasInitialOffset;

        // Явное обновление цели, когда модель спавнится в рантайме.
        public void SetTarget(Transform value)
        {
            target = value;
            // Clearing the flag makes the next LateUpdate record the offset from the camera's
            // current position relative to the new target.
            _hasInitialOffset = false;
        }

        private void Start()
        {
            if (!_hasInitialOffset && target != null)
            {
                _initialOffset = transform.position - target.position;
                _hasInitialOffset = true;
            }
        }

        private void LateUpdate()
        {
            if (target == null) return;
            if (!_hasInitialOffset)
            {
                _initialOffset = transform.position - target.position;
                _hasInitialOffset = true;
            }

            Vector3 currentOffset = useInitialOffset ? _initialOffset : offset;
            Vector3 desired = target.position + currentOffset;

            // 1 − e^(−smooth·dt) gives the fraction of the remaining gap closed this frame. For
            // smooth 8 at 60 fps this is about 0.125, and smooth 0 snaps at once.
            float blend = smooth <= 0f ? 1f : 1f - Mathf.Exp(-smooth * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, desired, blend);

            Vector3 look = target.position + Vector3.up * lookHeight - transform.position;
            // LookRotation needs a non-zero direction, so rotation is left unchanged when the
            // camera sits on the look point.
            if (look.sqrMagnitude < 1e-6f) return;

            Quaternion desiredRot = Quaternion.LookRotation(look, Vector3.up);
            transform.rotation = smooth <= 0f
                ? desiredRot
                : Quaternion.Slerp(transform.rotation, desiredRot, blend);
        }
    }
}
