// Stand-in for TextMeshPro (TMPro TMP_Text, TextMeshProUGUI, TMP_TextInfo, TMP_CharacterInfo): holds the
// text and describes the characters as shown, with rich-text tags left out.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        /// <summary>
        /// This stub keeps only the character. TextMeshPro's TMP_CharacterInfo also holds
        /// positions, visibility, indices, style and vertex data.
        /// </summary>
        public char character;
    }

    public class TMP_TextInfo
    {
        /// <summary>
        /// This stub fills only the character count and characters. TextMeshPro also fills word,
        /// line, link, page and mesh info.
        /// </summary>
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        int m_maxVisibleCharacters = 99999;
        TMP_TextInfo m_textInfo;
        string m_parsedFrom;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }

        /// <summary>The characters of the text as shown (kept in step with text).</summary>
        public TMP_TextInfo textInfo
        {
            // This stub parses again on read whenever the text has changed. In TextMeshPro,
            // textInfo is refreshed only on the next mesh update or a call to ForceMeshUpdate.
            get { Parse(); return m_textInfo; }
        }

        public void ForceMeshUpdate() => Parse();

        void Parse()
        {
            string source = m_text ?? "";
            if (m_textInfo != null && ReferenceEquals(m_parsedFrom, source)) return;
            m_parsedFrom = source;
            string shown = StripTags(source);
            var chars = new List<TMP_CharacterInfo>();
            for (int i = 0; i < shown.Length; i++)
            {
                char c = shown[i];
                if (char.IsLowSurrogate(c) && i > 0 && char.IsHighSurrogate(shown[i - 1])) continue;
                chars.Add(new TMP_CharacterInfo { character = c });
            }
            m_textInfo = new TMP_TextInfo { characterCount = chars.Count, characterInfo = chars.ToArray() };
        }

        static readonly HashSet<string> Tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "color", "size", "font", "font-weight", "alpha", "mark", "link", "sup", "sub",
            "align", "cspace", "indent", "line-height", "line-indent", "lowercase", "uppercase", "allcaps",
            "smallcaps", "margin", "margin-left", "margin-right", "mspace", "nobr", "page", "pos", "rotate",
            "space", "style", "voffset", "width", "gradient", "material", "sprite", "strikethrough",
            "underline", "br", "noparse", "zwsp",
        };

        /// <summary>The text without TMP rich-text tags (&lt;br&gt; becomes a line break; &lt;noparse&gt; keeps its content literal).</summary>
        internal static string StripTags(string s)
        {
            var sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int close = c == '<' ? s.IndexOf('>', i + 1) : -1;
                if (close < 0) { sb.Append(c); i++; continue; }
                string inner = s.Substring(i + 1, close - i - 1);
                string name = TagName(inner);
                if (name == null) { sb.Append(c); i++; continue; }
                if (name.Equals("noparse", StringComparison.OrdinalIgnoreCase) && inner[0] != '/')
                {
                    int end = s.IndexOf("</noparse>", close + 1, StringComparison.OrdinalIgnoreCase);
                    if (end < 0) end = s.Length;
                    sb.Append(s, close + 1, end - close - 1);
                    i = Math.Min(s.Length, end + "</noparse>".Length);
                    continue;
                }
                if (name.Equals("br", StringComparison.OrdinalIgnoreCase)) sb.Append('\n');
                else if (name.Equals("zwsp", StringComparison.OrdinalIgnoreCase)) sb.Append('\u200B');
                i = close + 1;
            }
            return sb.ToString();
        }

        // The tag's name when inner (text between < and >) is a rich-text tag TMP understands, else null.
        static string TagName(string inner)
        {
            if (inner.Length == 0 || inner.IndexOf('<') >= 0) return null;
            string body = inner[0] == '/' ? inner.Substring(1) : inner;
            if (body.Length > 0 && body[0] == '#') return IsHex(body.Substring(1)) ? "color" : null;
            int end = 0;
            while (end < body.Length && (char.IsLetter(body[end]) || body[end] == '-')) end++;
            string name = body.Substring(0, end);
            if (!Tags.Contains(name)) return null;
            if (end < body.Length && body[end] != '=' && body[end] != ' ') return null;
            return name;
        }

        static bool IsHex(string h)
        {
            if (h.Length != 3 && h.Length != 4 && h.Length != 6 && h.Length != 8) return false;
            foreach (char c in h) if (!Uri.IsHexDigit(c)) return false;
            return true;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
