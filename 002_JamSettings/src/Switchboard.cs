using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Щиток. На нём несколько переключателей, и у каждого показан ровно тот вариант,
/// про который написано на чертеже. Понять, какой нужен, можно только измерив нагрузку:
/// тумблер на привод стоит на 48 В, а на чертеже для него выбрано 12 В.
///
/// Кнопка «проверить» (E по щитку) сравнивает всё с чертежом и ничего не знает
/// про нагрузку. Ошибка из-за этого и остаётся незамеченной.
/// </summary>
public class Switchboard : MonoBehaviour, IInteractable
{
    [Tooltip("Все переключатели щитка")]
    public VoltageSwitch[] switches;

    [Tooltip("Переключатель привода: по нему определяется, откажет ли привод на Луне")]
    public VoltageSwitch driveSwitch;

    [Header("Чертёж")]
    [Tooltip("Объект с картинкой чертежа (например, Image на Canvas). Tab показывает и прячет.")]
    public GameObject blueprintPanel;

    public KeyCode blueprintKey = KeyCode.Tab;

    [Header("Сообщения")]
    public TMP_Text messageText;

    [Min(1f)]
    public float messageSeconds = 4f;

    [Header("События")]
    public UnityEvent onTestPassed;
    public UnityEvent onTestFailed;

    public bool TestPassed { get; private set; }

    /// <summary>
    /// Робот сломается на Луне, и мы об этом до этого момента не знали
    /// </summary>
    public bool DriveWillFail
    {
        // No drive switch means no failure.
        get { return driveSwitch != null && !driveSwitch.MatchesRequirement; }
    }

    private float _messageTimer;

    public string PromptText
    {
        get { return "Проверить щиток"; }
    }

    public bool IsAvailable
    {
        get { return true; }
    }

    void Awake()
    {
        if (blueprintPanel != null)
        {
            blueprintPanel.SetActive(false);
        }
        if (messageText != null)
        {
            messageText.text = "";
        }
    }

    void Update()
    {
        // Blueprint toggle and message timer stop while the game is paused.
        if (Time.timeScale <= 0f)
        {
            return;
        }

        if (blueprintPanel != null && Input.GetKeyDown(blueprintKey))
        {
            blueprintPanel.SetActive(!blueprintPanel.activeSelf);
        }

        if (messageText != null && _messageTimer > 0f)
        {
            // Unscaled time, so slow motion does not stretch the message.
            _messageTimer -= Time.unscaledDeltaTime;
            if (_messageTimer <= 0f)
            {
                messageText.text = "";
            }
        }
    }

    /// <summary>
    /// E по щитку — проверка
    /// </summary>
    public void Interact()
    {
        RunTest();
    }

    public void RunTest()
    {
        List<string> wrong = new List<string>();
        if (switches != null)
        {
            foreach (VoltageSwitch s in switches)
            {
                // Compared against the blueprint only, so a switch at the real required voltage is
                // reported as wrong when the drawing differs.
                if (s != null && !s.MatchesBlueprint)
                {
                    wrong.Add(s.displayName);
                }
            }
        }

        if (wrong.Count == 0)
        {
            // TestPassed is never reset to false by a later failing test.
            TestPassed = true;
            Say("Проверка пройдена. Щиток соответствует чертежу.");
            if (onTestPassed != null)
            {
                onTestPassed.Invoke();
            }
        }
        else
        {
            Say("Не совпадает с чертежом: " + string.Join(", ", wrong.ToArray()));
            if (onTestFailed != null)
            {
                onTestFailed.Invoke();
            }
        }
    }

    private void Say(string text)
    {
        if (messageText != null)
        {
            messageText.text = text;
            // Each new message restarts the full timer.
            _messageTimer = messageSeconds;
        }
        else
        {
            // Without a text field the message only goes to the log, and no timer runs.
            Debug.Log("[Switchboard] " + text, this);
        }
    }
}
