using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RelicLoadoutJournal
{
    /// <summary>
    /// A journal button that shows a plate per state and keeps its caption readable in each.
    /// </summary>
    public sealed class JournalButton : Button
    {
        private static readonly Color DimCaption = new Color(1f, 1f, 1f, 0.45f);
        private static readonly Color DarkCaption = new Color32(52, 38, 32, 255);
        private JournalButtonArt.Plates plates;
        private TextMeshProUGUI caption;
        private bool titleLauncher;

        /// <summary>
        /// With plates, the Image shows them untinted; with null plates the Play sprite and the
        /// ColorBlock tint stay. The launcher's caption turns dark on its gold highlight.
        /// </summary>
        internal void UseArt(JournalButtonArt.Plates plates, TextMeshProUGUI caption, bool titleLauncher)
        {
            this.plates = plates;
            this.caption = caption;
            this.titleLauncher = titleLauncher;
            if (plates != null)
            {
                ColorBlock plain = colors;
                plain.normalColor = plain.highlightedColor = plain.pressedColor = plain.selectedColor = plain.disabledColor = Color.white;
                colors = plain;
            }
            DoStateTransition(currentSelectionState, true);
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            if (plates != null && targetGraphic is Image image)
            {
                image.sprite = state == SelectionState.Disabled ? plates.Disabled
                    : state == SelectionState.Pressed ? plates.Pressed
                    : state == SelectionState.Selected ? plates.Selected
                    : state == SelectionState.Highlighted ? plates.Highlighted : plates.Normal;
            }
            if (caption == null) return;
            bool lit = state == SelectionState.Highlighted || state == SelectionState.Selected;
            caption.color = state == SelectionState.Disabled ? DimCaption : titleLauncher && lit ? DarkCaption : Color.white;
        }
    }
}
