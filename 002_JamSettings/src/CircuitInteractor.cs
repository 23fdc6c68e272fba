/*
 * Turns player input into WireBuilder calls. Number keys pick a wire type, the undo key removes
 * the last wire or the pending mark, and the right mouse button marks or connects the node under a
 * ray from the screen center, or cancels the mark when the ray hits no node. All input is ignored
 * while paused, without a WireBuilder, or outside the Assembly phase.
 */
using UnityEngine;

/// <summary>
/// Управление: луч из центра экрана, номер разъёма, провод. Никаких кликов по стеклу.
/// </summary>
public class CircuitInteractor : MonoBehaviour
{
    [Header("Луч")]
    public float range = 3.5f;
    [Tooltip("Слои, на которых стоят узлы щитка. Должны быть коллайдеры.")]
    public LayerMask nodeMask = ~0;

    [Header("Клавиши")]
    public KeyCode undoKey = KeyCode.Z;

    private Camera _cam;

    private void Start()
    {
        // Cached here, and fetched again in Update while it is still null.
        _cam = Camera.main;
    }

    private void Update()
    {
        if (Time.timeScale <= 0f) return;
        if (WireBuilder.Instance == null) return;
        // Схему можно менять только в фазе сборки.
        if (MissionState.Instance != null && MissionState.Instance.Phase != MissionPhase.Assembly) return;
        if (_cam == null)
        {
            _cam = Camera.main;
            if (_cam == null) return;
        }

        var catalog = WireCatalog.Instance;
        if (catalog != null)
        {
            // Capped at 9 because only keys 1–9 exist, and key 1 selects index 0. With 12 catalog
            // types, types 10–12 cannot be reached from the keyboard.
            int typeCount = Mathf.Min(catalog.Count, 9);
            for (int i = 0; i < typeCount; i++)
            {
                // Relies on KeyCode.Alpha1 through Alpha9 being consecutive enum values.
                if (Input.GetKeyDown(KeyCode.Alpha1 + i)) WireBuilder.Instance.SelectType(i);
            }
        }

        if (Input.GetKeyDown(undoKey)) WireBuilder.Instance.UndoLast();

        if (Input.GetMouseButtonDown(1))
        {
            var node = FindNode();
            if (node != null)
            {
                WireBuilder.Instance.StartOrFinishWire(node);
            }
            else
            {
                WireBuilder.Instance.CancelIfPending();
            }
        }
    }

    private ElectricNode FindNode()
    {
        // A ray along the camera's forward axis passes through the screen center.
        var ray = new Ray(_cam.transform.position, _cam.transform.forward);
        if (Physics.Raycast(ray, out var hit, range, nodeMask, QueryTriggerInteraction.Ignore))
        {
            // коллайдер может стоять на дочернем объекте узла
            return hit.collider.GetComponentInParent<ElectricNode>();
        }
        return null;
    }
}
