/*
 * Runs a wiring puzzle. Interact or Enter swaps the player's camera for panelCamera, frees the
 * cursor and calls the player's lock methods. Each left click then finds the nearest Terminal
 * under the mouse and passes the click to it. Terminals link themselves and raise static Connected
 * and Disconnected events, which this panel turns into sagging LineRenderer wires and checks
 * against requiredPairs. When every valid required pair is linked, onCompleted is invoked. While a
 * terminal is selected, a preview wire follows the cursor. Exit, or the exit key, restores the
 * camera, cursor and player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SwitchboardPanel : MonoBehaviour, IInteractable
{
    [Header("Обязательно")]
    [Tooltip("Игрок (объект с FPSController)")]
    public FPSController player;
    [Tooltip("Камера, смотрящая на щиток. Выключена в сцене, включается только в режиме щитка.")]
    public Camera panelCamera;
    [Tooltip("Материал провода: создай материал с шейдером HDRP/Unlit и нужным цветом.")]
    public Material wireMaterial;
    [Tooltip("Вызывается, когда все нужные пары соединены. Сюда: QuestDirector.CompleteStep, открыть пульт и т.д.")]
    public UnityEvent onCompleted;

    [Header("Необязательно")]
    [Tooltip("Подсказка на экране в режиме щитка: «ЛКМ: клемма, Q: выйти»")]
    public GameObject hintUI;
    [Tooltip("Что спрятать в режиме щитка (например, прицел)")]
    public GameObject[] hideWhileActive;

    [Header("Провода")]
    public float wireWidth = 0.012f;
    [Tooltip("Провисание: доля длины провода. 0 = натянут прямо.")]
    [Range(0f, 0.5f)] public float sag = 0.12f;
    /// <summary>
    /// Each wire gets wireSegments + 1 points. SetCurve still enforces at least 2 segments if a
    /// lower value is set from code.
    /// </summary>
    [Range(2, 30)] public int wireSegments = 14;

    [Header("Проверка по чертежу")]
    [Tooltip("Какие пары клемм должны быть соединены (как на чертеже). Порядок и направление не важны.")]
    public List<RequiredPair> requiredPairs = new List<RequiredPair>();
    [Tooltip("Вызвать onCompleted только один раз (при первом полном подключении)")]
    public bool fireOnce = true;

    public KeyCode exitKey = KeyCode.Q;
    [Tooltip("Какие слои кликаются мышью. По умолчанию всё.")]
    public LayerMask clickMask = ~0;
    public float clickDistance = 10f;
    [Tooltip("Запас на промах: если точный клик мимо, ищем клемму в таком радиусе (метры). 0 = только точно.")]
    public float clickRadius = 0.03f;

    [System.Serializable]
    public class RequiredPair
    {
        public Terminal a;
        public Terminal b;
    }

    /// <summary>
    /// Pairs a drawn line with the two terminals it joins, so a Disconnected event can find and
    /// destroy the right line.
    /// </summary>
    class WireLine
    {
        public Terminal a;
        public Terminal b;
        public LineRenderer line;
    }

    /// <summary>
    /// Set on the first invocation and never cleared. With fireOnce, a complete, broken, complete
    /// sequence does not fire again.
    /// </summary>
    bool _fired;
    /// <summary>
    /// Found on the first Enter and reused afterwards.
    /// </summary>
    Camera _playerCamera;
    /// <summary>
    /// One reusable line for the wire that follows the cursor. It is created in Awake and shown
    /// only while a terminal is selected.
    /// </summary>
    LineRenderer _preview;
    /// <summary>
    /// Gets a line for every Connected event received, whether or not the pair is in requiredPairs.
    /// </summary>
    readonly List<WireLine> _wires = new List<WireLine>();

    // --- Состояние по чертежу ---
    public bool IsActive { get; private set; }
    public bool IsComplete { get; private set; }

    /// <summary>Сколько пар есть в чертеже (корректных записей).</summary>
    public int RequiredCount
    {
        get
        {
            // Example: three entries, one with b unset, give 2.
            int n = 0;
            foreach (var p in requiredPairs)
                if (p != null && p.a != null && p.b != null) n++;
            return n;
        }
    }

    /// <summary>Сколько из них соединено верно (обе клеммы подключены друг к другу).</summary>
    public int CorrectCount
    {
        get
        {
            int n = 0;
            foreach (var p in requiredPairs)
                if (p != null && p.a != null && p.b != null && p.a.ConnectedTo == p.b) n++;
            return n;
        }
    }

    /// <summary>Есть ли любое соединение, где у клемм разное напряжение (КЗ).</summary>
    public bool HasVoltageMismatch
    {
        get
        {
            foreach (var w in _wires)
                if (!Mathf.Approximately(w.a.voltage, w.b.voltage)) return true;
            return false;
        }
    }

    /// <summary>
    /// False while in panel mode, so the panel cannot be entered twice.
    /// </summary>
    public bool IsAvailable => !IsActive;

    public string PromptText => "Подключить щиток";

    public void Interact()
    {
        Enter();
    }

    void Awake()
    {
        // Camera and hint start off, so only Enter turns them on.
        if (panelCamera != null) panelCamera.enabled = false;
        if (hintUI != null) hintUI.SetActive(false);
        _preview = CreateLine("Провод (за курсором)");
        _preview.enabled = false;
    }

    void OnEnable()
    {
        // These are static events shared by all terminals, so this panel draws and evaluates wires
        // only while it is enabled.
        Terminal.Connected += OnConnected;
        Terminal.Disconnected += OnDisconnected;
    }

    void OnDisable()
    {
        Terminal.Connected -= OnConnected;
        Terminal.Disconnected -= OnDisconnected;
        // Leaving panel mode on disable restores the player camera, cursor and controls.
        if (IsActive) Exit();
    }

    void Update()
    {
        if (!IsActive) return;

        // Exit is checked first, so pressing the exit key and clicking in the same frame only
        // exits.
        if (Input.GetKeyDown(exitKey))
        {
            Exit();
            return;
        }

        if (Input.GetMouseButtonDown(0))
            ClickTerminal();

        // Runs after the click, so a new selection shows its preview in the same frame.
        UpdatePreview();
    }

    void ClickTerminal()
    {
        // The ray comes from panelCamera, the only camera rendering while the panel is active.
        Ray ray = panelCamera.ScreenPointToRay(Input.mousePosition);

        // 1) Точный клик лучом.
        var hits = Physics.RaycastAll(ray, clickDistance, clickMask, QueryTriggerInteraction.Collide);
        // Trigger colliders are included, so terminals that only have triggers can still be
        // clicked.
        Terminal t = FindTerminal(hits);

        // 2) Промах? Ищем клемму рядом: луч «утолщается» сферой.
        if (t == null && clickRadius > 0f)
        {
            // The sphere cast runs only after the thin ray found no terminal, as a wider second
            // try.
            var sphereHits = Physics.SphereCastAll(ray, clickRadius, clickDistance, clickMask, QueryTriggerInteraction.Collide);
            t = FindTerminal(sphereHits);
        }

        // The terminal itself decides whether the click selects, connects or disconnects.
        if (t != null) t.Click();
    }

    static Terminal FindTerminal(RaycastHit[] hits)
    {
        if (hits == null || hits.Length == 0) return null;

        // RaycastAll returns hits in no set order, so sorting by distance lets the closest
        // terminal win. Non-terminal colliders are skipped, not treated as blockers.
        System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

        foreach (var h in hits)
        {
            // GetComponentInParent checks the hit object and then its parents, so a child collider
            // of a terminal counts.
            var term = h.collider.GetComponentInParent<Terminal>();
            if (term != null) return term;
        }
        return null;
    }

    void UpdatePreview()
    {
        Terminal sel = Terminal.Selected;
        if (sel == null)
        {
            _preview.enabled = false;
            return;
        }

        Vector3 from = sel.AnchorPosition;
        Ray ray = panelCamera.ScreenPointToRay(Input.mousePosition);
        // Плоскость, которая обращена к камере и проходит через выбранную клемму,
        // чтобы провод вёл себя естественно на любой высоте.
        Plane plane = new Plane(-panelCamera.transform.forward, from);
        // If the ray is parallel to the plane or meets it behind its origin, the end falls back to
        // the terminal and the wire has zero length.
        Vector3 to = plane.Raycast(ray, out float d) ? ray.GetPoint(d) : from;

        SetCurve(_preview, from, to);
        _preview.enabled = true;
    }

    void OnConnected(Terminal a, Terminal b)
    {
        // A new line object is created for each connection, named after both terminals.
        var w = new WireLine
        {
            a = a,
            b = b,
            line = CreateLine("Провод " + a.terminalName + " — " + b.terminalName)
        };
        // Wire points are fixed at connection time from each AnchorPosition.
        SetCurve(w.line, a.AnchorPosition, b.AnchorPosition);
        _wires.Add(w);
        Evaluate();
    }

    void OnDisconnected(Terminal a, Terminal b)
    {
        // Walks backwards so RemoveAt does not skip the next entry. Either order of the two
        // terminals matches, and every matching line is removed.
        for (int i = _wires.Count - 1; i >= 0; i--)
        {
            var w = _wires[i];
            if ((w.a == a && w.b == b) || (w.a == b && w.b == a))
            {
                if (w.line != null) Destroy(w.line.gameObject);
                _wires.RemoveAt(i);
            }
        }
        Evaluate();
    }

    // ---------------- Логика по чертежу ----------------

    void Evaluate()
    {
        int required = RequiredCount;
        // A blueprint with no valid pairs never counts as complete. Example: 2 required and 2
        // correct give true.
        IsComplete = required > 0 && CorrectCount == required;

        Debug.Log("[Щиток] Evaluate: нужно " + required + ", соединено правильно " + CorrectCount
            + ", IsComplete=" + IsComplete + ", _fired=" + _fired);

        if (IsComplete && (!fireOnce || !_fired))
        {
            Debug.Log("[Щиток] ВЫЗЫВАЮ onCompleted!");
            _fired = true;
            onCompleted?.Invoke();
        }
    }

    // ---------------- Провода ----------------

    LineRenderer CreateLine(string objectName)
    {
        var go = new GameObject(objectName);
        // Lines are children of the panel, so they are destroyed along with it.
        go.transform.SetParent(transform, false);

        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.widthMultiplier = wireWidth;
        lr.numCapVertices = 4;
        lr.numCornerVertices = 2;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        // View alignment turns the flat ribbon toward the camera, so the thin wire stays visible
        // from any angle.
        lr.alignment = LineAlignment.View;

        if (wireMaterial != null)
        {
            // sharedMaterial assigns the material without making a copy for each line.
            lr.sharedMaterial = wireMaterial;
        }
        else
        {
            // Без материала провод рисуется шаблоном «error».
            Debug.LogWarning("[SwitchboardPanel] Не назначен Wire Material: провод будет розовым или невидимым.", this);
        }
        return lr;
    }

    void SetCurve(LineRenderer lr, Vector3 from, Vector3 to)
    {
        // Keeps at least 2 segments, so each wire has 3 or more points, even if wireSegments is
        // set lower from code.
        int segments = Mathf.Max(2, wireSegments);
        // Sag scales with wire length. Example: ends 0.5 m apart with sag 0.12 give wireSag 0.06,
        // so t 0.5 drops 0.06 m and t 0.25 drops 0.045 m, always along world down.
        float wireSag = Vector3.Distance(from, to) * sag;

        lr.positionCount = segments + 1;
        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            Vector3 p = Vector3.Lerp(from, to, t);
            // Парабола: 0 на концах, максимум посередине.
            p += Vector3.down * (4f * t * (1f - t) * wireSag);
            lr.SetPosition(i, p);
        }
    }

    // ---------------- Режим панели ----------------

    public void Enter()
    {
        // Needs both player and panelCamera. Exit relies on this, since IsActive is only set here.
        if (IsActive || player == null || panelCamera == null) return;
        IsActive = true;

        // The player camera is searched for under the player's cameraTransform.
        if (_playerCamera == null && player.cameraTransform != null)
            _playerCamera = player.cameraTransform.GetComponentInChildren<Camera>();

        if (_playerCamera != null) _playerCamera.enabled = false;
        panelCamera.enabled = true;

        player.SetMovementLocked(true);
        player.SetLookLocked(true);

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (hintUI != null) hintUI.SetActive(true);
        SetHidden(true);
    }

    public void Exit()
    {
        if (!IsActive) return;
        IsActive = false;

        // A half-made selection is dropped, so it does not carry into the next visit.
        Terminal.ClearSelection();
        _preview.enabled = false;

        panelCamera.enabled = false;
        if (_playerCamera != null) _playerCamera.enabled = true;

        player.SetMovementLocked(false);
        player.SetLookLocked(false);

        // The cursor goes back to locked and hidden, whatever its state was before Enter.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (hintUI != null) hintUI.SetActive(false);
        SetHidden(false);
    }

    void SetHidden(bool hidden)
    {
        if (hideWhileActive == null) return;
        foreach (var go in hideWhileActive)
            if (go != null) go.SetActive(!hidden);
    }
}
