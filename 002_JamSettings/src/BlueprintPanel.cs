/*
 * Drives the tablet's text: the blueprint from the checker, the currently selected wire type, and
 * short timed messages. Start subscribes to WireBuilder's TypeChanged and Message events and shows
 * the current selection once; OnDestroy unsubscribes. Update toggles the panel by key and clears a
 * message once its real-time timer runs out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI планшета: чертёж, выбранный провод, сообщения. Сам Canvas и панель со стеклом
/// собираешь в сцене как обычный UI, здесь только вывод текста.
/// </summary>
public class BlueprintPanel : MonoBehaviour
{
    public BlueprintChecker checker;

    [Header("UI")]
    [Tooltip("Корень планшета: показывается и прячется по Tab")]
    public GameObject panelRoot;
    public TextMeshProUGUI blueprintText;
    [Tooltip("Строка «Выбран провод: ...», можно держать на экране постоянно")]
    public TextMeshProUGUI selectedWireText;
    [Tooltip("Короткие сообщения («Провод убран», ошибки)")]
    public TextMeshProUGUI messageText;
    public float messageSeconds = 2.5f;

    [Header("Управление")]
    public KeyCode toggleKey = KeyCode.Tab;
    public bool startOpen = true;

    private float _messageTimer;

    private void Start()
    {
        if (panelRoot != null) panelRoot.SetActive(startOpen);
        if (messageText != null) messageText.text = "";
        RefreshBlueprint();

        // Subscribes only if WireBuilder already exists at Start. If it appears later, the panel
        // never receives its events.
        if (WireBuilder.Instance != null)
        {
            WireBuilder.Instance.TypeChanged += OnTypeChanged;
            WireBuilder.Instance.Message += ShowMessage;
            // Shows the type that was selected before the subscription existed.
            OnTypeChanged(WireBuilder.Instance.SelectedType);
        }
    }

    private void OnDestroy()
    {
        if (WireBuilder.Instance != null)
        {
            WireBuilder.Instance.TypeChanged -= OnTypeChanged;
            WireBuilder.Instance.Message -= ShowMessage;
        }
    }

    private void Update()
    {
        // The toggle key is ignored while time is stopped (timeScale 0).
        if (Time.timeScale > 0f && panelRoot != null && Input.GetKeyDown(toggleKey))
        {
            panelRoot.SetActive(!panelRoot.activeSelf);
        }

        if (_messageTimer > 0f)
        {
            // Unscaled time keeps messages expiring during a pause. With messageSeconds 2.5, the
            // text clears after 2.5 real seconds, and each new message restarts the full
            // countdown.
            _messageTimer -= Time.unscaledDeltaTime;
            if (_messageTimer <= 0f && messageText != null) messageText.text = "";
        }
    }

    /// <summary>Перерисовать чертёж из текущих связей проверки.</summary>
    public void RefreshBlueprint()
    {
        // Called only once from Start here. Later changes to the checker's links appear only when
        // this is called again.
        if (blueprintText != null && checker != null)
        {
            blueprintText.text = checker.GetBlueprintText();
        }
    }

    private void OnTypeChanged(WireCatalog.WireType type)
    {
        // A null type leaves the previous text in place.
        if (selectedWireText == null || type == null) return;
        selectedWireText.text = "Провод: <color=" + WireCatalog.Hex(type.color) + ">"
            + type.colorName + ", " + type.label + "</color>";
    }

    public void ShowMessage(string text)
    {
        if (messageText == null) return;
        messageText.text = text;
        _messageTimer = messageSeconds;
    }
}
