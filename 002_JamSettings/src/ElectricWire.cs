/*
 * Links two electric nodes with a line whose colour follows the source's power state. Connect
 * checks free ports, then appends the nodes and this wire to both nodes' lists at matching
 * positions. LateUpdate redraws the line between ports each frame. It recolours only when the
 * source's power flips, or after Setup resets the cached state. Disconnect removes the entries by
 * index and destroys the object.
 */
using UnityEngine;

/// <summary>
/// Провод электрической схемы.
///
/// Тип провода (напряжение, подпись, цвет) задаёт строитель проводов через <see cref="Setup"/>.
/// Визуал считается в рантайме и кладётся в MaterialPropertyBlock.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class ElectricWire : MonoBehaviour
{
    [Header("Тип провода (ставит WireBuilder)")]
    public float voltage = 12f;
    public string label = "12 В";
    public Color wireColor = new Color(0.25f, 0.5f, 1f);

    [Header("Визуал")]
    public float width = 0.03f;

    [Tooltip("Яркость цвета, когда по проводу нет сигнала")]
    public float offBrightness = 0.35f;
    [Tooltip("Яркость цвета, когда сигнал есть (больше 1 даёт свечение в HDRP)")]
    public float onBrightness = 1.6f;

    public ElectricNode from;
    public ElectricNode to;

    private LineRenderer _line;
    private MaterialPropertyBlock _block;

    /// <summary>
    /// -1 matches neither 0 nor 1, so the first LateUpdate always paints the wire.
    /// </summary>
    private int _lastState = -1;

    private static readonly int UnlitColorId = Shader.PropertyToID("_UnlitColor");
    private static readonly int BaseColorId  = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId      = Shader.PropertyToID("_Color");

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();
        _line.positionCount     = 2;
        _line.startWidth        = width;
        _line.endWidth          = width;
        _line.useWorldSpace     = true;       // иначе провод ехал бы вместе с корпусом, куда повешен LineRenderer
        _line.numCapVertices    = 4;
        _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _line.receiveShadows    = false;
        _block                  = new MaterialPropertyBlock();
    }

    /// <summary>Вызывается строителем проводов. Тип провода задаётся снаружи, не в префабе.</summary>
    public void Setup(float newVoltage, string newLabel, Color newColor, Material material)
    {
        voltage   = newVoltage;
        label     = newLabel;
        wireColor = newColor;

        if (material != null)
            GetComponent<LineRenderer>().sharedMaterial = material;

        _lastState = -1;   // чтобы следующий кадр точно перекрасил
    }

    private void LateUpdate()
    {
        if (from == null || to == null) return;

        // A node's position in the neighbour list picks the port index. If it is missing (-1),
        // port 0 is used instead.
        int fromIdx = from.outputs.IndexOf(to);
        int toIdx   = to.inputs.IndexOf(from);

        Transform fromPort = from.GetOutputPort(fromIdx >= 0 ? fromIdx : 0);
        Transform toPort = to.GetInputPort(toIdx >= 0 ? toIdx : 0);

        _line.SetPosition(0, fromPort.position);
        _line.SetPosition(1, toPort.position);

        // Провод светится, когда есть сигнал на источнике
        int state = from.IsPowered ? 1 : 0;
        // The colour is pushed only on a 0/1 change, not every frame.
        if (state != _lastState)
        {
            _lastState = state;
            ApplyColor(state == 1);
        }
    }

    private void ApplyColor(bool on)
    {
        // Color * float also scales alpha (1 × 0.35 = 0.35), hence alpha is reset. Example: (0.25,
        // 0.5, 1) × 1.6 = (0.4, 0.8, 1.6), over 1 for the glow.
        Color c = wireColor * (on ? onBrightness : offBrightness);
        c.a = 1f;

        // All three names are set so any of these shaders finds its colour. The block is per
        // renderer and leaves the shared material untouched.
        _block.SetColor(UnlitColorId, c);
        _block.SetColor(BaseColorId,  c);
        _block.SetColor(ColorId,      c);
        _line.SetPropertyBlock(_block);
    }

    /// <summary>Перекрашивает материал навсегда (для редактора и шаблонов).</summary>
    public static void ApplyColorToMaterial(Material material, Color color)
    {
        if (material == null) return;
        // Unlike ApplyColor, this writes into the material itself, so every renderer sharing it
        // changes colour.
        if (material.HasProperty(UnlitColorId)) material.SetColor(UnlitColorId, color);
        if (material.HasProperty(BaseColorId))  material.SetColor(BaseColorId, color);
        if (material.HasProperty(ColorId))      material.SetColor(ColorId, color);
    }

    /// <summary>Подключить провод между двумя узлами.</summary>
    public bool Connect(ElectricNode nodeFrom, ElectricNode nodeTo)
    {
        if (nodeFrom == null || nodeTo == null) return false;

        // Only capacity is checked here; self-links and repeated links are caught by
        // ValidateConnectionTo.
        if (!nodeFrom.CanAddOutput() || !nodeTo.CanAddInput())
        {
            Debug.LogWarning("Нельзя подключить: порты заняты");
            return false;
        }

        from = nodeFrom;
        to   = nodeTo;

        // Node and wire are added in pairs, keeping outputs/outputWires and inputs/inputWires
        // parallel by index.
        from.outputs.Add(to);
        from.outputWires.Add(this);

        to.inputs.Add(from);
        to.inputWires.Add(this);

        return true;
    }

    /// <summary>Отключает провод от обоих узлов и удаляет объект.</summary>
    public void Disconnect()
    {
        if (from != null && to != null)
        {
            int outputIndex = from.outputs.IndexOf(to);
            if (outputIndex >= 0)
            {
                from.outputs.RemoveAt(outputIndex);
                // The wire sits at the same index as its neighbour in the parallel list. The bound
                // check only guards against lists of unequal length.
                if (outputIndex < from.outputWires.Count) from.outputWires.RemoveAt(outputIndex);
            }

            int inputIndex = to.inputs.IndexOf(from);
            if (inputIndex >= 0)
            {
                to.inputs.RemoveAt(inputIndex);
                if (inputIndex < to.inputWires.Count) to.inputWires.RemoveAt(inputIndex);
            }
        }

        // The object is destroyed even when either end is null.
        Destroy(gameObject);
    }
}
