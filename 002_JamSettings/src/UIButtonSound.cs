using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AudioSource))]
public class UIButtonSound : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    [Header("Аудио клипы")]
    public AudioClip hoverSound;
    public AudioClip clickSound;

    private AudioSource audioSource;

    void Awake()
    {
        // Awake caches the AudioSource that RequireComponent guarantees; both pointer handlers use
        // it without a null check.
        audioSource = GetComponent<AudioSource>();
        // Делаем звук плоским (без 3D эффекта)
        audioSource.spatialBlend = 0f; 
    }

    // Событие: курсор навелся на кнопку (срабатывает даже в неактивном состоянии!)
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (hoverSound != null)
        {
            // PlayOneShot lets a hover sound overlap a click sound instead of cutting it off.
            audioSource.PlayOneShot(hoverSound);
        }
    }

    // Событие: нажали левой кнопкой мыши на кнопку
    public void OnPointerDown(PointerEventData eventData)
    {
        if (clickSound != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }
}
