/*
 * A consumer node that wears out from wrong voltage. It sits in the static All list while enabled,
 * which MissionState.Finish counts for failures, and registers with ElectricSystem from Start.
 * Only during Flight, while powered and not failed, it accumulates stress at mismatch /
 * secondsToFailAtFullMismatch × loadFactor per second. Crossing degradeStartsAt logs and fires
 * onDegraded once; reaching 1 marks it failed, logs, and fires onFailed. A failed node reports
 * unpowered in UpdateState and zero Efficiency until ResetWear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class BoolEvent : UnityEvent<bool> { }

/// <summary>
/// Подсистема корабля, потребитель с износом. Рассчитана на своё напряжение;
/// если в полёте на неё приходит другое, она постепенно изнашивается:
/// сначала сбоит, потом отказывает.
/// </summary>
public class SubsystemNode : ElectricNode
{
    [Header("Требование")]
    [Tooltip("Напряжение, на которое рассчитана подсистема")]
    public float requiredVoltage = 27f;
    [Tooltip("Допуск несовпадения (доля), в пределах которого износа нет")]
    [Range(0f, 0.3f)]
    public float tolerance = 0.05f;

    [Header("Износ")]
    [Tooltip("За сколько секунд подсистема откажет при полном несовпадении (1.0). Реальное время = это число / несовпадение. Например, 12 В вместо 27 В это 0.56, отказ примерно через 270 с при значении 150.")]
    public float secondsToFailAtFullMismatch = 150f;
    [Tooltip("С какого значения износа начинается ухудшение работы")]
    [Range(0.1f, 0.95f)]
    public float degradeStartsAt = 0.5f;
    [Tooltip("Нагрузка (0..1). Ставь 0, когда подсистема не используется")]
    [Range(0f, 1f)]
    public float loadFactor = 1f;

    [Header("События")]
    public BoolEvent onPowerChanged;
    public UnityEvent onDegraded;
    public UnityEvent onFailed;

    private float _stress;
    /// <summary>
    /// Makes the degraded log and event fire once per wear cycle. Only ResetWear clears it.
    /// </summary>
    private bool _degradedSent;
    private bool _failed;

    /// <summary>Износ 0..1, 1 отказ.</summary>
    public float Stress { get { return _stress; } }
    public bool Failed { get { return _failed; } }
    /// <summary>Включена и не сломана, то есть реально работает.</summary>
    public bool IsOn { get { return IsPowered && !_failed; } }

    /// <summary>
    /// Shared by every instance. Added on enable with a duplicate check and removed on disable, so
    /// disabled subsystems are not counted.
    /// </summary>
    public static readonly List<SubsystemNode> All = new List<SubsystemNode>();

    private void OnEnable() { if (!All.Contains(this)) All.Add(this); }
    private void OnDisable() { All.Remove(this); }

    private void Start()
    {
        // Overrides whatever the inspector set: exactly one input and no outputs.
        nodeType = NodeType.Consumer;
        maxInputs = 1;
        maxOutputs = 0;
        if (ElectricSystem.Instance != null) ElectricSystem.Instance.RegisterNode(this);
    }

    private void OnDestroy()
    {
        if (ElectricSystem.Instance != null) ElectricSystem.Instance.UnregisterNode(this);
    }

    public override void UpdateState()
    {
        // A failed node reports unpowered, and only the first input is considered.
        bool powered = !_failed && inputs.Count > 0 && inputs[0].IsPowered;
        SetPowered(powered);
    }

    protected override void OnPowerChanged(bool powered)
    {
        if (onPowerChanged != null) onPowerChanged.Invoke(powered);
    }

    /// <summary>Несовпадение напряжения с требованием, 0 значит сошлось, 1 значит ноль вольт.</summary>
    public float Mismatch
    {
        get
        {
            // Guards the division below against zero.
            if (requiredVoltage <= 0f) return 0f;
            float voltage = GetInputVoltage(0);
            // Relative error clamped to 1. At 27 V required: 12 V gives 0.556 and 0 V gives 1,
            // while 60 V gives 33/27 ≈ 1.22, clamped to 1. Any voltage at double the requirement
            // or more counts the same as no power.
            return Mathf.Min(1f, Mathf.Abs(voltage - requiredVoltage) / requiredVoltage);
        }
    }

    /// <summary>
    /// 1 значит штатная работа, отказ ноль. В зоне износа плавно падает к нулю.
    /// Потребитель может масштабировать свою работу этим числом.
    /// </summary>
    public float Efficiency
    {
        get
        {
            if (_failed) return 0f;
            if (_stress <= degradeStartsAt) return 1f;
            // Falls linearly from 1 to 0 across the wear zone. With degradeStartsAt 0.5 and stress
            // 0.75, InverseLerp gives 0.5, so efficiency is 0.5.
            return 1f - Mathf.InverseLerp(degradeStartsAt, 1f, _stress);
        }
    }

    private void Update()
    {
        // An unpowered node does not wear, even though zero volts would mean full mismatch.
        if (_failed || !IsPowered) return;
        // износ идёт только в полёте
        if (MissionState.Instance == null || !MissionState.Instance.IsFlight) return;

        float mismatch = Mismatch;
        if (mismatch <= tolerance) return;

        // If the setting is 0.01 or less, the rate is 1 per second regardless of mismatch, so
        // failure comes in about 1 / loadFactor seconds.
        float rate = secondsToFailAtFullMismatch > 0.01f ? mismatch / secondsToFailAtFullMismatch : 1f;
        _stress += rate * loadFactor * Time.deltaTime;

        // A single frame can cross both thresholds. The degraded entry is then logged before the
        // failure entry.
        if (!_degradedSent && _stress >= degradeStartsAt)
        {
            _degradedSent = true;
            Log(DisplayName + ": сбои в работе. " + CauseText());
            if (onDegraded != null) onDegraded.Invoke();
        }

        if (_stress >= 1f)
        {
            // Stress is clamped so Stress never exceeds 1.
            _stress = 1f;
            // Failed and IsOn change at once. IsPowered itself changes only when UpdateState runs.
            _failed = true;
            Log(DisplayName + ": отказ. " + CauseText());
            if (onFailed != null) onFailed.Invoke();
        }
    }

    private string CauseText()
    {
        // The "0" format rounds to whole volts.
        return "Питание " + GetInputVoltage(0).ToString("0") + " В вместо "
            + requiredVoltage.ToString("0") + " В.";
    }

    private void Log(string text)
    {
        if (MissionState.Instance != null) MissionState.Instance.AddLog(text);
    }

    /// <summary>Замена отказавшей подсистемы: износ и отказ сбрасываются.</summary>
    public void ResetWear()
    {
        // Clearing the flag lets both the degraded and failed events fire again in the next wear
        // cycle.
        _stress = 0f;
        _degradedSent = false;
        _failed = false;
    }
}
