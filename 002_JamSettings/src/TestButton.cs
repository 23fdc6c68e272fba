using UnityEngine;

/// <summary>
/// Кнопка стенда «Проверить схему». Доступна в фазе сборки; нажатие запускает
/// проверку схемы по чертежу.
/// </summary>
public class TestButton : MonoBehaviour, IInteractable
{
    public BlueprintChecker checker;
    public string prompt = "Проверить схему";

    public string PromptText { get { return prompt; } }

    /// <summary>
    /// Without MissionState the button is always available, as long as a checker is set.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            if (checker == null) return false;
            return MissionState.Instance == null || MissionState.Instance.Phase == MissionPhase.Assembly;
        }
    }

    public void Interact()
    {
        if (checker != null) checker.RunTest();
    }
}
