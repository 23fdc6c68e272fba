using TMPro;
using UnityEngine;

/// <summary>
/// Игрок от первого лица: ходьба WASD через CharacterController под лунной гравитацией,
/// обзор мышью и взаимодействие [E] с тем, на что смотрит камера (<see cref="IInteractable"/>).
/// Пульт, щиток и сиденье блокируют ходьбу и обзор через SetMovementLocked / SetLookLocked.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class FPSController : MonoBehaviour
{
    [Header("Камера")]
    [Tooltip("Дочерний объект с камерой игрока: наклоняется по вертикали")]
    public Transform cameraTransform;

    [Header("Обзор")]
    [Tooltip("Чувствительность мыши (настройка «Чувствительность мыши»)")]
    public float mouseSensitivity = 2f;
    public bool invertY;
    [Tooltip("Предел наклона камеры вверх и вниз, градусы")]
    public float pitchLimit = 85f;

    [Header("Ходьба")]
    [Tooltip("Скорость шага, м/с")]
    public float walkSpeed = 3f;

    [Header("Взаимодействие")]
    [Tooltip("Дальность луча [E] от камеры, м")]
    public float interactDistance = 3f;
    public KeyCode interactKey = KeyCode.E;
    [Tooltip("Подсказка «[E] ...» на экране (необязательно)")]
    public TMP_Text promptText;

    private CharacterController _controller;
    private Camera _camera;
    // Базовый угол обзора. FPSSettingsBridge читает и пишет его через reflection под этим именем.
    private float _baseFov = 70f;
    private float _appliedFov;
    private float _pitch;
    private float _verticalVelocity;
    private bool _movementLocked;
    private bool _lookLocked;

    private void Awake()
    {
        _controller = GetComponent<CharacterController>();
        _camera = cameraTransform != null ? cameraTransform.GetComponentInChildren<Camera>() : GetComponentInChildren<Camera>();
        if (cameraTransform == null && _camera != null) cameraTransform = _camera.transform;
        if (_camera != null) _baseFov = _camera.fieldOfView;
        _appliedFov = _baseFov;
        if (cameraTransform != null) _pitch = NormalizeAngle(cameraTransform.localEulerAngles.x);
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void SetMovementLocked(bool locked) => _movementLocked = locked;

    public void SetLookLocked(bool locked)
    {
        _lookLocked = locked;
        // Заблокированный обзор не показывает подсказку [E].
        if (locked) ShowPrompt(null);
    }

    private void Update()
    {
        // Угол из настроек доходит до камеры только при смене, поэтому чужой FOV (фокус у
        // SitAndLoad) остаётся, пока настройку не поменяют.
        if (_camera != null && !Mathf.Approximately(_baseFov, _appliedFov))
        {
            _appliedFov = _baseFov;
            _camera.fieldOfView = _baseFov;
        }

        // Пауза (timeScale 0) — никакого ввода и подсказки [E].
        if (Time.timeScale <= 0f)
        {
            ShowPrompt(null);
            return;
        }

        // Обзор мышью только при захваченном курсоре: свободный курсор нужен меню и диалогу.
        if (!_lookLocked && Cursor.lockState == CursorLockMode.Locked) Look();
        Move(Time.deltaTime);
        if (!_lookLocked) Interact();
    }

    private void Look()
    {
        float yaw = Input.GetAxis("Mouse X") * mouseSensitivity;
        float pitch = Input.GetAxis("Mouse Y") * mouseSensitivity * (invertY ? -1f : 1f);
        transform.Rotate(Vector3.up, yaw, Space.Self);
        _pitch = Mathf.Clamp(_pitch - pitch, -pitchLimit, pitchLimit);
        if (cameraTransform != null) cameraTransform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
    }

    private void Move(float dt)
    {
        if (_controller == null || !_controller.enabled || dt <= 0f) return;

        Vector3 input = Vector3.zero;
        if (!_movementLocked)
        {
            input = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));
            if (input.sqrMagnitude > 1f) input.Normalize();
        }
        Vector3 move = transform.TransformDirection(input) * walkSpeed;

        // Прижим к грунту держит isGrounded на следующем кадре, а шаг по опоре идёт круто вниз,
        // чтобы CharacterPush не толкал то, на чём игрок стоит.
        if (_controller.isGrounded && _verticalVelocity < 0f) _verticalVelocity = -2f;
        else _verticalVelocity -= Lunar.G * dt;

        _controller.Move((move + Vector3.up * _verticalVelocity) * dt);
    }

    private void Interact()
    {
        IInteractable target = null;
        if (cameraTransform != null && Physics.Raycast(cameraTransform.position, cameraTransform.forward,
                out RaycastHit hit, interactDistance, ~0, QueryTriggerInteraction.Ignore))
        {
            target = hit.collider.GetComponentInParent<IInteractable>();
        }

        if (target == null || !target.IsAvailable)
        {
            ShowPrompt(null);
            return;
        }

        ShowPrompt("[E] " + target.PromptText);
        if (Input.GetKeyDown(interactKey)) target.Interact();
    }

    private void ShowPrompt(string text)
    {
        if (promptText == null) return;
        promptText.text = text ?? "";
        promptText.gameObject.SetActive(text != null);
    }

    private static float NormalizeAngle(float angle) => angle > 180f ? angle - 360f : angle;
}
