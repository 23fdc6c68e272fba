using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Каталог типов проводов.
///
/// Каждый тип обозначен напряжением и цветом:
///
///   0 — 12 В, синий
///   1 — 27 В, красный
///   2 — 48 В, жёлтый
/// </summary>
public class WireCatalog : MonoBehaviour
{
    /// <summary>
    /// One entry of the catalog: voltage is the value wires copy, color drives the wire tint, label
    /// and colorName are text only.
    /// </summary>
    [System.Serializable]
    public class WireType
    {
        public string label;
        public float voltage;
        public Color color;
        /// <summary>Цвет словами.</summary>
        public string colorName;
    }

    /// <summary>
    /// Index into this list is the wire type number; Get clamps out-of-range indices, so reordering
    /// changes which type a saved index means.
    /// </summary>
    public List<WireType> types = new List<WireType>
    {
        new WireType { label = "12 В", voltage = 12f, colorName = "синий",
                       color = new Color(0.25f, 0.5f,  1f) },

        new WireType { label = "27 В", voltage = 27f, colorName = "красный",
                       color = new Color(1f,    0.2f, 0.2f) },

        new WireType { label = "48 В", voltage = 48f, colorName = "жёлтый",
                       color = new Color(1f,   0.85f, 0.1f) },
    };

    public static WireCatalog Instance { get; private set; }

    private void Awake()
    {
        // Destroys only this component, not the GameObject, so other components on a duplicate
        // object survive.
        if (Instance != null && Instance != this) { Destroy(this); return; }
        Instance = this;
    }

    /// <summary>Тип по индексу; индекс зажимается в допустимые пределы. Пустой каталог — null.</summary>
    public WireType Get(int index)
    {
        if (types == null || types.Count == 0) return null;
        // Clamping means a too-large index returns the last type, e.g. index 7 with three types
        // gives the 48 V entry.
        return types[Mathf.Clamp(index, 0, types.Count - 1)];
    }

    public int Count => types != null ? types.Count : 0;

    /// <summary>Цвет в HTML-записи вида #RRGGBB.</summary>
    public static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);
}
