using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Скрипт для интерактивных кнопок социальных сетей и ресурсов.
/// При нажатии открывает окно-подтверждение перехода по ссылке, предупреждая об открытии в браузере.
/// </summary>
public class SocialLinkButton : MonoBehaviour
{
    [Header("Настройки ссылки")]
    [Tooltip("URL-адрес, который откроется после подтверждения")]
    public string targetURL = "https://example.com";

    [Header("UI Элементы (Всплывающее окно)")]
    [Tooltip("Панель, которая будет служить всплывающим окном (должна быть изначально выключена)")]
    public GameObject confirmationPanel;
    
    [Tooltip("Текст внутри панели, отображающий предупреждение и саму ссылку")]
    public TextMeshProUGUI warningText;

    [Header("Кнопки всплывающего окна")]
    public Button confirmButton;
    public Button cancelButton;

    private void Start()
    {
        // Скрываем окно при запуске
        if (confirmationPanel != null)
        {
            confirmationPanel.SetActive(false);
        }

        // Привязываем клики к кнопкам "Перейти" и "Назад"
        if (confirmButton != null)
        {
            // Listeners are added on every Start; with one Start per instance they are not
            // duplicated.
            confirmButton.onClick.AddListener(OnConfirmClicked);
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnCancelClicked);
        }
    }

    /// <summary>
    /// Вызывается при нажатии на саму кнопку социальной сети (назначится на OnClick() главной кнопки)
    /// </summary>
    public void ShowConfirmation()
    {
        if (confirmationPanel != null)
        {
            confirmationPanel.SetActive(true);
            
            // Обновляем текст предупреждения с подставленной ссылкой
            if (warningText != null)
            {
                // URL is inserted as rich text, so tag characters in it are interpreted by
                // TextMeshPro.
                warningText.text = $"Вы собираетесь перейти по внешней ссылке:\n\n<b>{targetURL}</b>\n\nВы уверены, что хотите продолжить?";
            }
        }
    }

    /// <summary>
    /// Действие по нажатию кнопки "Да, открыть" во всплывающем окне
    /// </summary>
    private void OnConfirmClicked()
    {
        // Empty or null URL only closes the panel.
        if (!string.IsNullOrEmpty(targetURL))
        {
            Application.OpenURL(targetURL);
        }

        if (confirmationPanel != null)
        {
            confirmationPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Действие по нажатию кнопки "Нет, вернуться" во всплывающем окне
    /// </summary>
    private void OnCancelClicked()
    {
        if (confirmationPanel != null)
        {
            confirmationPanel.SetActive(false);
        }
    }
}
