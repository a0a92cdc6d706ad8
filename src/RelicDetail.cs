/*
 * Turns a relic id into display data. RelicDetail.Resolve looks up the game's item data for the
 * icon, localized name and tooltip, flattens the tooltip with TooltipText.Readable, and wraps
 * rarity-prefixed stat lines in colour tags. An unknown id keeps the id as its name, with no icon
 * or description.
 */
using SuperFantasyKingdom;
using SuperFantasyKingdom.Brick.General;
using SuperFantasyKingdom.Inputs;
using UnityEngine;

namespace RelicLoadoutJournal
{
    // Item stories are multi-line and formatted for tooltips; wrappers are
    // mutually exclusive, nested tags stay properly closed, and the individual
    // stat lines are preserved.
    internal static class TooltipText
    {
        /// <summary>
        /// Keeps each trimmed non-empty line. A line that HtmlToColor.TryParse accepts adds a colon
        /// to the previous entry, or starts an entry with the colour's hex and an opening
        /// parenthesis. A closing colour line ends the previous entry with a parenthesis. Entries
        /// are joined with a comma and newline. Example: Attack, a colour line, +5, &lt;/color&gt;
        /// gives the entries Attack: and +5).
        /// </summary>
        internal static string Readable(string lines)
        {
            var output = new System.Collections.Generic.List<string>();
            foreach (string text in lines.Split('\n'))
            {
                string line = text.Trim('\r', ' ');
                if (line.Length == 0) continue;
                if (HtmlToColor.TryParse(line, out Color color))
                {
                    if (output.Count > 0) output[output.Count - 1] += ":";
                    else output.Add(ColorUtility.ToHtmlStringRGB(color) + "(");
                }
                else if (line == "</color>")
                {
                    // A closing tag stays a separate entry when there is nothing to close, after a
                    // colon, or after another closing tag.
                    if (output.Count == 0 || output[output.Count - 1].EndsWith(":") || output[output.Count - 1] == "</color>")
                        output.Add("</color>");
                    else
                        output[output.Count - 1] += ")";
                }
                else output.Add(line);
            }
            return string.Join(",\n", output);
        }
    }

    internal sealed class RelicDetail
    {
        internal Sprite Icon;
        internal string Name;
        internal string Description;

        internal static RelicDetail Resolve(string id)
        {
            // The name defaults to the id, so an item that cannot be found still shows something.
            var result = new RelicDetail { Name = id };
            FkItemData data = AddressablesManager.Instance?.GetItem(id);
            if (data != null)
            {
                result.Icon = data.GetPicture();
                // Falls back to the item's own name when no localization manager exists or it
                // returns null.
                result.Name = FkLocalizationManager.Instance?.GetLocalizedText(data.LocalizedNameText) ?? data.GetNameItem(true);
                result.Description = TooltipText.Readable(data.GetTooltip());
                // Rarity colours stat lines like "(Rare) Basic Attack Damage +75%".
                result.Description = System.Text.RegularExpressions.Regex.Replace(result.Description, @"\((\w+)\) (.*)",
                    m => {
                        // Group 1 must name a Colors value; otherwise the match is left unchanged.
                        // Example: (Rare) Basic Attack Damage +75% becomes the stat text without
                        // its prefix, inside the colour tag for Rare.
                        return System.Enum.TryParse(m.Groups[1].Value, out Colors color)
                            ? "<color=#" + ColorUtility.ToHtmlStringRGB(UserInterfaceManager.Instance.GetColorByType(color)) + ">" + m.Groups[2].Value + "</color>"
                            : m.Value;
                    });
            }
            return result;
        }
    }
}
