using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ButtonHeightExpander : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Ссылки")]
    public Image targetImage;
    public GameObject targetObjectToCheck; // Сюда перетащишь ограничитель, чтобы вкладка не закрывалась
    
    [Header("Менеджер вкладок")]
    public TabGroupManager manager; // Сюда перетащишь свой TabGroupManager

    [Header("Параметры")]
    public float collapsedHeight;
    public float expandedHeight = 346.86f;
    public float animationSpeed = 10f;

    private bool isHovered = false;
    private bool isSelected = false;

    void Start()
    {
        if (targetImage == null)
        {
            targetImage = GetComponent<Image>();
        }

        if (manager == null)
        {
            // Falls back to the first manager in the scene, which may belong to another tab group.
            manager = FindFirstObjectByType<TabGroupManager>();
        }

        // Проверяем, открыт ли ограничитель на старте сцены (чтобы показать первую вкладку)
        if (targetObjectToCheck != null && targetObjectToCheck.activeSelf)
        {
            isSelected = true;
            if (manager != null)
            {
                // Manager is told at start so it can close the other tabs when this one is open.
                manager.OnTabClicked(this);
            }
        }

        // Starts collapsed even when selected; Update then animates it up to the expanded height.
        SetHeightImmediate(collapsedHeight);
    }

    void Update()
    {
        // На всякий случай: если кто-то откроет окно ограничителя через код (setActive(true))
        if (targetObjectToCheck != null && targetObjectToCheck.activeSelf)
        {
            // Only ever sets selection to true; closing the object from outside does not clear it,
            // only SetSelected does.
            isSelected = true;
        }

        // Выбираем целевую высоту: если наведена ИЛИ выбрана — тянемся вверх, иначе вниз
        float targetHeight = (isHovered || isSelected) ? expandedHeight : collapsedHeight;

        if (targetImage != null)
        {
            RectTransform rect = targetImage.rectTransform;
            float currentHeight = rect.sizeDelta.y;
            
            // Плавно интерполируем текущую высоту к целевой
            float newHeight = Mathf.Lerp(currentHeight, targetHeight, Time.deltaTime * animationSpeed);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, newHeight);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (manager != null)
        {
            // Сообщаем менеджеру, что на кнопку нажали
            manager.OnTabClicked(this);
        }
        else
        {
            // Резервный вариант, если менеджер не настроен: просто переключаем свое состояние
            SetSelected(!isSelected);
        }
    }

    // Этот метод вызывает сам менеджер, чтобы насильно открыть/закрыть вкладку
    public void SetSelected(bool state)
    {
        isSelected = state;
        if (targetObjectToCheck != null)
        {
            // Selection also drives the panel's active state, which Update reads back.
            targetObjectToCheck.SetActive(state);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
    }

    private void SetHeightImmediate(float height)
    {
        if (targetImage != null)
        {
            RectTransform rect = targetImage.rectTransform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }
    }
}
