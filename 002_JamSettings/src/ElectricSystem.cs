using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Глобальный менеджер электроники.
/// Обновляет все узлы. Порядок в Update задан явно.
/// </summary>
public class ElectricSystem : MonoBehaviour
{
    public static ElectricSystem Instance { get; private set; }

    private List<ElectricNode> _allNodes = new List<ElectricNode>();

    private void Awake()
    {
        // Unlike WireCatalog, a duplicate destroys its whole GameObject.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
    }

    private void Update()
    {
        // Двухфазное обновление: сначала все считают, потом все применяют.
        // Реле-самоподхват иначе зависел бы от порядка опроса.
        for (int i = 0; i < _allNodes.Count; i++)
            if (_allNodes[i] != null) _allNodes[i].UpdateState();

        // Commit runs only after every UpdateState, so all nodes decide from the same
        // previous-tick states.
        for (int i = 0; i < _allNodes.Count; i++)
            if (_allNodes[i] != null) _allNodes[i].Commit();
    }

    public void RegisterNode(ElectricNode node)
    {
        // Duplicate registration is ignored, so a node is updated once per frame.
        if (!_allNodes.Contains(node)) _allNodes.Add(node);
    }

    public void UnregisterNode(ElectricNode node)
    {
        // Destroyed nodes left in the list are skipped by the null checks in Update.
        _allNodes.Remove(node);
    }
}
