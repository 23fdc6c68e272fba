using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Универсальный шарнир: петля, рычаг, дверца, подвес камеры.
///
/// Здесь всё считается вокруг точки вращения: <see cref="pivotPoint"/> — точка в
/// мировых координатах, <see cref="axis"/> — ось в локальных координатах объекта. Деталь
/// поворачивается и сдвигается так, чтобы эта точка стояла на месте.
///
/// Интерфейс для других скриптов: Open / Close / Toggle.
/// </summary>
[DisallowMultipleComponent]
public class PivotHinge : MonoBehaviour
{
    [Header("Ось и точка вращения")]
    [Tooltip("Ось вращения в локальных координатах этого объекта (в положении, в котором собрана модель)")]
    public Vector3 axis = Vector3.up;

    [Tooltip("Необязательно: пустой объект в точке петли. Если пусто, вращение идёт вокруг pivot самого объекта.")]
    public Transform pivotPoint;

    [Header("Пределы, градусы от положения модели")]
    public float minAngle;
    public float maxAngle = 90f;

    [Header("Открыто и закрыто (для крышек, дверец, пальцев)")]
    [Tooltip("Угол «открыто». Должен лежать между Min и Max, иначе будет обрезан.")]
    public float openAngle = 90f;

    [Tooltip("Угол «закрыто». Должен лежать между Min и Max, иначе будет обрезан.")]
    public float closedAngle;

    public bool startOpen;

    [Header("Движение")]
    [Tooltip("Время сглаживания: больше значит тяжелее и плавнее. Для большой крышки 0.5-0.8, для подвеса камеры 0.1.")]
    [Min(0.01f)] public float smoothTime = 0.25f;

    [Tooltip("Максимальная угловая скорость, °/с")]
    [Min(1f)] public float maxSpeed = 90f;

    [Header("Звук (необязательно)")]
    public AudioSource audioSource;
    public AudioClip openClip;
    public AudioClip closeClip;

    [Header("События")]
    [Tooltip("Вызывается, когда после Open() шарнир дошёл до Open Angle")]
    public UnityEvent onOpened;

    [Tooltip("Вызывается, когда после Close() шарнир дошёл до Closed Angle")]
    public UnityEvent onClosed;

    // Текущий угол и цель, градусы вокруг axis
    private float _angle;
    private float _target;
    private float _velocity;
    private bool _notify;
    private bool _initialized;

    // Исходное положение в координатах родителя
    private Vector3 _restPosition;
    private Quaternion _restRotation;

    // Точка вращения и ось в координатах родителя, считаются один раз
    private Vector3 _pivotInParent;
    private Vector3 _axisInParent;

    public float Angle
    {
        get { EnsureInit(); return _angle; }
    }

    public float TargetAngle
    {
        get { EnsureInit(); return _target; }
    }

    public bool IsMoving
    {
        // Still moving while more than 0.05° from target or faster than 1°/s.
        get { EnsureInit(); return Mathf.Abs(_angle - _target) > ArriveTolerance || Mathf.Abs(_velocity) > 1f; }
    }

    public bool IsOpen
    {
        // Compares with the raw openAngle, not the clamped one, so an out-of-range openAngle never
        // reads as open.
        get { EnsureInit(); return Mathf.Abs(_angle - openAngle) < StateTolerance; }
    }

    public bool IsClosed
    {
        get { EnsureInit(); return Mathf.Abs(_angle - closedAngle) < StateTolerance; }
    }

    private const float ArriveTolerance = 0.05f;
    private const float StateTolerance = 0.5f;

    /// <summary>Открыть до openAngle. Можно звать повторно: пока едет, перенацелится.</summary>
    public void Open()
    {
        EnsureInit();
        // The sound plays only when the target actually changes, so repeated Open calls stay
        // silent.
        if (!IsTarget(openAngle)) Play(openClip);
        SetTargetInternal(openAngle, notify: true);
    }

    /// <summary>Закрыть до closedAngle.</summary>
    public void Close()
    {
        EnsureInit();
        if (!IsTarget(closedAngle)) Play(closeClip);
        SetTargetInternal(closedAngle, notify: true);
    }

    /// <summary>Переключить: закрыто &lt;-&gt; открыто, с любой точки.</summary>
    public void Toggle()
    {
        EnsureInit();
        // Toggle decides by the target, not the current angle, so a press mid-swing reverses it.
        if (IsTarget(openAngle)) Close();
        else Open();
    }

    /// <summary>Произвольная цель без событий. Угол зажимается в пределы.</summary>
    public void SetTarget(float angle)
    {
        EnsureInit();
        SetTargetInternal(angle, notify: false);
    }

    /// <summary>Сдвинуть цель на delta градусов: так крутят рычагом или колёсиком мыши.</summary>
    public void Nudge(float delta)
    {
        EnsureInit();
        SetTargetInternal(_target + delta, notify: false);
    }

    /// <summary>Переставить сразу, без движения: на загрузку сцены, на сброс задачи.</summary>
    public void SnapTo(float angle)
    {
        EnsureInit();
        // Sets angle and target together, so Update skips and no arrival event fires.
        _angle = _target = Mathf.Clamp(angle, minAngle, maxAngle);
        _velocity = 0f;
        _notify = false;
        Apply();
    }

    private void Awake()
    {
        EnsureInit();
    }

    private void OnValidate()
    {
        if (maxAngle < minAngle) maxAngle = minAngle;
        if (smoothTime < 0.01f) smoothTime = 0.01f;
    }

    /// <summary>
    /// Берём положение модели за нулевой угол и ставим деталь в начальный угол.
    /// </summary>
    private void EnsureInit()
    {
        if (_initialized) return;
        // Set before the work below, so property getters called from inside cannot re-enter.
        _initialized = true;

        Vector3 localAxis = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.up;

        // The pose at first init is taken as angle zero; init after the part has moved shifts
        // every angle.
        _restPosition = transform.localPosition;
        _restRotation = transform.localRotation;

        // Local axis turned into parent space using the rest rotation, stored once.
        _axisInParent = _restRotation * localAxis;
        if (pivotPoint != null)
        {
            Vector3 pivotWorld = pivotPoint.position;
            // Without a parent, world space is parent space.
            _pivotInParent = transform.parent != null ? transform.parent.InverseTransformPoint(pivotWorld) : pivotWorld;
        }
        else
        {
            _pivotInParent = _restPosition;
        }

        // Start angle is clamped into limits before the first Apply.
        float start = startOpen ? openAngle : closedAngle;
        _angle = _target = Mathf.Clamp(start, minAngle, maxAngle);
        _velocity = 0f;
        Apply();
    }

    private bool IsTarget(float angle)
    {
        return Mathf.Abs(_target - Mathf.Clamp(angle, minAngle, maxAngle)) < StateTolerance;
    }

    private void SetTargetInternal(float angle, bool notify)
    {
        _target = Mathf.Clamp(angle, minAngle, maxAngle);
        _notify = notify;
    }

    private void Update()
    {
        if (!_initialized) return;
        // Exact equality holds after arrival snaps, so a resting hinge costs nothing per frame.
        if (_angle == _target && _velocity == 0f) return;

        _angle = Mathf.SmoothDamp(_angle, _target, ref _velocity, smoothTime, maxSpeed);

        // Snaps to target once close and slow, so SmoothDamp's endless tail ends and Arrived fires
        // once.
        if (Mathf.Abs(_angle - _target) < ArriveTolerance && Mathf.Abs(_velocity) < 1f)
        {
            _angle = _target;
            _velocity = 0f;
            Apply();
            Arrived();
        }
        else
        {
            Apply();
        }
    }

    /// <summary>
    /// Поворачивает деталь из исходного положения на _angle вокруг _axisInParent так,
    /// чтобы _pivotInParent оставалась на месте.
    /// </summary>
    private void Apply()
    {
        Quaternion rot = Quaternion.AngleAxis(_angle, _axisInParent);
        transform.localRotation = rot * _restRotation;
        // Rotating the offset from the pivot keeps the pivot fixed, e.g. a 90° turn around Y moves
        // offset (1,0,0) to (0,0,-1).
        transform.localPosition = _pivotInParent + rot * (_restPosition - _pivotInParent);
    }

    private void Arrived()
    {
        if (!_notify) return;
        _notify = false;

        // Compares with clamped angles, matching the value the target was clamped to.
        if (Mathf.Abs(_target - Mathf.Clamp(openAngle, minAngle, maxAngle)) < StateTolerance)
        {
            if (onOpened != null) onOpened.Invoke();
        }
        else if (Mathf.Abs(_target - Mathf.Clamp(closedAngle, minAngle, maxAngle)) < StateTolerance)
        {
            if (onClosed != null) onClosed.Invoke();
        }
    }

    /// <summary>Проигрывает клип, если есть и источник, и клип.</summary>
    private void Play(AudioClip clip)
    {
        if (audioSource != null && clip != null) audioSource.PlayOneShot(clip);
    }

    // Ось и точка вращения, чтобы не настраивать шарнир вслепую.

    private void OnDrawGizmosSelected()
    {
        Vector3 localAxis = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.up;
        Vector3 pivot = pivotPoint != null ? pivotPoint.position : transform.position;
        Vector3 worldAxis = transform.TransformDirection(localAxis);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(pivot - worldAxis * 0.3f, pivot + worldAxis * 0.3f);
        Gizmos.DrawWireSphere(pivot, 0.03f);
    }

    [ContextMenu("Тест: открыть")]
    private void TestOpen()
    {
        if (Application.isPlaying) Open();
    }

    [ContextMenu("Тест: закрыть")]
    private void TestClose()
    {
        if (Application.isPlaying) Close();
    }
}
