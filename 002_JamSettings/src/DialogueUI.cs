/*
 * Shows one dialogue at a time through a scene-wide instance. Play stores the owner, lines and
 * finish callback and starts TypeRoutine, which reveals the current line character by character in
 * unscaled time. Advance, from clickArea or Space/Return, either completes the line being typed or
 * moves to the next one; past the last line, or on SkipAll, FinishCompleted closes everything and
 * then runs the callback. Pause and Resume hide and reshow the panel while keeping the owner and
 * line index. The cursor is freed while a dialogue is shown and relocked on close unless the
 * settings menu is open.
 */
using System.Collections;
using System.Collections.Generic;
using JamSettings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogueUI : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later DialogueUI destroys its own GameObject, so every caller
    /// reaches the single scene copy through this field.
    /// </summary>
    public static DialogueUI Instance;

    [Header("UI")]
    public GameObject root;
    public TMP_Text speakerText;
    public TMP_Text bodyText;
    public GameObject continueHint;
    public Button skipButton;
    public Button clickArea;

    [Header("Печать")]
    [Range(5f, 120f)]
    public float charsPerSecond = 40f;
    public float punctuationPause = 0.15f;

    // ---------- state ----------
    private List<DialogueLine> lines;
    private int index;
    private bool isTyping;
    private Coroutine typingRoutine;
    private UnityAction onFinished;
    private DialogueTrigger owner;
    private bool paused;

    /// <summary>
    /// Also false while paused, because Pause deactivates root; PlayerInteractor relies on this to
    /// tell an open dialogue from a collapsed one.
    /// </summary>
    public static bool IsOpen => Instance != null && Instance.root != null && Instance.root.activeSelf;

    /// <summary>
    /// Null once a dialogue has closed; PlayerInteractor checks it to release the NPC it was
    /// tracking.
    /// </summary>
    public DialogueTrigger CurrentOwner => owner;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        if (clickArea != null) clickArea.onClick.AddListener(Advance);
        if (skipButton != null) skipButton.onClick.AddListener(SkipAll);
        if (root != null) root.SetActive(false);
    }

    void Update()
    {
        // Если диалог не открыт — ничего не делаем.
        if (root == null || !root.activeSelf) return;

        // Решение по паузе уже пришло из PlayerInteractor — не переопределяем.
        if (paused) return;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            Advance();
    }

    // ============== PUBLIC ==============

    public void Play(DialogueTrigger source, List<DialogueLine> dialogue, UnityAction finished)
    {
        // A null or empty list runs the callback at once and leaves the panel and any current
        // dialogue untouched.
        if (dialogue == null || dialogue.Count == 0)
        {
            finished?.Invoke();
            return;
        }

        // Другой триггер заговорил во время чужого диалога — безусловный сброс.
        if (owner != null && owner != source)
            ForceCloseInternal();

        // When the same source calls Play again, nothing is closed first: its state is overwritten
        // and typing restarts from the first line.
        owner = source;
        lines = dialogue;
        index = 0;
        onFinished = finished;
        paused = false;
        root.SetActive(true);
        ShowLine(lines[index]);

        // Курсор на старт диалога
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        root.SetActive(true);
        ShowLine(lines[index]);
    }

    public void Pause()
    {
        // Ignored with no dialogue or when already paused; stopping the coroutine here is why
        // Resume must retype the line.
        if (owner == null || paused) return;

        paused = true;
        if (typingRoutine != null) { StopCoroutine(typingRoutine); typingRoutine = null; }
        isTyping = false;
        root.SetActive(false);
    }

    public void Resume()
    {
        if (owner == null || !paused) return;

        paused = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        root.SetActive(true);
        // The index is kept, but the current line is typed again from its first character.
        ShowLine(lines[index]);
    }

    // ============== INTERNAL ==============

    void ShowLine(DialogueLine line)
    {
        if (speakerText != null) speakerText.text = line.speaker;
        // Stopping the previous coroutine first keeps two typers from writing bodyText at once.
        if (typingRoutine != null) StopCoroutine(typingRoutine);
        typingRoutine = StartCoroutine(TypeRoutine(line.text));
    }

    IEnumerator TypeRoutine(string text)
    {
        isTyping = true;
        if (continueHint != null) continueHint.SetActive(false);

        bodyText.text = text;
        bodyText.maxVisibleCharacters = 0;
        // ForceMeshUpdate fills textInfo immediately, so total counts rendered characters rather
        // than raw string length including rich-text tags.
        bodyText.ForceMeshUpdate();
        int total = bodyText.textInfo.characterCount;

        float acc = 0f;
        int visible = 0;

        while (visible < total)
        {
            int before = visible;
            acc += Time.unscaledDeltaTime * charsPerSecond;
            // Fractions carry over in acc: at 40 chars/s with 0.016 s frames, the first frame
            // gives 0.64 and shows nothing, the second gives 1.28, shows one and keeps 0.28. A
            // long frame can reveal several characters at once.
            while (acc >= 1f && visible < total) { acc -= 1f; visible++; }
            bodyText.maxVisibleCharacters = visible;

            if (visible > before && visible < total)
            {
                char prev = bodyText.textInfo.characterInfo[visible - 1].character;
                // The pause is applied only between characters, never after the last one, and once:
                // on the pass in which the mark appeared.
                if (prev == '.' || prev == '!' || prev == '?' || prev == '…')
                    yield return new WaitForSecondsRealtime(punctuationPause);
            }
            yield return null;
        }

        // Also covers text with no visible characters, where the loop never runs.
        bodyText.maxVisibleCharacters = total;
        isTyping = false;
        if (continueHint != null) continueHint.SetActive(true);
    }

    public void Advance()
    {
        if (owner == null || paused) return;   // диалог не открыт / на паузе — игнорируем

        // A press during typing only reveals the rest of the line; the next press moves on.
        if (!isTyping)
        {
            index++;
            if (index >= lines.Count)
            {
                FinishCompleted();
                return;
            }
            ShowLine(lines[index]);
        }
        else
        {
            if (typingRoutine != null) StopCoroutine(typingRoutine);
            isTyping = false;
            bodyText.maxVisibleCharacters = bodyText.textInfo.characterCount;
            if (continueHint != null) continueHint.SetActive(true);
        }
    }

    public void SkipAll()
    {
        if (owner == null) return;
        FinishCompleted();
    }

    void FinishCompleted()
    {
        // Copied before ForceCloseInternal clears it, so the callback runs on a reset state and
        // may start a new dialogue through Play.
        var cb = onFinished;
        ForceCloseInternal();
        cb?.Invoke();
    }

    void ForceCloseInternal()
    {
        if (typingRoutine != null) { StopCoroutine(typingRoutine); typingRoutine = null; }
        isTyping = false;
        paused = false;
        owner = null;
        onFinished = null;
        lines = null;
        index = 0;
        if (root != null) root.SetActive(false);

        // Диалог закрыт. Возвращаем курсор только если
        // в этот момент не открыто другое модальное окно.
        RestoreCursorIfNoMenu();
    }

    /// <summary>
    /// Static and reads only the menu flag, so it can be called even with no dialogue state left.
    /// </summary>
    static void RestoreCursorIfNoMenu()
    {
        // Если открыто меню паузы/настроек — не трогаем курсор.
        if (SettingsMenuUI.IsOpen) return;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
