/*
 * Seats the player at a rover control console and sends keyboard and mouse input to the rover, its
 * camera head, lamp and arm according to Mode. Engage locks the player, enables rover input and
 * starts a camera move from the player's view to seatView. Disengage reverses this: it leaves Arm
 * mode first so the arm begins stowing, and it sets the parking brake from brakeOnExit. In Arm
 * mode, rover input is off and the brake is on, so the same Horizontal and Vertical axes move the
 * arm instead. Messages from the arm and from this class share one timed text line and the Message
 * event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Игрок садится за пульт.
/// Режим робота (Drive) плюс режим манипулятора (Arm); фонарь F работает в любом режиме.
/// engageOnStart для проверки прямо в Play Mode, по умолчанию выключено.
/// </summary>
public class RoverOperator : MonoBehaviour
{
    public enum Mode { Off, Drive, Arm }

    [Header("Робот и его устройства")]
    public RoverController rover;
    public RoverCameraHead head;
    public RoverLamp lamp;
    public RoverManipulator arm;

    [Header("Игрок")]
    [Tooltip("Его движение и взгляд блокируются, пока он за пультом")]
    public FPSController player;

    [Header("Вид за пультом (необязательно)")]
    [Tooltip("Отдельная камера (компонент Camera выключен в сцене, без AudioListener)")]
    public Camera viewCamera;
    [Tooltip("Пустой объект перед монитором: отсюда игрок смотрит, пока управляет")]
    public Transform seatView;
    [Min(0.05f)] public float transitionTime = 0.6f;
    [Tooltip("Для теста: сесть за управление сразу при запуске, без пульта. В готовой игре выключи.")]
    public bool engageOnStart;

    [Header("Клавиши")]
    public KeyCode exitKey = KeyCode.Q;
    public KeyCode armKey = KeyCode.G;
    public KeyCode lampKey = KeyCode.F;
    public KeyCode recenterKey = KeyCode.C;
    public KeyCode grabKey = KeyCode.E;
    [Tooltip("Кнопка мыши, которую надо держать для обзора камерой: 0 левая, 1 правая, 2 средняя")]
    public int lookMouseButton = 1;

    [Header("Правила")]
    [Tooltip("В режим манипулятора можно войти, только если скорость робота ниже этой, м/с")]
    public float armEnterMaxSpeed = 0.3f;
    [Tooltip("Когда игрок встаёт из-за пульта, робот ставится на стояночный тормоз (иначе катится по инерции)")]
    public bool brakeOnExit = true;

    [Header("Интерфейс (необязательно)")]
    public TMPro.TMP_Text hintText;
    public TMPro.TMP_Text messageText;
    [Min(0.5f)] public float messageSeconds = 3f;

    [Header("События")]
    public UnityEvent onEngaged;
    public UnityEvent onDisengaged;

    public Mode Current { get; private set; }
    public bool IsOperating => Current != Mode.Off;

    public event System.Action<Mode> ModeChanged;
    /// <summary>Короткая подсказка в строку состояния</summary>
    public event System.Action<string> Message;

    Camera _playerCamera;
    Coroutine _viewRoutine;
    float _messageTimer;
    float _viewFov = 60f;

    void Awake()
    {
        if (player != null && player.cameraTransform != null)
            _playerCamera = player.cameraTransform.GetComponentInChildren<Camera>();

        if (viewCamera != null)
        {
            _viewFov = viewCamera.fieldOfView;
            // The view camera's scene field of view becomes the target for the seated view.
            viewCamera.enabled = false;
        }
        if (hintText != null) hintText.text = "";
        if (messageText != null) messageText.text = "";

        if (rover != null)
        {
            rover.inputEnabled = false;
            // The rover starts with input off and the parking brake on, so it stays put until
            // Engage.
            rover.parkingBrake = true;
        }
    }

    void Start()
    {
        if (engageOnStart)
            Engage();
    }

    void OnEnable()
    {
        // Arm messages pass through Say, so they appear in messageText and are re-raised as
        // Message while this component is enabled.
        if (arm != null) arm.Message += Say;
    }

    void OnDisable()
    {
        if (arm != null) arm.Message -= Say;
    }

    /// <summary>Посадить игрока за управление</summary>
    public void Engage()
    {
        // Works only from Off, so repeated calls are ignored.
        if (Current != Mode.Off) return;
        if (rover == null)
        {
            Debug.LogWarning("[RoverOperator] Не назначен Rover", this);
            return;
        }

        if (player != null)
        {
            player.SetMovementLocked(true);
            player.SetLookLocked(true);
        }

        rover.inputEnabled = true;
        rover.parkingBrake = false;
        SetMode(Mode.Drive);
        StartView(enter: true);
        onEngaged?.Invoke();
    }

    public void Disengage()
    {
        if (Current == Mode.Off) return;

        // Leaving Arm first means ModeChanged fires twice on exit: once with Drive, then with Off.
        if (Current == Mode.Arm) LeaveArm();

        rover.inputEnabled = false;
        // With brakeOnExit false, the rover coasts on its momentum, though input is still off.
        rover.parkingBrake = brakeOnExit;

        SetMode(Mode.Off);
        StartView(enter: false);
        onDisengaged?.Invoke();
    }

    void EnterArm()
    {
        if (arm == null)
        {
            Say("Манипулятор не подключён");
            return;
        }

        // TotalSpeed counts motion in any direction. With the default 0.3, a rover still sliding
        // at 0.5 m/s is refused.
        if (rover.TotalSpeed > armEnterMaxSpeed)
        {
            Say("Сначала остановите робота (Space: тормоз)");
            return;
        }

        // Возможная отмена авто-уборки, начатой предыдущим выходом
        arm.CancelStow();

        // Rover input is turned off so that WASD reaches only the arm.
        rover.inputEnabled = false;
        rover.parkingBrake = true;

        SetMode(Mode.Arm);
    }

    void LeaveArm()
    {
        rover.parkingBrake = false;
        rover.inputEnabled = true;
        // The arm keeps stowing in its own Update after the mode switches back to Drive.
        if (arm != null) arm.BeginStow();
        SetMode(Mode.Drive);
    }

    void Update()
    {
        if (messageText != null && _messageTimer > 0f)
        {
            // Unscaled time lets messages clear even while the game is paused, although input
            // handling below stops at timeScale 0.
            _messageTimer -= Time.unscaledDeltaTime;
            if (_messageTimer <= 0f) messageText.text = "";
        }

        if (Current == Mode.Off || Time.timeScale <= 0f) return;

        if (Input.GetKeyDown(exitKey))
        {
            Disengage();
            // Returning here stops any other keys from being handled in the same frame after
            // leaving.
            return;
        }

        if (Input.GetKeyDown(armKey))
        {
            if (Current == Mode.Drive) EnterArm();
            else LeaveArm();
        }

        if (lamp != null && Input.GetKeyDown(lampKey))
            lamp.Toggle();

        if (head != null)
        {
            if (Input.GetKeyDown(recenterKey))
                head.Recenter();
            if (Input.GetMouseButton(lookMouseButton))
                head.Look(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        }

        if (Current == Mode.Arm && arm != null)
        {
            // Horizontal это поворот, Vertical это вынос
            arm.Drive(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

            if (Input.GetKeyDown(grabKey))
                arm.ToggleGrab();
        }
    }

    void SetMode(Mode mode)
    {
        Current = mode;
        UpdateHint();
        ModeChanged?.Invoke(mode);
    }

    void UpdateHint()
    {
        if (hintText == null) return;
        // Hints are built from the current bindings, so remapped keys appear correctly.
        string mouse = MouseName(lookMouseButton) + " + мышь: камера";

        switch (Current)
        {
            case Mode.Drive:
                hintText.text = $"WASD: езда   Space: тормоз   {mouse}   " +
                                $"{lampKey}: фонарь   {armKey}: манипулятор   {exitKey}: встать";
                break;
            case Mode.Arm:
                hintText.text = $"A/D: поворот   W/S: вынос   {grabKey}: захват   " +
                                $"{mouse}   {lampKey}: фонарь   {armKey}: к езде   {exitKey}: встать";
                break;
            default:
                hintText.text = "";
                break;
        }
    }

    static string MouseName(int button)
        => button == 0 ? "ЛКМ" : (button == 1 ? "ПКМ" : "СКМ");

    void Say(string text)
    {
        if (messageText != null)
        {
            messageText.text = text;
            _messageTimer = messageSeconds;
        }
        Message?.Invoke(text);
    }

    void StartView(bool enter)
    {
        // A running transition is stopped so that an exit right after an enter doesn't run two
        // coroutines at once. The new one starts from the view camera's current pose.
        if (_viewRoutine != null) StopCoroutine(_viewRoutine);

        if (viewCamera == null || seatView == null || _playerCamera == null)
        {
            // Без отдельной камеры просто разблокируем игрока мгновенно
            if (!enter) UnlockPlayer();
            // On entering without these cameras, the player's own camera stays active and the
            // player stays locked until exit.
            return;
        }

        _viewRoutine = StartCoroutine(ViewRoutine(enter));
    }

    IEnumerator ViewRoutine(bool enter)
    {
        Transform vt = viewCamera.transform;
        Transform pt = _playerCamera.transform;

        if (enter)
        {
            // On entering, the view camera starts exactly at the player's eye and field of view,
            // so switching cameras causes no visible jump.
            vt.SetPositionAndRotation(pt.position, pt.rotation);
            viewCamera.fieldOfView = _playerCamera.fieldOfView;
            viewCamera.enabled = true;
            _playerCamera.enabled = false;
        }

        Vector3 startPos = vt.position;
        Quaternion startRot = vt.rotation;
        float startFov = viewCamera.fieldOfView;

        float t = 0f;
        while (t < 1f)
        {
            // With transitionTime 0.6, t reaches 1 after about 0.6 s. SmoothStep eases the start
            // and end of the move.
            t += Time.deltaTime / transitionTime;
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t));

            // Targets are read again every frame, so a moving seat or player camera is followed.
            Vector3 targetPos = enter ? seatView.position : pt.position;
            Quaternion targetRot = enter ? seatView.rotation : pt.rotation;
            float targetFov = enter ? _viewFov : _playerCamera.fieldOfView;

            vt.SetPositionAndRotation(Vector3.Lerp(startPos, targetPos, k), Quaternion.Slerp(startRot, targetRot, k));
            viewCamera.fieldOfView = Mathf.Lerp(startFov, targetFov, k);
            yield return null;
        }

        // On exit, the cameras swap back and the player is unlocked only after the move finishes.
        if (!enter)
        {
            _playerCamera.enabled = true;
            viewCamera.enabled = false;
            UnlockPlayer();
        }

        _viewRoutine = null;
    }

    void UnlockPlayer()
    {
        if (player == null) return;
        player.SetMovementLocked(false);
        player.SetLookLocked(false);
    }
}
