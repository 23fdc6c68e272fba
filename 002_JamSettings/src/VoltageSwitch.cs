/*
 * Cycles a switch through a list of voltages, one step per interaction. It answers two separate
 * questions: does the chosen value equal the blueprint value, and does it equal the value the
 * device really needs. Awake replaces an empty option list, clamps the start position, and draws
 * the initial state without sound or event. Interact advances with wraparound, then redraws and
 * plays the click and event. The label and the knob are both driven from the single index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Многопозиционный переключатель питания по кругу. У каждого показано ровно то, что на
/// чертеже. Разгадка в том, что для части узлов на чертеже выбрано не то значение:
/// для них нужно 48 В, а написано 12, 27 или вообще ничего.
/// </summary>
public class VoltageSwitch : MonoBehaviour, IInteractable
{
    [Tooltip("Доступные значения, по кругу")]
    public float[] options = { 12f, 27f, 48f };

    [Tooltip("Номер значения при старте (0 это первое в списке)")]
    public int startIndex;

    [Header("Чертёж и правда")]
    [Tooltip("Что написано на чертеже. Кнопка проверки сравнивает с этим.")]
    public float blueprintVoltage = 12f;

    [Tooltip("Что устройству нужно на самом деле. Игрок этого не знает.")]
    public float requiredVoltage = 48f;

    public string displayName = "Привод";

    [Header("Вид (необязательно)")]
    [Tooltip("Текст рядом с переключателем: «27 В»")]
    public TMP_Text label;

    [Tooltip("Ручка, которая поворачивается по шагам")]
    public Transform knob;
    public Vector3 knobAxis = Vector3.up;
    public float knobDegreesPerStep = 45f;

    public AudioSource audioSource;
    public AudioClip clickClip;

    public UnityEvent onChanged;

    private int _index;
    private Quaternion _knobRest = Quaternion.identity;

    public float Voltage
    {
        get
        {
            if (options == null || options.Length == 0)
            {
                return 0f;
            }
            return options[_index];
        }
    }

    /// <summary>
    /// Совпадает ли с тем, что нарисовано, не с тем, что нужно
    /// </summary>
    public bool MatchesBlueprint
    {
        // The comparison uses a tolerance, so float values entered in the inspector still count as
        // equal.
        get { return Mathf.Approximately(Voltage, blueprintVoltage); }
    }

    public bool MatchesRequirement
    {
        get { return Mathf.Approximately(Voltage, requiredVoltage); }
    }

    public string PromptText
    {
        get { return displayName + ": " + Format(Voltage) + " В. Переключить"; }
    }

    public bool IsAvailable
    {
        // With one option there is nothing to switch to, so the switch reports itself unavailable
        // and Interact does nothing.
        get { return options != null && options.Length > 1; }
    }

    void Awake()
    {
        if (options == null || options.Length == 0)
        {
            options = new[] { 12f, 27f, 48f };
        }
        // A start index out of range is pulled to the nearest end: 5 with three options gives 2,
        // and -1 gives 0.
        _index = Mathf.Clamp(startIndex, 0, options.Length - 1);
        if (knob != null)
        {
            // Stores the rest pose. Each step's rotation is applied on top of it instead of
            // accumulating, so the knob angle depends only on the index.
            _knobRest = knob.localRotation;
        }
        Apply(false);
    }

    /// <summary>
    /// E по самому переключателю меняет положение
    /// </summary>
    public void Interact()
    {
        if (!IsAvailable)
        {
            return;
        }
        // Wraps around: with three options, index 2 goes back to 0, and the knob returns to its
        // rest angle.
        _index = (_index + 1) % options.Length;
        Apply(true);
    }

    private void Apply(bool notify)
    {
        if (label != null)
        {
            label.text = Format(Voltage) + " В";
        }

        if (knob != null)
        {
            // Index 2 at 45 degrees per step turns the knob 90 degrees from rest about the
            // normalized axis.
            knob.localRotation = _knobRest * Quaternion.AngleAxis(_index * knobDegreesPerStep, knobAxis.normalized);
        }

        if (notify)
        {
            if (audioSource != null && clickClip != null)
            {
                audioSource.PlayOneShot(clickClip);
            }

            if (onChanged != null)
            {
                onChanged.Invoke();
            }
        }
    }

    private static string Format(float v)
    {
        // Whole numbers print without decimals, so 48 becomes "48". Other values show at most one
        // decimal, so 12.5 becomes "12.5", with the separator set by the current culture.
        return Mathf.Approximately(v, Mathf.Round(v)) ? Mathf.RoundToInt(v).ToString() : v.ToString("0.#");
    }
}
