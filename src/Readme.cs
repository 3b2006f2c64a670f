/*
 * Serializable asset data: a title, an icon, three style sheets and sections, each holding a
 * heading, text, link text and URL.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class Readme : ScriptableObject
{
    public StyleSheet commonStyle;
    public StyleSheet darkStyle;
    public StyleSheet lightStyle;

    public Texture2D icon;
    public string title;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }

    public Section[] sections;
}
