/*
 * Drives a wheeled rover with Rigidbody physics under lunar gravity. Each FixedUpdate it adds
 * Lunar.Gravity itself and reads keyboard input, unless input is disabled or the parking brake
 * overrides it. Throttle and steering become motor and brake torque for each wheel, and motor
 * torque is scaled by driveAvailability, which a linked SubsystemNode's Efficiency overwrites
 * every step. It counts grounded wheels to track air time, levels the body while airborne and
 * raises Landed after long enough jumps. Awake saves each wheel's authored friction stiffness so
 * grip scaling never compounds, and can retune the suspension springs to the rover's mass;
 * LateUpdate copies wheel poses onto the visual meshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Управление вездеходом: мотор на каждом колесе, поворот разностью бортов.
/// Смысл учебного шага №1: сила мотора берётся из Efficiency подсистемы Circuit,
/// упало напряжение, робот едет медленнее.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RoverController : MonoBehaviour
{
    /// <summary>
    /// One entry per wheel. Every loop skips an entry with no collider, and left decides the sign
    /// of the steering term.
    /// </summary>
    [Serializable]
    public class Wheel
    {
        public WheelCollider collider;
        [Tooltip("Меш колеса (необязательно). Ось колеса должна совпадать с осью X коллайдера.")]
        public Transform visual;
        [Tooltip("Левый борт. Нужно для поворота разностью моментов.")]
        public bool left;
    }

    /// <summary>
    /// Applied only when the brake key isn't held and a wheel's combined drive is under 0.01 in
    /// magnitude, so it can catch a single wheel in the middle of a turn.
    /// </summary>
    [Tooltip("Лёгкий тормоз, когда игрок не жмёт газ. 0 значит робот катится по инерции (в этом и смысл).")]
    public float idleBrake;

    /// <summary>
    /// Checked after input is read, so it zeroes throttle and steering even while inputEnabled is
    /// true.
    /// </summary>
    [Tooltip("Стояночный тормоз: колёса заторможены, газ игнорируется. Включает RoverOperator в режиме манипулятора и при выходе из-за пульта.")]
    public bool parkingBrake;

    [Header("Колёса")]
    public List<Wheel> wheels = new List<Wheel>();

    [Header("Мотор")]
    [Tooltip("Момент на одно колесо при полном газе, Н·м. Ориентир: 0.8 × сцепление × G × радиус колеса × масса на колесо (для заготовки это около 60). Если больше, колёса буксуют.")]
    public float motorTorque = 60f;
    [Tooltip("Тормозной момент на колесо. Если слишком большой, колёса блокируются и скользят, торможение хуже.")]
    public float brakeTorque = 120f;
    [Tooltip("Мотор не разгоняет робота быстрее этой скорости, м/с")]
    public float maxSpeed = 8f;
    [Tooltip("Доля момента, которая уходит на поворот (разность бортов)")]
    [Range(0.1f, 1f)] public float turnShare = 0.7f;

    [Header("Сцепление")]
    [Tooltip("Общий множитель сцепления. Меньше значит скользит сильнее. В лунной гравитации нужен >1, иначе робот почти не тормозит.")]
    public float gripMultiplier = 2f;
    [Tooltip("Боковое сцепление относительно продольного. Меньше значит проще поворачивать на месте.")]
    [Range(0.1f, 1f)] public float sidewaysGripFactor = 0.6f;

    [Header("Подвеска (подбирается под лунную гравитацию)")]
    public bool autoTuneSuspension = true;
    [Tooltip("Доля хода подвески, которую робот выбирает под своим весом в покое")]
    [Range(0.2f, 0.8f)] public float suspensionSag = 0.5f;
    [Tooltip("Запас жёсткости на посадки после прыжков")]
    public float springBoost = 1.5f;
    [Range(0.1f, 1f)] public float dampingRatio = 0.5f;

    [Header("Устойчивость")]
    public Vector3 centerOfMassLocal = new Vector3(0f, -0.2f, 0f);
    [Tooltip("Ассистент: в воздухе слегка выравнивает робота, чтобы он садился на колёса. 0 выключает. Это нефизично, но помогает читаемости.")]
    public float airLevelAssist = 1.5f;
    public float airAngularDamping = 1f;

    [Header("Ввод")]
    public bool inputEnabled = true;

    [Header("Связь с электрикой (необязательно)")]
    [Tooltip("Подсистема привода из Circuit. Если назначена, её Efficiency управляет мощностью мотора.")]
    public SubsystemNode driveSystem;
    /// <summary>
    /// Multiplies motor torque. When driveSystem is set, this value is overwritten every physics
    /// step, so an edit in the inspector only matters without a driveSystem.
    /// </summary>
    [Range(0f, 1f)] public float driveAvailability = 1f;

    /// <summary>
    /// Jumps shorter than this end silently: AirTime resets but Landed isn't raised.
    /// </summary>
    const float MinAirTimeForLanding = 0.25f;

    /// <summary>
    /// Signed speed along the body's forward axis, negative when reversing, refreshed each
    /// FixedUpdate. Unlike TotalSpeed, it ignores sideways and vertical motion.
    /// </summary>
    public float Speed { get; private set; }
    public bool IsGrounded { get; private set; }
    public float AirTime { get; private set; }
    /// <summary>Полная скорость центра корпуса, м/с (то же, что стрелка на мониторе)</summary>
    public float TotalSpeed => _rb != null ? _rb.linearVelocity.magnitude : 0f;
    /// <summary>Срабатывает при касании грунта: переданное значение — длительность прыжка, с</summary>
    public event Action<float> Landed;

    Rigidbody _rb;
    /// <summary>
    /// Authored stiffness, indexed in step with wheels. ApplyGrip multiplies these values, not the
    /// current ones.
    /// </summary>
    float[] _baseForwardStiffness;
    float[] _baseSidewaysStiffness;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        // Gravity comes only from FixedUpdate, so the body falls freely without gravity while this
        // component is disabled.
        _rb.useGravity = false;
        _rb.centerOfMass = centerOfMassLocal;

        // The base values must be captured before ApplyGrip runs; otherwise the multiplier would
        // scale values that were already scaled.
        _baseForwardStiffness = new float[wheels.Count];
        _baseSidewaysStiffness = new float[wheels.Count];
        for (int i = 0; i < wheels.Count; i++)
        {
            WheelCollider col = wheels[i].collider;
            if (col == null) continue;
            _baseForwardStiffness[i] = col.forwardFriction.stiffness;
            _baseSidewaysStiffness[i] = col.sidewaysFriction.stiffness;
        }
        ApplyGrip();

        if (autoTuneSuspension)
            TuneSuspension();
    }

    void FixedUpdate()
    {
        // Гравитация Луны, а не Unity (по умолчанию -9.81)
        _rb.AddForce(Lunar.Gravity, ForceMode.Acceleration);

        if (driveSystem != null)
            driveAvailability = driveSystem.Efficiency;

        float throttle = 0f;
        float steer = 0f;
        bool brake = false;
        if (inputEnabled)
        {
            throttle = Input.GetAxis("Vertical");
            steer = Input.GetAxis("Horizontal");
            brake = Input.GetKey(KeyCode.Space);
        }
        if (parkingBrake)
        {
            throttle = 0f;
            steer = 0f;
            brake = true;
        }

        Speed = Vector3.Dot(_rb.linearVelocity, transform.forward);

        int grounded = 0;
        for (int i = 0; i < wheels.Count; i++)
        {
            Wheel w = wheels[i];
            WheelCollider col = w.collider;
            if (col == null) continue;

            // Example with turnShare 0.7: throttle 1 and steer 1 give the left wheels 1.7, clamped
            // to 1, and the right wheels 0.3. Throttle 0 and steer 1 give +0.7 and -0.7, so the
            // rover spins in place.
            float side = w.left ? 1f : -1f;
            float drive = Mathf.Clamp(throttle + steer * turnShare * side, -1f, 1f);

            // At maxSpeed, only torque in the current direction of travel is cut. Opposite torque
            // still slows the rover.
            float torque = drive * motorTorque * driveAvailability;
            // На максимальной скорости мотор больше не разгоняет
            if (Mathf.Abs(Speed) >= maxSpeed && Mathf.Sign(drive) == Mathf.Sign(Speed))
                torque = 0f;
            col.motorTorque = torque;
            // The brake key puts the full brakeTorque on every wheel. Example without it: throttle
            // 0.7, steer -1 and turnShare 0.7 leave the left wheels at 0 drive, so only they get
            // idleBrake.
            col.brakeTorque = brake
                ? this.brakeTorque
                : (Mathf.Abs(drive) < 0.01f ? idleBrake : 0f);

            if (col.isGrounded) grounded++;
        }

        bool wasGrounded = IsGrounded;
        // One grounded wheel is enough to count the whole rover as grounded.
        IsGrounded = grounded > 0;
        if (!IsGrounded)
        {
            AirTime += Time.fixedDeltaTime;

            // Чтобы в воздухе робот не переворачивался набок (управление в прыжке
            // иначе невозможно: колёса без груза не опираются и не крутятся)
            if (airLevelAssist > 0f)
            {
                // The cross product is zero when the rover is upright and grows with tilt, so the
                // corrective torque scales with the lean. Subtracting angular velocity times
                // airAngularDamping damps the spin.
                Vector3 axis = Vector3.Cross(transform.up, Vector3.up);
                _rb.AddTorque(axis * airLevelAssist - _rb.angularVelocity * airAngularDamping,
                    ForceMode.Acceleration);
            }
        }
        else
        {
            // wasGrounded limits the event to the first grounded step after a jump.
            if (!wasGrounded && AirTime >= MinAirTimeForLanding)
                Landed?.Invoke(AirTime);
            AirTime = 0f;
        }

    }

    /// <summary>Синхронизирует меши колёс с физикой (в LateUpdate, чтобы совпадало с FPS камеры)</summary>
    void LateUpdate()
    {
        for (int i = 0; i < wheels.Count; i++)
        {
            Wheel w = wheels[i];
            if (w.collider == null || w.visual == null) continue;
            // The pose includes the suspension travel and wheel spin that the WheelCollider
            // computed.
            w.collider.GetWorldPose(out Vector3 pos, out Quaternion rot);
            w.visual.SetPositionAndRotation(pos, rot);
        }
    }

    /// <summary>
    /// Safe to call repeatedly: stiffness is always recomputed from the saved base values.
    /// </summary>
    public void SetGrip(float multiplier)
    {
        gripMultiplier = multiplier;
        ApplyGrip();
    }

    void ApplyGrip()
    {
        for (int i = 0; i < wheels.Count; i++)
        {
            WheelCollider col = wheels[i].collider;
            if (col == null) continue;

            WheelFrictionCurve fwd = col.forwardFriction;
            fwd.stiffness = _baseForwardStiffness[i] * gripMultiplier;
            col.forwardFriction = fwd;

            WheelFrictionCurve side = col.sidewaysFriction;
            // Sideways stiffness gets both factors. For example, base 1, grip 2 and factor 0.6
            // give 1.2, while forward stiffness becomes 2.
            side.stiffness = _baseSidewaysStiffness[i] * gripMultiplier * sidewaysGripFactor;
            col.sidewaysFriction = side;
        }
    }

    /// <summary>
    /// Жёсткость пружины под массу: каждое колесо держит свой вес * G на
    /// ходе (sag * хода). В лунной гравитации Unity-дефолты дают раскачку.
    /// </summary>
    void TuneSuspension()
    {
        int wheelCount = 0;
        foreach (Wheel w in wheels)
            if (w.collider != null) wheelCount++;
        // With no colliders, the springs stay as they are and nothing is divided by zero.
        if (wheelCount == 0) return;

        // The load is split evenly across every wheel that has a collider.
        float weightPerWheel = _rb.mass * Lunar.G / wheelCount;
        float massPerWheel = _rb.mass / wheelCount;

        foreach (Wheel w in wheels)
        {
            WheelCollider col = w.collider;
            if (col == null) continue;

            // Travel is floored at 0.05 so that a zero suspension distance can't produce a zero
            // divisor below.
            float travel = Mathf.Max(0.05f, col.suspensionDistance);
            JointSpring js = col.suspensionSpring;
            // With sag 0.5, the spring's rest target sits at mid-travel.
            js.targetPosition = 1f - suspensionSag;
            // Example: travel 0.2, sag 0.5 and boost 1.5 give spring = 1.5 × weightPerWheel / 0.1,
            // which is 15 times the per-wheel weight per metre.
            js.spring = springBoost * weightPerWheel / (suspensionSag * travel);
            // 2·sqrt(k·m) is the critical damping for that spring and mass. A dampingRatio of 0.5
            // gives half of it.
            js.damper = 2f * dampingRatio * Mathf.Sqrt(js.spring * massPerWheel);
            col.suspensionSpring = js;
        }
    }

    /// <summary>Мгновенно ставит робота в точку и обнуляет его скорость и время полёта</summary>
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        _rb.linearVelocity = Vector3.zero;
        _rb.angularVelocity = Vector3.zero;
        // The transform and the Rigidbody are both set, so the physics pose matches at once.
        transform.SetPositionAndRotation(position, rotation);
        _rb.position = position;
        _rb.rotation = rotation;
        // Air time gathered before the teleport won't count toward the next Landed.
        AirTime = 0f;
    }
}
