/*
 * Tints a slider's fill image between two colors according to the slider's normalized value,
 * easing toward that color each frame. Awake finds the fill Image first through fillRect and then
 * through the default child path. If neither finds one, it disables the component, so Update runs
 * only when an image is present.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Подкрашивает заполнение слайдера в зависимости от его значения.
///
/// Повесь этот компонент на корень слайдера (на том же объекте, что и Slider).
/// </summary>
[RequireComponent(typeof(Slider))]
public class SliderFillColor : MonoBehaviour
{
    [Header("Цвета")]
    [SerializeField] private Color minColor = new Color(0.5f, 0.5f, 0.5f);
    [SerializeField] private Color maxColor = new Color(1f, 0.75f, 0.2f);

    [Tooltip("Скорость сглаживания. 0 = мгновенно, больше = плавнее")]
    [SerializeField, Min(0f)] private float smoothSpeed = 10f;

    private Slider _slider;
    private Image _fillImage;

    private void Awake()
    {
        _slider = GetComponent<Slider>();
        if (_slider.fillRect != null)
        {
            _fillImage = _slider.fillRect.GetComponent<Image>();
        }
        if (_fillImage == null)
        {
            // Иерархия по умолчанию: Fill Area / Fill
            Transform fillArea = transform.Find("Fill Area");
            if (fillArea != null)
            {
                Transform fill = fillArea.Find("Fill");
                if (fill != null)
                {
                    _fillImage = fill.GetComponent<Image>();
                }
            }
        }
        if (_fillImage == null)
        {
            Debug.LogWarning("[SliderFillColor] Не найден Image заполнения для слайдера '" + name + "'. Проверьте Fill Rect в инспекторе.", this);
            enabled = false;
        }
    }

    private void Update()
    {
        if (_fillImage == null || _slider == null)
        {
            return;
        }

        // normalizedValue runs from 0 to 1 across the slider's range, so a slider at its halfway
        // point gets the midpoint between the two colors.
        Color target = Color.Lerp(minColor, maxColor, _slider.normalizedValue);
        if (smoothSpeed <= 0f)
        {
            _fillImage.color = target;
            return;
        }
        // The easing does not depend on frame rate. At speed 10 with a 0.016 s frame, t ≈ 0.15, so
        // about 15% of the remaining color gap closes each frame. Unscaled time keeps the easing
        // going while timeScale is zero.
        float t = 1f - Mathf.Exp(-smoothSpeed * Time.unscaledDeltaTime);
        _fillImage.color = Color.Lerp(_fillImage.color, target, t);
    }
}
