using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Скрипт для плавного увеличения целевого объекта при наведении курсора мыши.
/// Применяется к кнопкам иконок, строкам профиля и т.д.
/// </summary>
public class HoverScale : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Объект для масштабирования")]
    public Transform targetToScale;

    public float scaleMultiplier = 1.05f; // Коэффициент увеличения
    public float lerpSpeed = 10f;         // Скорость анимации (чем выше, тем быстрее)

    private Vector3 originalScale;
    private Vector3 targetScale;

    void Start()
    {
        // Если целевой объект не указан, масштабируем сам объект
        if (targetToScale == null)
        {
            targetToScale = transform;
        }

        // Base scale is captured once; scale changes made to the target later are lost on the next
        // hover.
        originalScale = targetToScale.localScale;
        targetScale = originalScale;
    }

    void Update()
    {
        // Плавная интерполяция текущего масштаба к целевому (эффект затухания/подскока)
        if (targetToScale != null)
        {
            // Running every frame with a fixed target keeps hover animation independent of event
            // order.
            targetToScale.localScale = Vector3.Lerp(targetToScale.localScale, targetScale, Time.deltaTime * lerpSpeed);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Курсор навелся — задаем целевой масштаб больше
        targetScale = originalScale * scaleMultiplier;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Курсор ушел — возвращаем исходный масштаб
        targetScale = originalScale;
    }
}
