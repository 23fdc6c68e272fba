using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Базовый класс узла электрической сети.
///
/// Сеть односторонняя: сигнал идёт от источника через провода к потребителям.
/// Порядок обновления: сначала все узлы вычисляют <see cref="UpdateState"/>, потом
/// <see cref="Commit"/>. Это позволяет рекуррентным схемам (реле-самоподхват) не
/// зависеть от порядка опроса — решение принимается по состоянию прошлого тика.
/// </summary>
public class ElectricNode : MonoBehaviour
{
    [Header("Настройки узла")]
    public NodeType nodeType;

    [Header("Название (для чертежа и журнала миссии)")]
    public string displayName = "";

    /// <summary>Подпись для чертежей и журнала. Если не задана — имя объекта.</summary>
    public string DisplayName => !string.IsNullOrEmpty(displayName) ? displayName : name;

    /// <summary>
    /// Limits checked by CanAddInput and CanAddOutput; the lists can still exceed them if filled
    /// directly.
    /// </summary>
    public int maxInputs = 1;
    public int maxOutputs = 1;

    // Соседи и провода к ним
    public List<ElectricNode> inputs  = new List<ElectricNode>();
    public List<ElectricNode> outputs = new List<ElectricNode>();
    /// <summary>
    /// Wire lists are kept index-aligned with inputs and outputs by ElectricWire.Connect and
    /// Disconnect; they are not serialized, so they start empty on load.
    /// </summary>
    [System.NonSerialized] public List<ElectricWire> inputWires  = new List<ElectricWire>();
    [System.NonSerialized] public List<ElectricWire> outputWires = new List<ElectricWire>();

    [Header("Точки подключения")]
    public List<Transform> inputPorts  = new List<Transform>();
    public List<Transform> outputPorts = new List<Transform>();

    [Header("Состояние (только для чтения)")]
    [SerializeField] private bool _powered;

    /// <summary>Есть ли сигнал сейчас (после Commit).</summary>
    public bool IsPowered => _powered;

    /// <summary>
    /// Pending state written by SetPowered and copied to _powered only in Commit.
    /// </summary>
    private bool _next;

    /// <summary>Напряжение провода, подключённого ко входу index, или 0, если провода нет.</summary>
    public float GetInputVoltage(int index = 0)
    {
        // Out-of-range or missing wire reads as 0 V, so callers cannot tell an absent wire from a
        // dead one.
        if (index < 0 || index >= inputWires.Count || inputWires[index] == null) return 0f;
        return inputWires[index].voltage;
    }

    public Transform GetInputPort(int index = 0)
    {
        // Falls back to the node's own transform when no port is assigned for that index.
        if (inputPorts != null && index < inputPorts.Count && inputPorts[index] != null)
            return inputPorts[index];
        return transform;
    }

    public Transform GetOutputPort(int index = 0)
    {
        if (outputPorts != null && index < outputPorts.Count && outputPorts[index] != null)
            return outputPorts[index];
        return transform;
    }

    /// <summary>Порт, куда следующим будет подведён провод: первый незанятый.</summary>
    public Transform GetFreeInputPort()  => GetInputPort(inputs.Count);
    public Transform GetFreeOutputPort() => GetOutputPort(outputs.Count);

    public bool CanAddInput()  => inputs.Count  < maxInputs;
    public bool CanAddOutput() => outputs.Count < maxOutputs;

    /// <summary>Проверяет, можно ли подключить этот узел к target. Вернёт текст ошибки или "".</summary>
    public string ValidateConnectionTo(ElectricNode target)
    {
        if (target == this)        return "Нельзя подключить узел к самому себе";
        if (!CanAddOutput())       return $"У '{name}' нет свободных выходов (макс. {maxOutputs})";
        if (!target.CanAddInput()) return $"У '{target.name}' нет свободных входов (макс. {target.maxInputs})";
        // Checks both directions, so a reverse connection between the same pair is also refused.
        if (outputs.Contains(target) || inputs.Contains(target)) return "Эти узлы уже соединены";
        return "";
    }

    /// <summary>Считает, должен ли узел быть включён. Не применяет — только намечает.</summary>
    public virtual void UpdateState() { }

    /// <summary>Намечает состояние; применится в Commit. Потомки зовут это, а не OnPowerChanged.</summary>
    public void SetPowered(bool value) => _next = value;

    /// <summary>Применяет состояние и оповещает о переходе только при смене.</summary>
    public void Commit()
    {
        // Without this guard OnPowerChanged would fire on every tick instead of only on a
        // transition.
        if (_powered == _next) return;
        _powered = _next;
        OnPowerChanged(_powered);
    }

    /// <summary>Вызывается только при смене: включить или выключить. Не дёргается каждый кадр.</summary>
    protected virtual void OnPowerChanged(bool powered) { }
}
