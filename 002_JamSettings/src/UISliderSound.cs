using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Slider))]
public class UISliderSound : MonoBehaviour
{
    [Header("Аудио клипы")]
    public AudioClip sliderSound;

    private AudioSource audioSource;
    /// <summary>
    /// Slider is guaranteed by RequireComponent, so Awake can subscribe without a null check.
    /// </summary>
    private Slider slider;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        slider = GetComponent<Slider>();

        audioSource.spatialBlend = 0f;

        // Подписываемся на системное событие изменения значения ползунка
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    // Этот метод отработает СРАЗУ, как только значение слайдера хоть чуть-чуть изменится
    private void OnSliderValueChanged(float value)
    {
        // onValueChanged fires on every drag step, so a fast drag queues many overlapping
        // one-shots.
        if (sliderSound != null)
        {
            // Мы используем PlayOneShot, чтобы повторные звуки
            // не обрывали друг друга.
            audioSource.PlayOneShot(sliderSound);
        }
    }

    // Очистка событий при закрытии (хорошая практика в Unity)
    private void OnDestroy()
    {
        // The slider may already be destroyed during teardown; the null check keeps RemoveListener
        // from throwing.
        if (slider != null)
        {
            slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
    }
}
