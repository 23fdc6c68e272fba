// Stand-in for TextMeshPro's TMP_Dropdown (TMPro): options, value and caption; a click opens a plain
// list of option rows right below the dropdown (topmost, over a screen-wide blocker), a click on a
// row chooses it and a click anywhere else closes the list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text => m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public TMP_Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        GameObject m_Blocker;

        public List<OptionData> options => m_Options;

        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        public bool IsExpanded => m_Blocker != null;

        void SetValue(int input, bool sendCallback)
        {
            if (m_Options.Count == 0) return;
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            OptionData data = m_Options.Count > 0 && m_Value >= 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            captionText.text = data != null && data.text != null ? data.text : "";
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (string s in newOptions) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Show();
        }

        /// <summary>Opens the list: a screen-wide blocker (click closes) holding one row per option,
        /// each the dropdown's size, stacked down from the dropdown's bottom edge.</summary>
        public void Show()
        {
            // The rows are bare Image and Toggle objects with no canvas, scroll view or item
            // template. Unity's TMP_Dropdown clones its template for the list and places it in its
            // own sorted canvas.
            if (!IsActive() || !IsInteractable() || IsExpanded) return;
            Rect r = ((RectTransform)transform).ScreenRect;
            var screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);

            m_Blocker = new GameObject("Blocker");
            Image blockerImage = m_Blocker.AddComponent<Image>();
            blockerImage.color = new Color(0f, 0f, 0f, 0f);
            ((RectTransform)m_Blocker.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);

            for (int i = 0; i < m_Options.Count; i++)
            {
                var row = new GameObject("Item " + i + ": " + m_Options[i].text);
                row.AddComponent<Image>();
                row.transform.SetParent(m_Blocker.transform, false);
                var rowRect = (RectTransform)row.transform;
                rowRect.sizeDelta = r.size;
                rowRect.anchoredPosition = new Vector2(r.center.x, r.yMin - r.height * (i + 0.5f)) - screenCenter;
                Toggle toggle = row.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(index));

                var label = new GameObject("Item Label");
                TextMeshProUGUI labelText = label.AddComponent<TextMeshProUGUI>();
                label.transform.SetParent(row.transform, false);
                ((RectTransform)label.transform).sizeDelta = r.size;
                labelText.text = m_Options[i].text;
            }
        }

        void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        /// <summary>
        /// This stub removes the list at once. Unity fades the list out first and destroys it after
        /// the fade.
        /// </summary>
        public void Hide()
        {
            if (m_Blocker == null) return;
            GameObject blocker = m_Blocker;
            m_Blocker = null;
            blocker.SetActive(false);
            Destroy(blocker);
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
