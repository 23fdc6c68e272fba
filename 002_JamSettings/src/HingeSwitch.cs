using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Выключатель: крышка пульта, кнопка на двери, рычаг тормоза.
///
/// Кладётся рядом с тем же <see cref="PivotHinge"/>, которым уже двигается деталь.
/// Выключатель только выбирает движение по нажатию: угол проигрывает сам шарнир.
/// </summary>
public class HingeSwitch : MonoBehaviour, IInteractable
{
    public enum SwitchMode
    {
        Toggle,     // повторное нажатие закрывает
        OpenOnly,   // только открывает
        CloseOnly,  // только закрывает
    }

    public PivotHinge hinge;
    public SwitchMode mode = SwitchMode.Toggle;

    [Header("Подсказки (показываются как «[E] ...»)")]
    public string openPrompt = "Открыть";
    public string closePrompt = "Закрыть";
    public string lockedPrompt = "Заперто";

    [Header("Замок (необязательно)")]
    public bool locked;

    // Попытка нажать, пока заперто: звук отказа или короткая подсказка.
    public UnityEvent onLockedAttempt;

    /// <summary>Снять замок.</summary>
    public void Unlock() => locked = false;

    /// <summary>Поставить замок обратно.</summary>
    public void Lock() => locked = true;

    public string PromptText
    {
        get
        {
            if (locked) return lockedPrompt;
            return WantsOpen() ? openPrompt : closePrompt;
        }
    }

    public bool IsAvailable
    {
        get
        {
            // Refusing during motion means a press mid-swing is ignored rather than reversing the
            // hinge.
            if (hinge == null || hinge.IsMoving) return false;
            switch (mode)
            {
                // OpenOnly accepts only a fully closed hinge, within the hinge's 0.5° tolerance.
                case SwitchMode.OpenOnly:  return hinge.IsClosed;
                case SwitchMode.CloseOnly: return hinge.IsOpen;
                default:                   return true;
            }
        }
    }

    public void Interact()
    {
        if (!IsAvailable) return;

        // Locked check follows availability, so the locked event fires only when the switch could
        // otherwise act.
        if (locked)
        {
            if (onLockedAttempt != null) onLockedAttempt.Invoke();
            return;
        }

        switch (mode)
        {
            case SwitchMode.OpenOnly:  hinge.Open();  break;
            case SwitchMode.CloseOnly: hinge.Close(); break;
            default:                   hinge.Toggle(); break;
        }
    }

    private bool WantsOpen()
    {
        // With no hinge the prompt defaults to the open text.
        if (hinge == null) return true;
        if (mode == SwitchMode.OpenOnly)  return true;
        if (mode == SwitchMode.CloseOnly) return false;
        // Toggle shows "open" whenever the hinge is not at the open angle, including part-way.
        return !hinge.IsOpen;
    }
}
