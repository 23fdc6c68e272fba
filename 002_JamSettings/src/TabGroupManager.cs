using System.Collections.Generic;
using UnityEngine;

public class TabGroupManager : MonoBehaviour
{
    // Список всех кнопок категорий в меню
    public List<ButtonHeightExpander> tabs = new List<ButtonHeightExpander>();
    
    // Хранит ссылку на ту кнопку, которая сейчас открыта
    private ButtonHeightExpander currentActiveTab;

    void Awake()
    {
        // Автоматический поиск: если ты забыл добавить кнопки в список вручную, 
        // менеджер сам найдет все кнопки на сцене
        if (tabs.Count == 0)
        {
            // The scene search runs only when the inspector list is empty, and its order is
            // unspecified; a list filled by hand is never extended.
            tabs.AddRange(FindObjectsByType<ButtonHeightExpander>(FindObjectsSortMode.None));
        }
    }

    // Вызывается при клике на любую кнопку категории
    public void OnTabClicked(ButtonHeightExpander clickedTab)
    {
        // Если кликнули по уже открытой кнопке -> сворачиваем её
        if (currentActiveTab == clickedTab)
        {
            // A second click on the open tab closes it and leaves no tab selected.
            currentActiveTab.SetSelected(false);
            currentActiveTab = null;
            return;
        }

        // Если открыта ДРУГАЯ кнопка -> принудительно сворачиваем её
        if (currentActiveTab != null)
        {
            // At most one tab is selected at a time, so the previous one is closed before the new
            // one opens.
            currentActiveTab.SetSelected(false);
        }

        // Помечаем новую кнопку как открытую
        currentActiveTab = clickedTab;
        currentActiveTab.SetSelected(true);
    }
}
