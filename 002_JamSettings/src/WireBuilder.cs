/*
 * Singleton that lays wires from two node picks. The first StartOrFinishWire marks a node as a
 * pending source (free output) or target (free input) and creates a LineRenderer preview, which
 * Update stretches from that node's free port to the aim point. The second pick on another node
 * orders the pair from → to, validates it, and builds and connects an ElectricWire of the selected
 * catalog type. Placed wires form a stack for UndoLast. The events report selection, messages, and
 * wire creation or removal to listeners such as BlueprintPanel.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Прокладка проводов на щитке для HDRP от первого лица.
/// Луч идёт из центра экрана. Провод цифры 1-9, правый клик пометил узел,
/// второй правый клик на цель провёл провод (порядок любой).
/// </summary>
public class WireBuilder : MonoBehaviour
{
    public static WireBuilder Instance { get; private set; }

    public event System.Action<WireCatalog.WireType> TypeChanged;
    public event System.Action<string> Message;
    public event System.Action<ElectricWire> WireCreated;
    public event System.Action WireRemoved;

    [Header("Провод")]
    [Tooltip("Необязательно. Если пусто, провод создаётся из кода.")]
    public GameObject wirePrefab;
    [Tooltip("Материал для проводов и предпросмотра. HDRP/Unlit (Shader Graph или обычный Unlit).")]
    public Material wireMaterial;

    [Header("Предпросмотр")]
    public float previewMaxDistance = 10f;

    /// <summary>
    /// Stack in placement order. Entries can become null if a wire object is destroyed elsewhere,
    /// and UndoLast skips those.
    /// </summary>
    private readonly List<ElectricWire> _placed = new List<ElectricWire>();
    private ElectricNode _pending;
    /// <summary>
    /// True when the pending node will be the receiving end of the wire.
    /// </summary>
    private bool _pendingIsTarget;
    private LineRenderer _previewLine;
    /// <summary>
    /// A private copy so recoloring the preview never touches the shared wireMaterial. It is reused
    /// across previews and destroyed in OnDestroy.
    /// </summary>
    private Material _previewMaterial;
    /// <summary>
    /// Defaults to 0, the first catalog type.
    /// </summary>
    private int _selected;

    public bool IsPending { get { return _pending != null; } }
    public int SelectedIndex { get { return _selected; } }
    public WireCatalog.WireType SelectedType
    {
        get
        {
            var catalog = WireCatalog.Instance;
            return catalog == null ? null : catalog.Get(_selected);
        }
    }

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
        // Update only moves the preview, so it does nothing when no node is marked.
        if (_pending == null || _previewLine == null) return;
        var cam = Camera.main;
        if (cam == null) return;

        Vector3 target;
        // Casts against all layers up to previewMaxDistance. On a miss, the line ends 5 units
        // ahead of the camera.
        if (Physics.Raycast(cam.transform.position, cam.transform.forward,
            out var hit, previewMaxDistance, ~0, QueryTriggerInteraction.Ignore))
        {
            target = hit.point;
        }
        else
        {
            target = cam.transform.position + cam.transform.forward * 5f;
        }

        // The preview starts at the port the pending node will use in its role.
        var anchor = _pendingIsTarget ? _pending.GetFreeInputPort() : _pending.GetFreeOutputPort();
        _previewLine.SetPosition(0, anchor.position);
        _previewLine.SetPosition(1, target);
    }

    public void SelectType(int index)
    {
        var catalog = WireCatalog.Instance;
        if (catalog == null || catalog.Count == 0) return;
        // Out-of-range indices are clamped. Index 12 with 5 types selects 4, and -1 selects 0.
        _selected = Mathf.Clamp(index, 0, catalog.Count - 1);
        var type = catalog.Get(_selected);
        // Recolors an open preview immediately when the type changes mid-wire.
        if (_previewMaterial != null) ElectricWire.ApplyColorToMaterial(_previewMaterial, type.color);
        if (TypeChanged != null) TypeChanged(type);
    }

    public void StartOrFinishWire(ElectricNode node)
    {
        if (node == null) return;

        if (_pending == null)
        {
            // сначала пробуем свободный выход, потом свободный вход
            if (node.CanAddOutput())
            {
                // A node with both a free output and a free input always becomes the source.
                _pendingIsTarget = false;
            }
            else if (node.CanAddInput())
            {
                _pendingIsTarget = true;
            }
            else
            {
                Say("У «" + node.DisplayName + "» нет свободных разъёмов");
                return;
            }

            _pending = node;
            StartPreview();
            return;
        }

        // Picking the marked node again cancels the mark.
        if (node == _pending)
        {
            CancelWire();
            return;
        }

        // Picking order does not decide direction. If A was marked as a target and B is picked
        // next, the wire runs B → A.
        ElectricNode from = _pendingIsTarget ? node : _pending;
        ElectricNode to = _pendingIsTarget ? _pending : node;
        string reason = from.ValidateConnectionTo(to);
        // An empty string means the connection is valid. On a rejection the mark stays, so the
        // player can pick another node.
        if (reason != "")
        {
            Say(reason);
            return;
        }

        if (ConnectNodes(from, to))
        {
            // The mark is cleared only after a successful connection.
            CancelWire();
        }
    }

    private bool ConnectNodes(ElectricNode from, ElectricNode to)
    {
        var type = SelectedType;
        if (type == null)
        {
            Say("Нет каталога проводов: добавь WireCatalog на сцену");
            return false;
        }

        GameObject go;
        ElectricWire wire;
        if (wirePrefab != null)
        {
            go = Instantiate(wirePrefab);
            wire = go.GetComponent<ElectricWire>();
            // A prefab without ElectricWire gets one added, so either path yields a configured
            // wire.
            if (wire == null) wire = go.AddComponent<ElectricWire>();
        }
        else
        {
            go = new GameObject("Wire");
            wire = go.AddComponent<ElectricWire>();
        }

        // The wire is configured with the type's voltage, label and color before it is connected.
        wire.Setup(type.voltage, type.label, type.color, GetWireMaterial());

        if (!wire.Connect(from, to))
        {
            // The whole object is destroyed on a failed connect, so nothing half-built stays in
            // the scene or in _placed.
            Destroy(go);
            Say("Нельзя подключить: разъёмы заняты");
            return false;
        }

        // Recorded only after a successful connect, so undo touches only connected wires.
        _placed.Add(wire);
        Say(from.DisplayName + " → " + to.DisplayName + ": " + type.label);
        if (WireCreated != null) WireCreated(wire);
        return true;
    }

    public void UndoLast()
    {
        if (_pending != null)
        {
            CancelWire();
            return;
        }

        // Pops null entries until one live wire is found, then disconnects just that wire. An
        // empty stack does nothing silently.
        while (_placed.Count > 0)
        {
            var w = _placed[_placed.Count - 1];
            _placed.RemoveAt(_placed.Count - 1);
            if (w == null) continue;
            w.Disconnect();
            Say("Провод убран");
            if (WireRemoved != null) WireRemoved();
            return;
        }
    }

    /// <summary>Снять пометку узла, если она есть.</summary>
    public void CancelIfPending()
    {
        if (_pending != null) CancelWire();
    }

    private void CancelWire()
    {
        _pending = null;
        _pendingIsTarget = false;
        if (_previewLine != null)
        {
            // Only the preview object is destroyed; _previewMaterial is kept for the next preview.
            Destroy(_previewLine.gameObject);
            _previewLine = null;
        }
    }

    private void StartPreview()
    {
        var go = new GameObject("WirePreview");
        _previewLine = go.AddComponent<LineRenderer>();
        _previewLine.positionCount = 2;
        _previewLine.startWidth = 0.03f;
        _previewLine.endWidth = 0.03f;
        _previewLine.useWorldSpace = true;
        _previewLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _previewLine.receiveShadows = false;
        if (_previewMaterial == null)
        {
            // Created once, on the first preview.
            _previewMaterial = new Material(GetWireMaterial());
        }

        var type = SelectedType;
        if (type != null) ElectricWire.ApplyColorToMaterial(_previewMaterial, type.color);
        // sharedMaterial assigns the copy directly, without Unity making another per-renderer
        // instance.
        _previewLine.sharedMaterial = _previewMaterial;
    }

    private Material GetWireMaterial()
    {
        if (wireMaterial != null) return wireMaterial;
        Debug.LogWarning("[WireBuilder] wireMaterial не назначен: назначь материал HDRP Unlit в инспекторе");
        // Falls back to Sprites/Default when the HDRP shader is not found. The result is stored in
        // wireMaterial, so the warning appears only once.
        var fallback = Shader.Find("HDRP/Unlit");
        if (fallback == null) fallback = Shader.Find("Sprites/Default");
        wireMaterial = new Material(fallback);
        return wireMaterial;
    }

    private void Say(string text)
    {
        if (Message != null) Message(text);
    }

    private void OnDestroy()
    {
        // Only the preview copy is destroyed here; wireMaterial is not.
        if (_previewMaterial != null) Destroy(_previewMaterial);
    }
}
