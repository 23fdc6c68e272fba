/*
 * Hands its ordered speaker/text lines to the shared DialogueUI. When that dialogue completes or
 * is skipped, it fires onFinished and then advances the linked QuestDirector by one step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class DialogueLine
{
    public string speaker;
    [TextArea(2, 5)] public string text;
}

public class DialogueTrigger : MonoBehaviour
{
    [Header("Реплики по порядку")]
    public List<DialogueLine> lines = new List<DialogueLine>();

    [Header("Связь с квестом")]
    public QuestDirector director;

    [Header("События")]
    public UnityEvent onFinished;

    public void Play()
    {
        // Если UI диалогов нет в сцене —
        // фолбэк: сразу помечаем финиш.
        if (DialogueUI.Instance == null)
        {
            Debug.LogWarning("[DialogueTrigger] DialogueUI не найден!");
            HandleFinished();
            return;
        }

        // DialogueUI keeps HandleFinished as the finish callback; if another trigger's Play
        // replaces this dialogue, that callback is dropped and never runs.
        DialogueUI.Instance.Play(this, lines, HandleFinished);
    }

    void HandleFinished()
    {
        onFinished?.Invoke();
        if (director != null)
            director.CompleteStep();
    }
}
