/*
 * Runs a sampling arm from two inputs: a yaw hinge nudged in degrees per second, and a Reach value
 * from 0 to 1 that ApplyReach maps onto every reach joint's angle. The caller invokes Drive each
 * frame and ToggleGrab on a key press. BeginStow makes Update ease Reach back to 0 until it
 * arrives or CancelStow is called. Closing the gripper counts as taking a sample only when an
 * overlap sphere at the tip finds a collider on groundMask that isn't part of the rover. Results
 * leave through events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Манипулятор пробоотборника для игрока.
/// Две оси: повернуть корпус (Yaw) и вытянуть стрелу (Reach).
/// Захват проверяется сферой у кончика, а не щипками пальцев по коллайдерам грунта.
/// </summary>
public class RoverManipulator : MonoBehaviour
{
    [Serializable]
    public class ReachJoint
    {
        public PivotHinge hinge;
        [Tooltip("Угол шарнира, когда манипулятор убран (Reach = 0)")]
        public float retractedAngle;
        [Tooltip("Угол шарнира, когда манипулятор вытянут вперёд и вниз (Reach = 1)")]
        public float extendedAngle = 60f;
    }

    [Header("Поворот (A/D)")]
    public PivotHinge yawHinge;
    [Tooltip("Скорость поворота, °/с")]
    public float yawSpeed = 35f;
    public bool invertYaw;

    [Header("Вынос (W/S)")]
    public List<ReachJoint> reachJoints = new List<ReachJoint>();
    [Tooltip("Доля полного хода в секунду. 0.3 значит три с лишним секунды от убранного до вытянутого.")]
    [Min(0.05f)] public float reachSpeed = 0.3f;

    [Header("Захват (E)")]
    [Tooltip("Пустой объект в центре захвата")]
    public Transform tip;
    [Tooltip("Пальцы. Close() у шарнира это закрытие (Closed Angle), Open() открытие. Один палец или несколько.")]
    public List<PivotHinge> gripperFingers = new List<PivotHinge>();
    [Tooltip("Необязательно: комок грунта в захвате, включается при взятом образце")]
    public GameObject sampleVisual;
    [Min(0.02f)] public float grabRadius = 0.15f;
    [Tooltip("Что считается грунтом. Не включай слой самого робота.")]
    public LayerMask groundMask = ~0;

    [Header("Прочее")]
    [Tooltip("Когда игрок вышел из режима манипулятора, стрела сама возвращается в убранное положение")]
    public bool autoStowOnExit = true;

    public float Reach { get; private set; }
    /// <summary>
    /// The arm counts as stowed once Reach drops below 0.02, before it is fully at 0.
    /// </summary>
    public bool IsStowed => Reach < 0.02f;
    public bool HasSample { get; private set; }
    public bool GripperClosed { get; private set; }
    public int SamplesCollected { get; private set; }

    public event Action<Vector3> SampleCollected;
    public event Action<Vector3> SampleReleased;
    /// <summary>Короткая подсказка: пустой захват, образец взят и т.п.</summary>
    public event Action<string> Message;

    /// <summary>
    /// Shared by all instances. A single query examines at most 16 colliders, so any further hits
    /// aren't seen.
    /// </summary>
    static readonly Collider[] OverlapBuffer = new Collider[16];

    Transform _ownerRoot;
    bool _stowing;

    void Awake()
    {
        Rigidbody body = GetComponentInParent<Rigidbody>();
        // The rover's own colliders are those under the nearest parent Rigidbody, or under the
        // hierarchy root if there is none.
        _ownerRoot = body != null ? body.transform : transform.root;
        if (sampleVisual != null) sampleVisual.SetActive(false);
        ApplyReach();
    }

    void Update()
    {
        if (!_stowing) return;
        // Example: with reachSpeed 0.3, stowing from Reach 1 takes about 3.3 s.
        Reach = Mathf.MoveTowards(Reach, 0f, reachSpeed * Time.deltaTime);
        ApplyReach();
        if (Reach <= 0f) _stowing = false;
    }

    /// <summary>Вызывается оператором каждый кадр: ввод по осям поворота и выноса</summary>
    public void Drive(float yawInput, float reachInput)
    {
        // Inputs under 0.01 are ignored so that small axis noise doesn't move the arm.
        if (yawHinge != null && Mathf.Abs(yawInput) > 0.01f)
            yawHinge.Nudge(yawInput * yawSpeed * Time.deltaTime * (invertYaw ? -1f : 1f));

        if (Mathf.Abs(reachInput) > 0.01f)
        {
            // Drive doesn't clear _stowing, so the caller must call CancelStow first or Update
            // keeps pulling Reach back to 0.
            Reach = Mathf.Clamp01(Reach + reachInput * reachSpeed * Time.deltaTime);
            ApplyReach();
        }
    }

    public void BeginStow()
    {
        if (!autoStowOnExit) return;
        _stowing = true;
        // The yaw target is set to 0 once here; Update handles Reach over the following frames.
        if (yawHinge != null) yawHinge.SetTarget(0f);
    }

    public void CancelStow() => _stowing = false;

    public void ToggleGrab()
    {
        if (!GripperClosed)
        {
            // The fingers close and GripperClosed is set whether or not a sample is found, so the
            // next call always opens them.
            GripperClosed = true;
            foreach (PivotHinge finger in gripperFingers)
                if (finger != null) finger.Close();

            if (TipTouchesGround())
            {
                HasSample = true;
                // Only ever increases; releasing a sample doesn't lower it.
                SamplesCollected++;
                if (sampleVisual != null) sampleVisual.SetActive(true);
                SampleCollected?.Invoke(TipPosition());
                Say("Образец грунта взят");
            }
            else
                Say("Захват пуст: опустите манипулятор к грунту");
        }
        else
        {
            GripperClosed = false;
            foreach (PivotHinge finger in gripperFingers)
                if (finger != null) finger.Open();

            // Opening an empty gripper raises no event and no message.
            if (HasSample)
            {
                HasSample = false;
                if (sampleVisual != null) sampleVisual.SetActive(false);
                SampleReleased?.Invoke(TipPosition());
                Say("Образец сброшен");
            }
        }
    }

    /// <summary>Касается ли захват грунта (коллайдер подходящего слоя, не принадлежит роботу)</summary>
    public bool TipTouchesGround()
    {
        if (tip == null) return false;

        int n = Physics.OverlapSphereNonAlloc(tip.position, grabRadius, OverlapBuffer, groundMask,
            QueryTriggerInteraction.Ignore);
        for (int i = 0; i < n; i++)
        {
            Collider c = OverlapBuffer[i];
            if (c == null) continue;
            // Свой корпус не считается грунтом, даже если у него неверный слой
            if (_ownerRoot != null && c.transform.IsChildOf(_ownerRoot)) continue;
            return true;
        }
        return false;
    }

    void ApplyReach()
    {
        for (int i = 0; i < reachJoints.Count; i++)
        {
            ReachJoint joint = reachJoints[i];
            if (joint == null || joint.hinge == null) continue;
            // Example: retracted 0, extended 60 and Reach 0.5 give a target of 30.
            joint.hinge.SetTarget(Mathf.Lerp(joint.retractedAngle, joint.extendedAngle, Reach));
        }
    }

    /// <summary>
    /// Falls back to the arm's own position when tip is missing, so the events still carry a point.
    /// </summary>
    Vector3 TipPosition() => tip != null ? tip.position : transform.position;

    void Say(string text)
    {
        Message?.Invoke(text);
    }

    void OnDrawGizmosSelected()
    {
        if (tip == null) return;
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(tip.position, grabRadius);
    }
}
