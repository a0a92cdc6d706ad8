using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RelicLoadoutJournal
{
    /// <summary>
    /// A label on the journal's bottom row naming the control bound to an input action, such as
    /// "Enter  Select".
    /// </summary>
    internal sealed class ControlHint
    {
        private const float Row = 488f, Width = 210f, Height = 36f;
        private readonly TextMeshProUGUI label;
        private readonly string caption;

        /// <summary>
        /// label is the page's Label method. A hint left of the page's centre aligns left, one
        /// right of it aligns right.
        /// </summary>
        internal ControlHint(RectTransform sheet, string caption, float x,
            Func<Transform, string, float, Color, TextMeshProUGUI> label)
        {
            this.caption = caption;
            this.label = label(sheet, "", 20f, JournalScreen.Parchment);
            this.label.alignment = x < 390f ? TextAlignmentOptions.Left : TextAlignmentOptions.Right;
            JournalScreen.Place(this.label.rectTransform, x, Row, Width, Height);
            this.label.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the action's bound control for the active scheme, gamepad or keyboard and mouse,
        /// and hides the hint when there is no action or no such binding.
        /// </summary>
        internal void Refresh(InputAction action, bool gamepad)
        {
            string control = action?.GetBindingDisplayString(InputBinding.MaskByGroup(gamepad ? "Gamepad" : "Keyboard&Mouse"));
            bool bound = !string.IsNullOrEmpty(control);
            label.gameObject.SetActive(bound);
            if (bound) label.text = control + "  " + caption;
        }
    }
}
