using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JamSettings
{
    /// <summary>
    /// Добавляется на строки меню настроек по отдельности (строка получает её
    /// автоматически по полю hintKey): наводишь курсор на элемент строки — появляется
    /// справка об этой настройке. Уводишь курсор — справка гаснет.
    /// </summary>
    public class SettingHintTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private string _key;
        private Action<string> _onEnter;
        private Action _onExit;

        /// <summary>
        /// Until Init is called both callbacks are null and pointer events do nothing.
        /// </summary>
        public void Init(string key, Action<string> onEnter, Action onExit)
        {
            _key = key;
            _onEnter = onEnter;
            _onExit = onExit;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The key is passed back so one shared handler can serve every row.
            if (_onEnter != null) _onEnter(_key);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_onExit != null) _onExit();
        }
    }
}
