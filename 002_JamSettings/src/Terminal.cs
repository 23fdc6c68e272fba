/*
 * Models one connection point. Click drives a small state machine over a single static Selected
 * terminal, and every link is stored on both ends through ConnectedTo. Link and Disconnect raise
 * static Connected and Disconnected events that panels listen to for drawing and checking wires. A
 * terminal holds at most one wire, and an occupied one must be unwired before it can join another.
 */
using System;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    [Tooltip("Название для консоли и (позже) для чертежа: «Источник A», «Привод»")]
    public string terminalName = "Клемма";

    [Tooltip("Напряжение на этой клемме. Игрок его НЕ видит, оно нужно только для проверки.")]
    public float voltage = 12f;

    [Tooltip("Объект, который включается, когда клемма выбрана (например, дочерний шарик или кольцо). Можно оставить пустым.")]
    public GameObject highlight;

    [Tooltip("Точка, куда крепится провод (например, пустой дочерний объект у винта). Если пусто, берётся центр клеммы.")]
    public Transform wireAnchor;

    /// <summary>
    /// Link and Disconnect always update both terminals together.
    /// </summary>
    public Terminal ConnectedTo { get; private set; }

    public Vector3 AnchorPosition => wireAnchor != null ? wireAnchor.position : transform.position;

    /// <summary>
    /// One selection is shared by every terminal.
    /// </summary>
    public static Terminal Selected { get; private set; }
    public static event Action<Terminal, Terminal> Connected;
    public static event Action<Terminal, Terminal> Disconnected;

    /// <summary>
    /// Runs before scenes load each play session. It clears the selection and event subscribers
    /// that would otherwise survive when domain reload is turned off.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatic()
    {
        Selected = null;
        Connected = null;
        Disconnected = null;
    }

    void Awake()
    {
        SetHighlight(false);
    }

    /// <summary>
    /// Одна кнопка мыши делает всё:
    /// - ничего не выбрано → выбирает эту клемму;
    /// - клемма уже с проводом → снимает провод;
    /// - выбрана вторая незанятая → соединяет;
    /// - выбрана та же клемма → снимает выбор.
    /// </summary>
    public void Click()
    {
        if (Selected == null)
        {
            // With nothing selected, clicking a wired terminal removes its wire instead of
            // selecting it.
            if (ConnectedTo != null)
            {
                Disconnect();
            }
            else
            {
                Selected = this;
                SetHighlight(true);
            }
            return;
        }

        if (Selected == this)
        {
            ClearSelection();
            return;
        }

        if (ConnectedTo != null)
        {
            Debug.Log("Клемма «" + terminalName + "» уже занята. Сначала снимите с неё провод.");
            return;              // вторая уже с проводом: сначала снять обязательно
        }

        // Selection is cleared first, which also turns off the first terminal's highlight. The
        // pair is then joined with the earlier pick as a.
        Terminal first = Selected;
        ClearSelection();
        Link(first, this);
    }

    /// <summary>Снять провод с этой клеммы и с той, к которой она подключена.</summary>
    public void Disconnect()
    {
        if (ConnectedTo == null) return;

        Terminal other = ConnectedTo;
        // Both sides are cleared before the event fires, so handlers already see both terminals as
        // free.
        ConnectedTo = null;
        other.ConnectedTo = null;

        Disconnected?.Invoke(this, other);
    }

    public static void ClearSelection()
    {
        if (Selected != null) Selected.SetHighlight(false);
        Selected = null;
    }

    static void Link(Terminal a, Terminal b)
    {
        // Both ends are set before Connected fires, so handlers such as CorrectCount see the link.
        a.ConnectedTo = b;
        b.ConnectedTo = a;

        Debug.Log("Соединено: " + a.terminalName + " и " + b.terminalName);
        Connected?.Invoke(a, b);
    }

    void SetHighlight(bool on)
    {
        if (highlight != null) highlight.SetActive(on);
    }
}
