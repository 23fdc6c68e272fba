/*
 * Runs a linear list of quest steps. Next turns off the previous step's outline, moves the index
 * on, enables the new outline and fills the UI; after the last step it clears the UI and can quit.
 * Reach and Leave steps finish in Update by distance to their target. Interact only shows distance
 * and waits for CompleteStep, Collect counts AddCollect calls, and Notify finishes after
 * notifySeconds. Complete clears active and calls Next one second later; the cleared flag blocks
 * double completion in between.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class QuestDirector : MonoBehaviour
{
    [System.Serializable]
    public class Step
    {
        public StepType type = StepType.Reach;
        public string title;
        [TextArea] public string description;
        public Transform target;
        public GameObject outlineObject; 
        public float radius = 2f;
        public int requiredCount = 1;
        public float notifySeconds = 2f;
    }

    public enum StepType { Reach, Interact, Collect, Leave, Notify }

    public QuestUI ui;
    public Transform player;
    public List<Step> steps = new List<Step>();
    public bool autoStart = true;

    /// <summary>
    /// -1 means no step has started; Next increments before reading, so the first call shows step
    /// 0.
    /// </summary>
    private int index = -1;
    private int collected;
    private bool active;

    [Header("Финал")]
    [Tooltip("Закрыть игру после последнего шага?")]
    public bool quitOnFinish = true;

    void Start()
    {
        if (autoStart) StartQuest();
    }

    public void StartQuest()
    {
        index = -1;
        Next();
    }

    void Next()
    {
        // выключаем обводку с предыдущего шага
        if (index >= 0 && index < steps.Count)
        {
            var prev = steps[index];
            if (prev.outlineObject) prev.outlineObject.SetActive(false);
        }

        index++;
        if (index >= steps.Count)
        {
            ui.Clear();

            if (quitOnFinish)
            {
                Debug.Log("Игра пройдена! Выход...");
                // Application.Quit has no effect when running in the Editor.
                Application.Quit();
            }
            return;
        }

        var s = steps[index];
        collected = 0;
        active = true;

        // включаем обводку на новой цели
        if (s.outlineObject) s.outlineObject.SetActive(true);

        if (s.type == StepType.Notify)
        {
            ui.ShowNotification(s.title);
            // The index is passed so the routine can check whether its step is still the current
            // one.
            StartCoroutine(NotifyRoutine(s.notifySeconds, index));
            return;
        }

        // Collect and Notify steps never show a distance, and neither does any step without a
        // target.
        bool showDist = (s.type == StepType.Reach || s.type == StepType.Leave || s.type == StepType.Interact)
                        && s.target != null;
        ui.SetStep(s.title, s.description, showDist);
    }

    IEnumerator NotifyRoutine(float t, int stepIndex)
    {
        yield return new WaitForSeconds(t);
        // Completes only its own step, and only while it is still active: CompleteStep may have
        // completed it during the wait, and a later step may be current by now.
        if (active && index == stepIndex) Complete();
    }

    void Update()
    {
        if (!active || index < 0 || index >= steps.Count) return;
        var s = steps[index];

        // Without a target or player, a Reach or Leave step cannot finish here and waits for
        // CompleteStep.
        if (s.target == null || player == null) return;

        float d = Vector3.Distance(player.position, s.target.position);

        if (s.type == StepType.Reach)
        {
            ui.SetDistance(d);
            // Reach finishes at or inside the radius; Leave finishes only once the player is
            // strictly beyond it.
            if (d <= s.radius) Complete();
        }
        else if (s.type == StepType.Leave)
        {
            ui.SetDistance(d);
            if (d > s.radius) Complete();
        }
        else if (s.type == StepType.Interact)
        {
            ui.SetDistance(d);
        }
    }

    public void CompleteStep()
    {
        // Finishes a step of any type, not only Interact; calls made during the delay after a
        // completion are ignored.
        if (!active) return;
        Complete();
    }

    public void AddCollect()
    {
        if (!active || steps[index].type != StepType.Collect) return;

        var s = steps[index];
        collected++;
        // For example, description "Samples" after the second of three pickups shows "Samples
        // (2/3)".
        ui.SetStep(s.title, $"{s.description} ({collected}/{s.requiredCount})", false);

        if (collected >= s.requiredCount)
            Complete();
    }

    void Complete()
    {
        // Clearing active first stops Update, CompleteStep and AddCollect from completing the same
        // step again during the delay.
        active = false;
        ui.ShowNotification("Этап выполнен!");
        StartCoroutine(AdvanceDelay());
    }

    IEnumerator AdvanceDelay()
    {
        // This wait uses scaled time, so it stretches when timeScale is lowered and stalls at
        // zero.
        yield return new WaitForSeconds(1f);
        Next();
    }
}
