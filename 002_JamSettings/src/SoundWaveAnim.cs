/*
 * Loops forever from Start, fading each CanvasGroup in turn from transparent to opaque and back
 * out. Wave starts are staggered, and each full pass ends with a half-second pause. Every wave
 * runs in its own coroutine, so several fades overlap.
 */
using UnityEngine;
using System.Collections;

public class SoundWaveAnim : MonoBehaviour
{
    [Header("Перетащите сюда дуги-волны")]
    public CanvasGroup[] soundWaves;

    public float delayBetweenWaves = 0.15f;
    public float fadeDuration = 0.3f;

    void Start()
    {
        StartCoroutine(AnimateWaves());
    }

    private IEnumerator AnimateWaves()
    {
        while (true) // Бесконечный цикл анимации
        {
            for (int i = 0; i < soundWaves.Length; i++)
            {
                StartCoroutine(FadeInOut(soundWaves[i]));
                // With the default 0.15 s stagger and 0.3 s fade, each wave starts while the
                // previous one is still fading in.
                yield return new WaitForSeconds(delayBetweenWaves);
            }
            
            // Небольшая пауза перед следующим кругом анимации
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator FadeInOut(CanvasGroup cg)
    {
        // Плавное появление
        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(0f, 1f, t / fadeDuration);
            yield return null;
        }
        cg.alpha = 1f;

        // Плавное исчезновение
        t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(1f, 0f, t / fadeDuration);
            yield return null;
        }
        cg.alpha = 0f;
    }
}
