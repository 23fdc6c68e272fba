using UnityEngine;

/// <summary>
/// Источник питания схемы: с него сигнал идёт по проводам к потребителям.
/// Входов нет; узел всегда под напряжением.
/// </summary>
public class BatteryNode : ElectricNode
{
    private void Start()
    {
        nodeType = NodeType.Battery;
        maxInputs = 0;
        if (ElectricSystem.Instance != null) ElectricSystem.Instance.RegisterNode(this);
    }

    private void OnDestroy()
    {
        if (ElectricSystem.Instance != null) ElectricSystem.Instance.UnregisterNode(this);
    }

    public override void UpdateState() => SetPowered(true);
}
