/*
 * Holds README asset data: common, dark and light style sheets, an icon, a title, and serializable
 * sections with heading, text, link text and URL.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;

/// <summary>
/// Скрипт-объект для README.
/// </summary>
public class Readme : ScriptableObject
{
    public StyleSheet             commonStyle;
    public StyleSheet             darkStyle;
    public StyleSheet             lightStyle;
    public Texture2D              icon;
    public string                 title;
    public Section[]              sections;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
