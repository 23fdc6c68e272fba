using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Фаза миссии.
/// </summary>
public enum MissionPhase
{
    Assembly,
    Test,
    Flight,
    Finished,
}

/// <summary>
/// Исход полёта. Failure: цель миссии не достигнута. Limped: цель достигнута,
/// но часть подсистем отказала. Success: цель достигнута без отказов.
/// </summary>
public enum MissionOutcome
{
    Success,
    Limped,
    Failure,
}

[System.Serializable]
public class MissionPhaseEvent : UnityEvent<MissionPhase> { }
[System.Serializable]
public class MissionOutcomeEvent : UnityEvent<MissionOutcome> { }

/// <summary>
/// Фазы миссии: сборка, тест, полёт, исход. Управление схемой (CircuitInteractor)
/// работает только в фазе сборки, износ подсистем идёт только в полёте.
/// Здесь же время полёта и журнал полёта.
/// </summary>
public class MissionState : MonoBehaviour
{
    /// <summary>
    /// Singleton. A later duplicate destroys only its own component, not the GameObject.
    /// </summary>
    public static MissionState Instance { get; private set; }

    [Header("События для сцены")]
    public MissionPhaseEvent onPhaseChanged;
    public MissionOutcomeEvent onFinished;

    /// <summary>
    /// Подписка из кода. Для Инспектора есть onPhaseChanged и onFinished выше.
    /// </summary>
    public event System.Action<MissionPhase> PhaseChanged;
    public event System.Action<MissionOutcome> Finished;

    [SerializeField] private MissionPhase phase = MissionPhase.Assembly;

    public MissionPhase Phase { get { return phase; } }
    public bool IsFlight { get { return phase == MissionPhase.Flight; } }
    public float FlightTime { get; private set; }
    /// <summary>Исход после полёта; пока миссия идёт, значения нет.</summary>
    public MissionOutcome? Outcome { get; private set; }

    private readonly List<string> _log = new List<string>();
    public IReadOnlyList<string> Log { get { return _log; } }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void Update()
    {
        // Scaled time, so a pause freezes flight time and log stamps.
        if (phase == MissionPhase.Flight) FlightTime += Time.deltaTime;
    }

    public void SetPhase(MissionPhase next)
    {
        // Setting the same phase fires no events.
        if (phase == next) return;
        phase = next;
        if (PhaseChanged != null) PhaseChanged(phase);
        if (onPhaseChanged != null) onPhaseChanged.Invoke(phase);
    }

    public void BeginAssembly() { SetPhase(MissionPhase.Assembly); }
    public void BeginTest() { SetPhase(MissionPhase.Test); }
    /// <summary>
    /// Clears time, log and outcome before the phase change, so PhaseChanged listeners see a fresh
    /// flight.
    /// </summary>
    public void BeginFlight()
    {
        FlightTime = 0f;
        _log.Clear();
        Outcome = null;
        SetPhase(MissionPhase.Flight);
    }

    /// <summary>
    /// Итог по цели миссии и числу отказавших подсистем.
    /// </summary>
    public MissionOutcome Finish(bool goalReached)
    {
        int failed = 0;
        for (int i = 0; i < SubsystemNode.All.Count; i++)
        {
            if (SubsystemNode.All[i] != null && SubsystemNode.All[i].Failed) failed++;
        }
        MissionOutcome outcome;
        if (!goalReached) outcome = MissionOutcome.Failure;
        else outcome = failed == 0 ? MissionOutcome.Success : MissionOutcome.Limped;
        Outcome = outcome;
        SetPhase(MissionPhase.Finished);
        // Outcome is stored and the phase is Finished before listeners run, so they can read both.
        if (Finished != null) Finished(outcome);
        if (onFinished != null) onFinished.Invoke(outcome);
        return outcome;
    }

    /// <summary>Запись в журнал полёта, начало отсчёта с момента BeginFlight.</summary>
    public void AddLog(string text)
    {
        int t = Mathf.FloorToInt(FlightTime);
        // Minutes are not wrapped: 3725 s gives "T+62:05".
        string stamp = "T+" + (t / 60).ToString("00") + ":" + (t % 60).ToString("00");
        _log.Add(stamp + "  " + text);
    }

    public string GetLogText()
    {
        var sb = new StringBuilder();
        for (int i = 0; i < _log.Count; i++)
        {
            if (i > 0) sb.Append('\n');
            sb.Append(_log[i]);
        }
        return sb.ToString();
    }

    public static string OutcomeTitle(MissionOutcome outcome)
    {
        switch (outcome)
        {
            case MissionOutcome.Success: return "Миссия выполнена";
            case MissionOutcome.Limped: return "Миссия выполнена с потерями";
            default: return "Миссия провалена";
        }
    }
}
