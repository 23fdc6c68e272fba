using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Пульт оператора.
///
/// На нажатие зовёт <see cref="RoverOperator.Engage"/>.
///
/// Замок: пока <see cref="locked"/> истинно, [E] по консоли не садит за пульт и
/// зовёт <see cref="onLockedAttempt"/>.
/// </summary>
public class OperatorConsole : MonoBehaviour, IInteractable
{
    public RoverOperator roverOperator;

    public string prompt = "Сесть за пульт";
    public string lockedPrompt = "Пульт ещё не готов";

    [Header("Замок (необязательно)")]
    public bool locked;

    // Попытка нажать, пока заперто: звук отказа или короткая подсказка.
    public UnityEvent onLockedAttempt;

    /// <summary>Снять замок.</summary>
    public void Unlock() => locked = false;

    /// <summary>Поставить замок обратно.</summary>
    public void Lock() => locked = true;

    public string PromptText => locked ? lockedPrompt : prompt;

    /// <summary>
    /// Availability ignores the lock, so the locked prompt and event still reach the player.
    /// </summary>
    public bool IsAvailable => roverOperator != null && !roverOperator.IsOperating;

    public void Interact()
    {
        if (!IsAvailable) return;

        // Locked attempts fire the event instead of engaging the operator.
        if (locked)
        {
            if (onLockedAttempt != null) onLockedAttempt.Invoke();
            return;
        }

        roverOperator.Engage();
    }
}
