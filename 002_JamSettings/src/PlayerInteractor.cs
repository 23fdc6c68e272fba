/*
 * Each frame, finds the nearest DialogueTrigger within interactRadius, shows a localized prompt,
 * and starts that trigger's dialogue on interactKey. The started trigger is remembered as
 * activeDialogueOwner. While its dialogue is open, walking beyond leaveRadius collapses it through
 * DialogueUI.Pause. While collapsed, pressing the key again within interactRadius resumes it. An
 * open settings menu hides the prompt and suspends all of this.
 */
using UnityEngine;

public class PlayerInteractor : MonoBehaviour
{
    [Header("Радиус поиска NPC")]
    public float interactRadius = 2.5f;
    [Tooltip("При каком расстоянии диалог сворачивается, если игрок уходит")]
    public float leaveRadius = 3.5f;
    public KeyCode interactKey = KeyCode.E;

    [Header("Подсказка на экране")]
    public GameObject promptRoot;
    public TMPro.TMP_Text promptText;

    public string promptRu = "[E] Поговорить";
    public string promptEn = "[E] Talk";

    private DialogueTrigger current;
    private DialogueTrigger activeDialogueOwner;

    void Update()
    {
        if (JamSettings.SettingsMenuUI.IsOpen)
        {
            SetPrompt(false);
            return;
        }

        // ДИАЛОГ ОТКРЫТ — следим за дистанцией до собеседника.
        if (activeDialogueOwner != null && DialogueUI.IsOpen)
        {
            // Ушёл дальше leaveRadius → сворачиваем в подсказку.
            if (Vector3.Distance(transform.position, activeDialogueOwner.transform.position) > leaveRadius)
            {
                // Once paused, root is hidden, so IsOpen turns false and later frames take the
                // collapsed branch below.
                DialogueUI.Instance.Pause();
            }
            SetPrompt(false);  // во время открытого диалога подсказка всегда скрыта
            return;
        }

        // ДИАЛОГ СВЁРНУТ — продолжаем его, если игрок подошёл и нажал клавишу.
        if (activeDialogueOwner != null && !DialogueUI.IsOpen)
        {
            // Resuming needs the tighter interactRadius, while pausing needs to pass leaveRadius;
            // between the two distances the dialogue stays as it is.
            if (Vector3.Distance(transform.position, activeDialogueOwner.transform.position) <= interactRadius)
            {
                if (Input.GetKeyDown(interactKey))
                {
                    DialogueUI.Instance.Resume();
                    SetPrompt(false);
                    return;
                }
            }

            // Диалога больше нет → разрешаем запуск нового.
            if (DialogueUI.Instance == null || DialogueUI.Instance.CurrentOwner == null)
            {
                activeDialogueOwner = null;
            }
        }

        // 1) Обычный поиск подсказки.
        current = FindClosest();
        SetPrompt(current != null);

        if (current != null && Input.GetKeyDown(interactKey))
        {
            activeDialogueOwner = current;
            current.Play();
            SetPrompt(false);
        }
    }

    bool IsOwnerStillBusy(DialogueTrigger owner)
    {
        return true;
    }

    DialogueTrigger FindClosest()
    {
        DialogueTrigger best = null;
        float bestD = float.MaxValue;
        // Colliders on child objects count through GetComponentInParent; ranking uses the distance
        // to the trigger's transform, not to the hit collider.
        foreach (var col in Physics.OverlapSphere(transform.position, interactRadius))
        {
            var trigger = col.GetComponentInParent<DialogueTrigger>();
            if (trigger == null) continue;
            float dist = Vector3.Distance(transform.position, trigger.transform.position);
            if (dist < bestD) { bestD = dist; best = trigger; }
        }
        return best;
    }

    void SetPrompt(bool show)
    {
        if (promptRoot != null) promptRoot.SetActive(show);
        // Any language other than English gets the Russian prompt.
        if (show && promptText != null)
            promptText.text = JamSettings.GameSettings.CurrentLanguage == JamSettings.GameLanguage.English
                ? promptEn
                : promptRu;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, interactRadius);
        Gizmos.color = new Color(1f, 0.4f, 0.4f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, leaveRadius);
    }
}
