/*
 * Stand-in for TextMesh Pro: text components hold what the plug-in sets on them; there is no
 * font rendering.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_SpriteAsset : Object
    {
    }

    public class TMP_Text : Graphic
    {
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableWordWrapping { get; set; }
        /// <summary>
        /// Turning on auto sizing changes nothing here, and fontSize keeps the value set; TextMesh
        /// Pro would fit the size between fontSizeMin and fontSizeMax.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public float paragraphSpacing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
