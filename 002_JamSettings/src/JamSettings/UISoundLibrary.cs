using System.Collections.Generic;
using UnityEngine;

namespace JamSettings
{
    /// <summary>
    /// Библиотека звуков интерфейса: одна на всю игру, её ассет лежит в
    /// Resources/UISounds. Если файла нет -- звуки интерфейса просто выключены,
    /// игра продолжает работать.
    /// </summary>
    [CreateAssetMenu(menuName = "Jam/UI Sound Library", fileName = "UISounds")]
    public class UISoundLibrary : ScriptableObject
    {
        /// <summary>Число вариантов для выбора: 0 -- тишина, дальше по одному
        /// на каждый звук из <see cref="sounds"/>.</summary>
        public int OptionCount => sounds.Count + 1;

        [System.Serializable]
        public class Entry
        {
            public AudioClip clip;
            public string displayName = "Звук";
            public string displayNameEn = "";
            [Range(0f, 1f)] public float volume = 1f;
        }

        public List<Entry> sounds = new List<Entry>();

        /// <summary>Звук варианта номер <paramref name="option"/> (1 = первый звук).</summary>
        public Entry Get(int option)
        {
            // Option 0 maps to index -1 and returns null, which is how silence is expressed;
            // out-of-range options also yield null rather than throwing.
            int i = option - 1;
            return (i < 0 || i >= sounds.Count) ? null : sounds[i];
        }

        /// <summary>Имена вариантов для выпадающего списка: первым «Нет».</summary>
        public List<string> Names(string noneText, bool english)
        {
            List<string> result = new List<string>();
            result.Add(noneText);
            foreach (Entry e in sounds)
            {
                // The English name is used only when one is filled in; otherwise it falls back to
                // the default display name.
                string n = english && !string.IsNullOrEmpty(e.displayNameEn) ? e.displayNameEn : e.displayName;
                // An empty name falls back to the clip's asset name, then to "?", so the dropdown
                // never shows a blank row and stays index-aligned with Get.
                result.Add(string.IsNullOrEmpty(n) ? (e.clip != null ? e.clip.name : "?") : n);
            }
            return result;
        }
    }
}
