/*
 * Plays a repeating, staggered fade-in of the wave CanvasGroups only while the pointer is over
 * this element. On exit, every wave is shown fully opaque. The handle in animCoroutine stops a
 * second pointer enter from starting a parallel loop, and it lets exit stop the loop.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class SoundWaveAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Перетащите сюда волны (с Canvas Group)")]
    public CanvasGroup[] soundWaves;

    public float delayBetweenWaves = 0.15f;
    public float fadeDuration = 0.3f;

    private Coroutine animCoroutine;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (animCoroutine == null)
        {
            animCoroutine = StartCoroutine(AnimateWaves());
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (animCoroutine != null)
        {
            StopCoroutine(animCoroutine);
            // Clearing the handle lets the next pointer enter start the loop again.
            animCoroutine = null;
        }
        
        // Возвращаем все волны к статусу "активная"
        foreach (var cg in soundWaves)
        {
            if (cg != null)
            {
                cg.alpha = 1f;
            }
        }
    }

    private IEnumerator AnimateWaves()
    {
        while (true) // Бесконечный цикл анимации, пока курсор внутри
        {
            for (int i = 0; i < soundWaves.Length; i++)
            {
                StartCoroutine(FadeWave(soundWaves[i]));
                yield return new WaitForSeconds(delayBetweenWaves);
            }
            
            // Небольшая пауза перед следующим кругом анимации
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator FadeWave(CanvasGroup cg)
    {
        // Each wave snaps to transparent and then ramps to opaque over fadeDuration. It stays
        // opaque until the next pass resets it.
        cg.alpha = 0f;
        
        // Плавное появление волны
        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(0f, 1f, t / fadeDuration);
            yield return null;
        }
        cg.alpha = 1f;
    }
}
