using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Скрипт для плавного сдвига (слайда) иконки влево при наведении мыши.
/// Использует локальную позицию, чтобы анимация была послойной и идеальной при залипании.
/// </summary>
public class SlideOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Объект для сдвига (стрелочка)")]
    public RectTransform targetToSlide;

    public float slideDistance = 10f; // Расстояние сдвига в пикселях
    public float speed = 10f;         // Скорость интерполяции

    private Vector2 originalPos;
    private Vector2 targetPos;

    void Start()
    {
        if (targetToSlide == null)
        {
            targetToSlide = GetComponent<RectTransform>();
        }

        // Base position is taken once at Start; layout changes made afterwards will be undone
        // toward this point.
        originalPos = targetToSlide.anchoredPosition;
        targetPos = originalPos;
    }

    void Update()
    {
        // Плавное движение к целевой позиции
        if (targetToSlide != null)
        {
            targetToSlide.anchoredPosition = Vector2.Lerp(targetToSlide.anchoredPosition, targetPos, Time.deltaTime * speed);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Наведение: сдвигаем влево (вычитаем по X)
        targetPos = originalPos + new Vector2(-slideDistance, 0f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Уход курсора: возвращаем в исходную точку
        targetPos = originalPos;
    }
}
