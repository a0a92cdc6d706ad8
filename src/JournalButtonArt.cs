using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RelicLoadoutJournal
{
    /// <summary>
    /// Paints the journal's button plates in code, one sprite per button state, and destroys every
    /// texture and sprite it made on Dispose.
    /// </summary>
    internal sealed class JournalButtonArt : IDisposable
    {
        private const int PlateSize = 32;
        private readonly List<UnityEngine.Object> made = new List<UnityEngine.Object>();

        /// <summary>
        /// The sprites a JournalButton shows for each of its states.
        /// </summary>
        internal sealed class Plates
        {
            internal Sprite Normal, Highlighted, Pressed, Selected, Disabled;
        }

        /// <summary>
        /// Builds the plates from the block's colours. Cancel plates get a wide red rim so the
        /// Back button reads as its own kind.
        /// </summary>
        internal Plates Create(bool cancel, ColorBlock colors)
        {
            string kind = cancel ? "cancel" : "action";
            return new Plates
            {
                Normal = Plate(kind + " normal", colors.normalColor, cancel),
                Highlighted = Plate(kind + " highlighted", colors.highlightedColor, cancel),
                Pressed = Plate(kind + " pressed", colors.pressedColor, cancel),
                Selected = Plate(kind + " selected", colors.selectedColor, cancel),
                Disabled = Plate(kind + " disabled", colors.disabledColor, cancel)
            };
        }

        private Sprite Plate(string name, Color fill, bool cancel)
        {
            int rim = cancel ? 3 : 2;
            Color edge = cancel ? new Color32(214, 96, 72, 255) : new Color(fill.r * 0.6f, fill.g * 0.6f, fill.b * 0.6f, fill.a);
            var pixels = new Color[PlateSize * PlateSize];
            for (int y = 0; y < PlateSize; y++)
            {
                for (int x = 0; x < PlateSize; x++)
                {
                    bool border = x < rim || y < rim || x >= PlateSize - rim || y >= PlateSize - rim;
                    pixels[y * PlateSize + x] = border ? edge : fill;
                }
            }
            var texture = new Texture2D(PlateSize, PlateSize) { name = "Journal plate " + name };
            texture.SetPixels(pixels);
            texture.Apply();
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, PlateSize, PlateSize), new Vector2(0.5f, 0.5f));
            made.Add(texture);
            made.Add(sprite);
            return sprite;
        }

        public void Dispose()
        {
            foreach (UnityEngine.Object art in made) UnityEngine.Object.Destroy(art);
            made.Clear();
        }
    }
}
