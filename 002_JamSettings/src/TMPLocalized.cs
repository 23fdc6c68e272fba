using UnityEngine;
using TMPro;
using JamSettings;

/// <summary>
/// Хранит обе локализации прямо на тексте (смотрите в Inspector)
/// и обновляет его при смене языка.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class TMPLocalized : MonoBehaviour
{
    [TextArea] public string russian;
    [TextArea] public string english;

    TMP_Text label;
    GameLanguage lastLang;

    void Awake() { label = GetComponent<TMP_Text>(); }

    void OnEnable() { Apply(); }

    /// <summary>
    /// Polling each frame picks up a language change without any event subscription.
    /// </summary>
    void Update()
    {
        // Если язык сменили — обновляем текст
        if (lastLang != GameSettings.CurrentLanguage)
            Apply();
    }

    public void Apply()
    {
        // Apply may run from outside before Awake, so the label is fetched lazily.
        if (label == null) label = GetComponent<TMP_Text>();
        lastLang = GameSettings.CurrentLanguage;
        // Any language other than English shows the Russian text.
        label.text = (lastLang == GameLanguage.English) ? english : russian;
    }
}
