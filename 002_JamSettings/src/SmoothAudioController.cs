/*
 * Fades the attached AudioSource's volume, pitch, or both toward the values set for the menu while
 * the settings menu object is active in the hierarchy, and back to its starting values when it is
 * not.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SmoothAudioController : MonoBehaviour
{
    public enum EffectMode { Slowdown, Mute, Both }

    [Header("Режим эффекта")]
    [Tooltip("Что делать с музыкой при открытых настройках.")]
    public EffectMode effectMode = EffectMode.Mute;

    [Tooltip("Скорость плавного перехода громкости.")]
    public float volumeTransitionSpeed = 3f;

    [Header("Ссылки")]
    [Tooltip("Объект меню настроек. Когда он активен, применяется эффект.")]
    public GameObject settingsMenu;

    [Header("Настройки замедления")]
    [Tooltip("Целевая высота тона при открытых настройках (1 = норма, 0.5 = половина скорости).")]
    [Range(0.1f, 2f)]
    public float slowPitch = 0.5f;

    [Tooltip("Скорость плавного перехода высоты тона.")]
    public float pitchTransitionSpeed = 2f;

    [Header("Настройки заглушения")]
    [Tooltip("Целевая громкость при открытых настройках (0 = полная тишина).")]
    [Range(0f, 1f)]
    public float mutedVolume = 0f;

    private AudioSource audioSource;
    private float defaultPitch;
    private float defaultVolume;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // Starting values read here are the targets restored whenever the menu closes.
        defaultPitch = audioSource.pitch;
        defaultVolume = audioSource.volume;
    }

    void Update()
    {
        bool menuActive = settingsMenu != null && settingsMenu.activeInHierarchy;

        if (effectMode == EffectMode.Mute || effectMode == EffectMode.Both)
        {
            float targetVolume = menuActive ? mutedVolume : defaultVolume;
            // Unscaled time keeps the fade moving when Time.timeScale is 0; each frame closes a
            // fraction of the gap, for example 3 × 0.02 s = 6%.
            audioSource.volume = Mathf.Lerp(audioSource.volume, targetVolume, Time.unscaledDeltaTime * volumeTransitionSpeed);
        }

        if (effectMode == EffectMode.Slowdown || effectMode == EffectMode.Both)
        {
            float targetPitch = menuActive ? slowPitch : defaultPitch;
            audioSource.pitch = Mathf.Lerp(audioSource.pitch, targetPitch, Time.unscaledDeltaTime * pitchTransitionSpeed);
        }
    }
}
