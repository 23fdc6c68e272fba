// Stand-in for Unity's Rigidbody (UnityEngine): a point-mass body with inertia taken as mass times
// identity. Forces accumulate and are integrated in Host.StepPhysics; pose lives on the Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        float _mass = 1f;
        Vector3 _centerOfMass;
        bool _useGravity = true;
        bool _isKinematic;
        Vector3 _velocity, _angularVelocity;
        // Accumulated until the next physics step: accelerations (m/s², rad/s²) and instant velocity changes.
        Vector3 _accel, _deltaV, _angAccel, _deltaW;

        public float mass { get => _mass; set => _mass = Math.Max(1e-7f, value); }
        /// Local offset (rotated with the body, not scaled) of the centre of mass from the transform origin.
        public Vector3 centerOfMass { get => _centerOfMass; set => _centerOfMass = value; }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * _centerOfMass;
        public bool useGravity { get => _useGravity; set => _useGravity = value; }
        public bool isKinematic { get => _isKinematic; set => _isKinematic = value; }
        public Vector3 linearVelocity { get => _velocity; set => _velocity = value; }
        /// Radians per second about the axis (same convention as Quaternion.AngleAxis).
        public Vector3 angularVelocity { get => _angularVelocity; set => _angularVelocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(force, mode, ref _accel, ref _deltaV);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(torque, mode, ref _angAccel, ref _deltaW);

        // Force and Impulse are divided by the mass; Acceleration and VelocityChange are not.
        void Add(Vector3 v, ForceMode mode, ref Vector3 accel, ref Vector3 delta)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) v /= _mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) accel += v;
            else delta += v;
        }

        /// Force at a world point: the force plus its torque about the centre of mass.
        internal void AddForceAtPosition(Vector3 force, Vector3 point)
        {
            AddForce(force);
            AddTorque(Vector3.Cross(point - worldCenterOfMass, force));
        }

        internal Vector3 GetPointVelocity(Vector3 point) => _velocity + Vector3.Cross(_angularVelocity, point - worldCenterOfMass);

        /// velocity += (forces/mass + gravity)·dt, then the pose moves; the rotation turns about the centre of mass.
        internal void Integrate(float dt)
        {
            if (!_isKinematic)
            {
                _velocity += _deltaV + (_accel + (_useGravity ? Physics.gravity : Vector3.zero)) * dt;
                _angularVelocity += _deltaW + _angAccel * dt;
                Vector3 com = worldCenterOfMass;
                Quaternion rot = transform.rotation;
                float angle = _angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 1e-6f) rot = (Quaternion.AngleAxis(angle, _angularVelocity) * rot).normalized;
                transform.SetPositionAndRotation(com + _velocity * dt - rot * _centerOfMass, rot);
            }
            _accel = _deltaV = _angAccel = _deltaW = Vector3.zero;
        }

        /// Pushes the body out of every other solid box/sphere it penetrates and removes its velocity into it.
        internal void ResolveContacts(List<(Collider col, Rigidbody body)> world)
        {
            if (_isKinematic) return;
            var own = world.FindAll(w => w.body == this);
            if (own.Count == 0) return;
            for (int pass = 0; pass < 2; pass++)
                foreach (var (mine, _) in own)
                    foreach (var (other, otherBody) in world)
                    {
                        if (otherBody == this) continue;
                        if (!Penetration(mine, other, out Vector3 n, out float depth)) continue;
                        transform.position += n * depth;
                        float into = Vector3.Dot(_velocity, n);
                        if (into < 0f)
                        {
                            _velocity -= n * into;
                            // Plain Coulomb friction (mu 0.6) against the sliding part of the velocity.
                            Vector3 slide = _velocity - n * Vector3.Dot(_velocity, n);
                            float s = slide.magnitude, loss = Math.Min(s, 0.6f * -into);
                            if (s > 1e-6f) _velocity -= slide / s * loss;
                        }
                    }
        }

        /// How `mine` has to move (along n by depth) to leave `other`.
        static bool Penetration(Collider mine, Collider other, out Vector3 n, out float depth)
        {
            n = Vector3.up; depth = 0f;
            if (mine is SphereCollider s)
                return other.SpherePush(s.WorldCenter, s.WorldRadius, out n, out depth, out _);
            if (mine.TryGetBox(out OrientedBox a))
            {
                if (other.TryGetBox(out OrientedBox b)) return PhysicsGeometry.BoxPushBox(a, b, out n, out depth);
                if (other is SphereCollider os && mine.SpherePush(os.WorldCenter, os.WorldRadius, out Vector3 away, out depth, out _))
                {
                    n = -away;
                    return true;
                }
            }
            return false;
        }
    }
}
