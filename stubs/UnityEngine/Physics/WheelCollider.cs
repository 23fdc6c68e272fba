// Stand-in for Unity's WheelCollider (UnityEngine): a suspension ray with a spring, drive, brake and
// tyre grip, simulated in Host.StepPhysics. Queries and body contacts ignore wheels.
//
// Each physics step, per wheel of a body (ray from the collider's position, the top of the suspension
// travel, down the body's -up over radius + suspensionDistance, against solid colliders not of that body):
//   compression c = radius + suspensionDistance - hitDistance (0 = fully extended)
//   spring force  F = max(0, spring * (c - (1 - targetPosition) * suspensionDistance) + damper * dc/dt)
//                 (the damper term capped at what stops dc/dt for the wheel's mass share in one step)
//                 along the body's up, applied at the wheel (force + torque about the centre of mass);
//                 targetPosition 1 = fully extended, 0 = fully compressed; dc/dt from the body's point velocity.
//   drive         motorTorque / radius along the body's forward;
//   brake         opposes the rolling speed: min(brakeTorque / radius, mass share * |speed| / dt);
//                 (drive + brake) is capped by forwardFriction.stiffness * F;
//   sideways      opposes sideways slip (half of the mass share's slip per step), capped by sidewaysFriction.stiffness * F.
//   The tyre forces act at the contact point raised (along up) to the centre of mass height, so they
//   turn the body about its up axis but do not pitch or roll it (no wheelies or roll-overs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        float _radius = 0.5f;
        float _suspensionDistance = 0.3f;
        JointSpring _suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        WheelFrictionCurve _forwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        WheelFrictionCurve _sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        float _motorTorque, _brakeTorque;

        // Result of the last physics step.
        bool _grounded;
        float _extension;   // distance from the top of travel down to the wheel centre
        float _rpm;
        float _spinDegrees;

        public float radius { get => _radius; set => _radius = value; }
        public float suspensionDistance { get => _suspensionDistance; set => _suspensionDistance = value; }
        public JointSpring suspensionSpring { get => _suspensionSpring; set => _suspensionSpring = value; }
        public WheelFrictionCurve forwardFriction { get => _forwardFriction; set => _forwardFriction = value; }
        public WheelFrictionCurve sidewaysFriction { get => _sidewaysFriction; set => _sidewaysFriction = value; }
        public float motorTorque { get => _motorTorque; set => _motorTorque = value; }
        public float brakeTorque { get => _brakeTorque; set => _brakeTorque = value; }
        public bool isGrounded => _grounded;

        internal Vector3 Origin => transform.position;

        Vector3 BodyUp()
        {
            Rigidbody rb = attachedRigidbody;
            return (rb != null ? rb.transform : transform).up;
        }

        /// Wheel centre on its suspension ray (at the contact, or fully extended in the air) and its rotation (the body turned by the spin).
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = Origin - BodyUp() * (_grounded ? _extension : _suspensionDistance);
            quat = transform.rotation * Quaternion.AngleAxis(_spinDegrees, Vector3.right);
        }

        // For trigger overlap only: the wheel as a sphere at its pose.
        internal override float GetSpheres(List<Vector3> centers)
        {
            GetWorldPose(out Vector3 pos, out _);
            centers.Add(pos);
            return _radius;
        }

        internal override bool SpherePush(Vector3 c, float r, out Vector3 n, out float depth, out Vector3 point)
        {
            GetWorldPose(out Vector3 pos, out _);
            return PhysicsGeometry.SpherePushSphere(pos, _radius, c, r, out n, out depth, out point);
        }

        /// One physics step for this wheel on body `rb` (wheelCount = the body's wheels, for the mass share).
        internal void Step(Rigidbody rb, int wheelCount, float dt, List<(Collider col, Rigidbody body)> world)
        {
            Vector3 up = rb.transform.up;
            Vector3 o = Origin;
            float length = _radius + _suspensionDistance;
            _grounded = Physics.NearestHit(world, rb, o, -up, length, out RaycastHit hit);
            _spinDegrees = (_spinDegrees + _rpm * 6f * dt) % 360f;
            if (!_grounded)
            {
                _extension = _suspensionDistance;
                return;
            }
            _extension = Mathf.Clamp(hit.distance - _radius, 0f, _suspensionDistance);

            Vector3 fwd = Vector3.ProjectOnPlane(rb.transform.forward, hit.normal).normalized;
            Vector3 side = Vector3.Cross(hit.normal, fwd);
            Vector3 pv = rb.GetPointVelocity(hit.point);
            float vf = Vector3.Dot(pv, fwd), vs = Vector3.Dot(pv, side);
            _rpm = vf / (2f * Mathf.PI * Math.Max(1e-4f, _radius)) * 60f;
            if (rb.isKinematic) return;

            float compression = length - hit.distance;
            float compressionSpeed = -Vector3.Dot(rb.GetPointVelocity(o), up);
            float share = rb.mass / Math.Max(1, wheelCount);
            float target = (1f - _suspensionSpring.targetPosition) * _suspensionDistance;
            // The damper never does more than stop the compression speed within the step (keeps light bodies stable).
            float damping = _suspensionSpring.damper * compressionSpeed, damperCap = share * Math.Abs(compressionSpeed) / dt;
            float load = Math.Max(0f, _suspensionSpring.spring * (compression - target) + Mathf.Clamp(damping, -damperCap, damperCap));
            rb.AddForceAtPosition(up * load, o);

            float r = Math.Max(1e-4f, _radius);
            float longitudinal = _motorTorque / r;
            if (_brakeTorque > 0f && Math.Abs(vf) > 1e-5f)
                longitudinal -= Math.Sign(vf) * Math.Min(_brakeTorque / r, share * Math.Abs(vf) / dt);
            float grip = Math.Max(0f, _forwardFriction.stiffness) * load;
            longitudinal = Mathf.Clamp(longitudinal, -grip, grip);

            float sideGrip = Math.Max(0f, _sidewaysFriction.stiffness) * load;
            float lateral = Mathf.Clamp(-0.5f * share * vs / dt, -sideGrip, sideGrip);

            // Tyre forces act at the contact raised to the centre of mass height: they yaw the body but never tip it over.
            Vector3 at = hit.point + up * Vector3.Dot(rb.worldCenterOfMass - hit.point, up);
            rb.AddForceAtPosition(fwd * longitudinal + side * lateral, at);
        }
    }
}
