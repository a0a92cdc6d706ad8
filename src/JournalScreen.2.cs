/*
 * Adds a Relic Journal button to the game's title menu and builds a full-screen overlay in code
 * that pages through completed runs and the relics held in each. Attach must run first: it builds
 * every control and sets the static Current. Open then reads the run list, puts the game into its
 * overlay state and calls Render. Render refreshes the labels, the held-relic panel, the five-slot
 * strip and the explicit gamepad navigation from runs, runIndex and relicIndex, resolving relic
 * details lazily through a per-run cache. Update keeps the launcher and sheet sized to the screen
 * and restores gamepad focus when it leaves the overlay.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.TitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace RelicLoadoutJournal
{
    public sealed class JournalScreen : MonoBehaviour
    {
        /// <summary>
        /// Set by Attach. OnDestroy clears it only if it still points at this instance.
        /// </summary>
        internal static JournalScreen Current { get; private set; }
        internal bool IsOpen => overlay != null && overlay.gameObject.activeSelf;

        private static readonly Color Gold = new Color32(255, 217, 146, 255);
        private static readonly Color Parchment = new Color32(255, 239, 202, 255);
        /// <summary>
        /// Unscaled design size of the sheet. Every Place coordinate on the sheet is in this 780 by
        /// 520 space, and FitScale shrinks the whole sheet to fit the screen.
        /// </summary>
        private static readonly Vector2 PageSize = new Vector2(780, 520);
        private TextMeshProUGUI style, page, summary, count, relicName, description;
        private Image buttonStyle, icon, crest;
        private TextMeshProUGUI day, completed;
        /// <summary>
        /// Number of relic slots shown at once; the slot, icon and marker arrays are sized by it.
        /// </summary>
        private const int StripSize = 5;
        /// <summary>
        /// Index of the relic shown in slots[0]. Render always sets it to a multiple of StripSize.
        /// </summary>
        private int stripStart;
        /// <summary>
        /// Number of slots shown for the current page of the strip, 0 when the run has no relics;
        /// Update and WireNavigation index slots with it.
        /// </summary>
        private int visibleSlots;
        private RectTransform overlay, sheet, play, viewport;
        private Button launcher;
        private Button newer, older, previous, next, back;
        private readonly Button[] slots = new Button[StripSize];
        private readonly Image[] slotIcons = new Image[StripSize];
        private readonly GameObject[] markers = new GameObject[StripSize];
        /// <summary>
        /// Resolved relic details keyed by relic id. The cache is cleared whenever the shown run
        /// changes or the journal reopens, so each id is resolved at most once per run view.
        /// </summary>
        private readonly Dictionary<string, RelicDetail> details = new Dictionary<string, RelicDetail>();
        private ControlHint submitHint, cancelHint;
        /// <summary>
        /// Bound to the game's non-public OpenOverlay and CloseOverlay methods so the title screen
        /// treats the journal like one of its own overlays.
        /// </summary>
        private Action<TitleScreenManager> openOverlay, closeOverlay;
        private TitleScreenManager title;
        private List<CompletedRun> runs;
        private int runIndex, relicIndex;
        /// <summary>
        /// Set when reading history reported a problem or threw. Render and ShowRun then show
        /// failure text instead of the empty-history text.
        /// </summary>
        private bool readFailed;
        /// <summary>
        /// Captures the game's text and button styles from first, builds the launcher beside it,
        /// and builds the hidden overlay on the root canvas. Label and MakeButton read style and
        /// buttonStyle, so those must be assigned before any control is made.
        /// </summary>
        internal void Attach(TitleScreenManager manager, GameObject first, GameObject settings, GameObject continueOverlay)
        {
            title = manager;
            openOverlay = AccessTools.MethodDelegate<Action<TitleScreenManager>>(AccessTools.Method(typeof(TitleScreenManager), "OpenOverlay"));
            closeOverlay = AccessTools.MethodDelegate<Action<TitleScreenManager>>(AccessTools.Method(typeof(TitleScreenManager), "CloseOverlay"));
            style = first.GetComponentInChildren<TextMeshProUGUI>(true);
            buttonStyle = first.GetComponent<Image>();
            var canvas = first.GetComponentInParent<Canvas>(true).rootCanvas;
            RectTransform firstRect = (RectTransform)first.transform;
            play = firstRect;
            viewport = (RectTransform)canvas.transform;
            // The launcher is a sibling of the game's button and copies its anchors, pivot and
            // size. It starts one button width plus 12 units to the left; FitLauncher then narrows
            // and repositions it.
            launcher = MakeButton(firstRect.parent, "Relic Journal", Open);
            RectTransform row = (RectTransform)launcher.transform;
            row.anchorMin = firstRect.anchorMin;
            row.anchorMax = firstRect.anchorMax;
            row.pivot = firstRect.pivot;
            row.sizeDelta = firstRect.sizeDelta;
            row.anchoredPosition = firstRect.anchoredPosition - Vector2.right * (firstRect.rect.width + 12);
            row.SetSiblingIndex(settings.transform.GetSiblingIndex());
            FitLauncher();
            Current = this;
            // Dark, mostly opaque backdrop covering the whole canvas. It starts inactive, so
            // IsOpen stays false until Open.
            overlay = Box(canvas.transform, "Relic Loadout Journal", new Color32(20, 14, 12, 237));
            Stretch(overlay);
            overlay.gameObject.SetActive(false);
            sheet = Box(overlay, "Journal", new Color32(94, 67, 46, 255));
            // The sheet is centred, so scaling it in Fit shrinks it toward the screen centre.
            sheet.anchorMin = sheet.anchorMax = sheet.pivot = new Vector2(0.5f, 0.5f);
            sheet.anchoredPosition = Vector2.zero;
            // Match the game's parchment panel without inheriting its size, buttons or script.
            Image sourcePanel = continueOverlay.transform.Find("Panel")?.GetComponent<Image>();
            if (sourcePanel != null && sourcePanel.sprite != null)
            {
                Image sheetImage = sheet.GetComponent<Image>();
                sheetImage.sprite = sourcePanel.sprite;
                sheetImage.type = sourcePanel.type;
                sheetImage.pixelsPerUnitMultiplier = sourcePanel.pixelsPerUnitMultiplier;
                sheetImage.color = sourcePanel.color;
            }
            sheet.sizeDelta = PageSize;
            // Inner page panel, inset 10 units inside the sheet.
            Stretch(Box(sheet, "Page", new Color32(52, 38, 32, 255)), 10);
            Place(Label(sheet, "Relic Loadout Journal", 38f, Gold).rectTransform, 24, 12, 732, 54);
            page = Label(sheet, "", 23f, Parchment);
            Place(page.rectTransform, 205, 74, 370, 29);
            completed = Label(sheet, "", 20f, Parchment);
            Place(completed.rectTransform, 205, 103, 370, 26);
            newer = PageButton("Newer run", 30, 80, () => ChangeRun(-1));
            older = PageButton("Older run", 570, 80, () => ChangeRun(1));
            crest = Box(sheet, "Kingdom crest", Color.white).GetComponent<Image>();
            crest.preserveAspect = true;
            crest.raycastTarget = false;
            Place(crest.rectTransform, 44, 142, 42, 42);
            summary = Label(sheet, "", 31f, Gold);
            summary.alignment = TextAlignmentOptions.MidlineLeft;
            day = Label(sheet, "", 29f, Parchment);
            day.alignment = TextAlignmentOptions.MidlineRight;
            Place(day.rectTransform, 550, 137, 186, 50);
            var heldPanel = Box(sheet, "Held relic", new Color32(37, 28, 25, 255));
            Place(heldPanel, 28, 195, 724, 190);
            icon = Box(heldPanel, "Relic icon", Color.white).GetComponent<Image>();
            icon.raycastTarget = false;
            icon.preserveAspect = true;
            Place(icon.rectTransform, 24, 48, 90, 90);
            relicName = Label(heldPanel, "", 32f, Gold);
            relicName.alignment = TextAlignmentOptions.MidlineLeft;
            relicName.overflowMode = TextOverflowModes.Ellipsis;
            relicName.parseCtrlCharacters = false;
            description = Label(heldPanel, "", 30f, Parchment);
            description.alignment = TextAlignmentOptions.MidlineLeft;
            previous = PageButton("Previous relic", 30, 398, () => ChangeRelic(-1));
            next = PageButton("Next relic", 570, 398, () => ChangeRelic(1));
            count = Label(heldPanel, "", 21f, Parchment);
            count.alignment = TextAlignmentOptions.MidlineLeft;
            // Builds a fixed pool of strip buttons once; Render shows, places and fills only the
            // visibleSlots it needs. The loop index is copied into slot so that each click handler
            // keeps its own value.
            for (int i = 0; i < StripSize; i++)
            {
                int slot = i;
                Button button = MakeButton(sheet, "?", () => InspectSlot(slot));
                button.name = "Held relic " + (i + 1);
                slots[i] = button;
                Image slotIcon = Box(button.transform, "Icon", Color.white).GetComponent<Image>();
                slotIcon.raycastTarget = false;
                slotIcon.preserveAspect = true;
                Stretch(slotIcon.rectTransform, 7f);
                slotIcons[i] = slotIcon;
                var marker = Box(button.transform, "Inspected relic", Parchment);
                marker.GetComponent<Image>().raycastTarget = false;
                // Thin bar under the icon, shown only on the slot that matches relicIndex.
                Place(marker, 7, 50, 34, 3);
                markers[i] = marker.gameObject;
            }
            back = PageButton("Back", 300, 460, Close);
            // Hint labels that Update refreshes every frame from the current submit and cancel
            // actions.
            submitHint = new ControlHint(sheet, "Select", 30, Label);
            cancelHint = new ControlHint(sheet, "Back", 540, Label);
        }
        private void Open()
        {
            // Does nothing when the journal is already open or when title.IsOpen() returns false.
            if (IsOpen || !title.IsOpen()) return;
            readFailed = false;
            try
            {
                // The callback sets readFailed for each reported problem without stopping the
                // read. An exception instead leaves an empty list, so Render shows the failure
                // text.
                runs = Plugin.CurrentJournal().Read(message => { readFailed = true; Plugin.Warn(message); });
            }
            catch (Exception e)
            {
                Plugin.Warn("Could not read history: " + e.Message);
                runs = new List<CompletedRun>();
                readFailed = true;
            }
            // Every open starts at the newest run and its first relic, with an empty detail cache.
            runIndex = relicIndex = 0;
            details.Clear();
            openOverlay.Invoke(title);
            // Moves the overlay to the end of its parent's children so it draws above the menu.
            overlay.SetAsLastSibling();
            overlay.gameObject.SetActive(true);
            // The scale is set before Render so the first frame already fits the screen.
            Fit();
            Render();
            // Initial focus goes to the first strip slot, else to Older run when more than one run
            // exists, else to Back.
            Focus(visibleSlots > 0 ? slots[0] : older.interactable ? older : back);
        }

        internal void Close()
        {
            if (!IsOpen) return;
            // Hides the overlay first, then hands overlay state back to the game and returns focus
            // to the launcher.
            overlay.gameObject.SetActive(false);
            closeOverlay.Invoke(title);
            Focus(launcher);
        }

        private static void Focus(Button button)
        {
            // Gives the game's gamepad manager and the Unity event system the same target so both
            // agree on the selection.
            GamepadManager.Instance.SetGameObjectToSelect(button.gameObject, true);
            EventSystem.current?.SetSelectedGameObject(button.gameObject);
        }

        private void Update()
        {
            // While the journal is closed, the launcher is refitted on every frame it is visible,
            // so it follows resolution and layout changes.
            if (!IsOpen)
            {
                if (launcher != null && launcher.gameObject.activeInHierarchy) FitLauncher();
                return;
            }
            Fit();
            var input = EventSystem.current?.currentInputModule as InputSystemUIInputModule;
            bool gamepad = GamepadManager.Instance.IsGamepadInUse();
            submitHint.Refresh(input?.submit?.action, gamepad);
            cancelHint.Refresh(input?.cancel?.action, gamepad);
            // With a gamepad, focus is pulled back when nothing is selected, the selection is
            // outside the overlay or inactive, or it is a disabled button. It goes to the
            // inspected slot (strip position relicIndex - stripStart), or to Back when no slots
            // show.
            if (gamepad && EventSystem.current != null)
            {
                GameObject selected = EventSystem.current.currentSelectedGameObject;
                Button selectedButton;
                if (selected == null || !selected.transform.IsChildOf(overlay) || !selected.activeInHierarchy ||
                    selected.TryGetComponent(out selectedButton) && !selectedButton.IsInteractable())
                    Focus(visibleSlots > 0 ? slots[relicIndex - stripStart] : back);
            }
        }

        private void FitLauncher()
        {
            // Converts the visible canvas's left edge to world space and then to play's local
            // space. The launcher width is the room between that edge and play's left edge, less
            // 22 units, clamped between 1 and play's own width.
            Vector3 visibleLeft = viewport.TransformPoint(new Vector3(viewport.rect.xMin, viewport.rect.center.y));
            float width = Mathf.Clamp(play.rect.xMin - play.InverseTransformPoint(visibleLeft).x - 22f, 1f, play.rect.width);
            var rect = (RectTransform)launcher.transform;
            // Resizing a centre-pivoted row anchored to the centre edge would move its
            // outside edge, concealing game text at resolutions where the menu is wider
            // than the reserved overlay field. Keep the right edge beside Continue.
            if (!Mathf.Approximately(rect.rect.width, width))
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            // Puts the launcher's right edge 12 units left of play. Example: pivot 0.5, width 200
            // and play.rect.xMin -100 give x = play.x - 100 - 12 - 100 = play.x - 212, so the
            // right edge lands at play.x - 112. The guards skip writing unchanged values every
            // frame.
            Vector2 position = play.anchoredPosition;
            position.x += play.rect.xMin - 12f - (1f - rect.pivot.x) * width;
            if (rect.anchoredPosition != position)
                rect.anchoredPosition = position;
        }

        private void Fit()
        {
            sheet.localScale = Vector3.one * FitScale(overlay.rect.size);
        }

        internal static float FitScale(Vector2 available)
        {
            // Largest scale at which the page plus a 20-unit margin fits on both axes, never above
            // 1. Example: 600 by 800 available gives min(600/800, 800/540) = 0.75.
            return Mathf.Clamp(Mathf.Min(available.x / (PageSize.x + 20), available.y / (PageSize.y + 20)), 0, 1);
        }

        private void ChangeRun(int delta)
        {
            // Index 0 is the newest run, so a delta of -1 moves to a newer run.
            runIndex = Mathf.Clamp(runIndex + delta, 0, runs.Count - 1);
            relicIndex = 0;
            details.Clear();
            Render();
            // When the pressed button becomes disabled at the end of the list, focus moves to the
            // opposite button so the gamepad keeps a live selection.
            if (delta > 0 && !older.interactable) Focus(newer);
            if (delta < 0 && !newer.interactable) Focus(older);
        }

        private void ChangeRelic(int delta)
        {
            relicIndex = Mathf.Clamp(relicIndex + delta, 0, runs[runIndex].Relics.Length - 1);
            Render();
            // The control at either edge is disabled. Keep focus in the same row.
            if (delta > 0 && !next.interactable) Focus(previous);
            if (delta < 0 && !previous.interactable) Focus(next);
        }
        /// <summary>
        /// Converts a strip position into an absolute relic index using the current page start.
        /// </summary>
        private void InspectSlot(int slot) { relicIndex = stripStart + slot; Render(); Focus(slots[slot]); }

        private RelicDetail Detail(string id)
        {
            RelicDetail detail;
            // Resolves and stores a detail on first request; later calls with the same id reuse
            // that entry.
            if (!details.TryGetValue(id, out detail)) details[id] = detail = RelicDetail.Resolve(id);
            return detail;
        }

        /// <summary>
        /// Rebuilds every visible value from runs, runIndex and relicIndex. run is null only when
        /// the list is empty, and total is then 0.
        /// </summary>
        private void Render()
        {
            CompletedRun run = runs.Count == 0 ? null : runs[runIndex];
            int total = run?.Relics.Length ?? 0;
            newer.interactable = runIndex > 0;
            older.interactable = runIndex < runs.Count - 1;
            previous.interactable = relicIndex > 0;
            next.interactable = relicIndex + 1 < total;
            // runs.Count - runIndex gives the newest run the highest number: with 4 runs, index 0
            // shows Run 4 of 4.
            page.text = run == null ? "" : string.Format("Run {0} of {1}", runs.Count - runIndex, runs.Count);
            count.text = total == 0 ? "" : string.Format("Relic {0} of {1}", relicIndex + 1, total);
            ShowRun(run);
            string relicId = total == 0 ? null : run.Relics[relicIndex];
            RelicDetail detail = relicId == null ? null : Detail(relicId);
            icon.sprite = detail?.Icon;
            icon.enabled = icon.sprite != null;
            // Preserve full imported relic names at the pinned readable pixel size
            // while leaving enough width for the surrounding controls.
            relicName.fontSizeMin = 21f;
            // With an icon, the text column starts to the right of it. Without one, the count,
            // name and description use the full panel width.
            if (icon.enabled)
            {
                Place(count.rectTransform, 138, 12, 560, 27);
                Place(relicName.rectTransform, 138, 42, 560, 47);
                Place(description.rectTransform, 138, 91, 560, 86);
            }
            else
            {
                Place(count.rectTransform, 22, 10, 680, 27);
                Place(relicName.rectTransform, 22, 39, 680, 80);
                Place(description.rectTransform, 22, 119, 680, 61);
            }
            // With no relic, the description holds a placeholder message and takes up the whole
            // panel.
            if (total == 0) Place(description.rectTransform, 22, 22, 680, 145);
            relicName.text = detail?.Name ?? "";
            // Rich text is on only for resolved relic descriptions, which carry colour tags. The
            // placeholder messages are shown literally.
            description.richText = detail != null;
            // Named blue and purple tags are swapped for fixed lighter hex tints.
            var writtenDescription = detail?.Description
                ?.Replace("<color=blue>", "<color=#9DC4FF>")
                .Replace("<color=purple>", "<color=#D7A4FF>");
            description.text = writtenDescription ?? (run != null ? "No relics held." :
                readFailed ? "See the BepInEx log for details." : "Finish a run to see its relics here.");
            // Integer division picks the strip page that holds the inspected relic. Example:
            // relicIndex 7 with 8 relics gives stripStart 5 and visibleSlots min(3, 5) = 3.
            stripStart = relicIndex / StripSize * StripSize;
            visibleSlots = Math.Min(total - stripStart, StripSize);
            for (int i = 0; i < StripSize; i++)
            {
                // Slots are 48 units wide and 56 apart, in a row centred on x 390. With 3 slots
                // the row is 160 units wide and starts at x 310.
                slots[i].gameObject.SetActive(i < visibleSlots);
                if (i >= visibleSlots) continue;
                // Fixed pivots and anchors keep the centred strip stable at every supported size.
                Place((RectTransform)slots[i].transform, 390 - (visibleSlots * 56 - 8) / 2f + i * 56, 396, 48, 48);
                // run is non-null here, because visibleSlots is positive only when total is.
                Sprite slotIcon = Detail(run.Relics[stripStart + i]).Icon;
                slotIcons[i].sprite = slotIcon;
                slotIcons[i].enabled = slotIcon != null;
                // The "?" caption is the missing-icon fallback; hide it when an icon is shown.
                slots[i].GetComponentInChildren<TextMeshProUGUI>(true).enabled = slotIcon == null;
                markers[i].SetActive(stripStart + i == relicIndex);
            }
            // Navigation depends on which buttons Render has just enabled, so it is rebuilt after
            // every render.
            WireNavigation();
        }

        private void ShowRun(CompletedRun run)
        {
            // The stored UTC completion time is shown in local time, in the short date format.
            completed.text = run?.CompletedUtc.ToLocalTime().ToString("d") ?? "";
            day.text = run == null ? "" : string.Format("Day {0}", run.FinalDay);
            crest.sprite = null;
            if (run == null) summary.text = readFailed ? "History unavailable" : "No completed runs yet";
            else
            {
                // The stored kingdom number and hero name give a plain summary first, so the
                // summary still shows if the lookups below throw.
                Races kingdom = (Races)run.Kingdom;
                summary.text = kingdom.ToString() + " / " + run.Hero;
                try
                {
                    // The native run summary presents crest and character through
                    // slightly different objects. The stored names are the stable path.
                    KingdomData data = PrefabsManager.Instance?.GetKingdomData(kingdom);
                    Hero hero = AddressablesManager.Instance?.GetHero(run.Hero);
                    crest.sprite = data != null ? data.GetIcon() : null;
                    summary.text = (data != null ? data.GetTitle() : kingdom.ToString()) + " / " +
                        (hero != null ? hero.GetName(true) : run.Hero);
                }
                catch (Exception e) { Plugin.Warn("Could not display run details: " + e.Message); }
            }
            crest.enabled = crest.sprite != null;
            // The summary starts beside the crest when one is shown; otherwise it starts at the
            // crest's position and is wider.
            Place(summary.rectTransform, crest.enabled ? 100 : 44, 136, crest.enabled ? 444 : 500, 54);
        }

        private void WireNavigation()
        {
            // Each pair falls back to its partner when disabled and to null when both are
            // disabled, so up and down moves never target a disabled button.
            Button firstControl = Available(newer, older), secondControl = Available(older, newer);
            Button previousCard = Available(previous, next), nextCard = Available(next, previous);
            // Base layout with no strip: the run buttons go down to the relic buttons and the
            // relic buttons go up to the run buttons, with Back below everything.
            Link(newer, older, back, previousCard ?? back);
            Link(older, newer, back, nextCard ?? back);
            Link(previous, next, firstControl ?? back, back);
            Link(next, previous, secondControl ?? back, back);
            Link(back, back, previousCard ?? firstControl ?? back,
                firstControl ?? previousCard ?? back);

            // When a strip is shown, its inspected slot sits between the run row and Back, and
            // these links replace the matching ones above.
            if (visibleSlots == 0) return;
            Button inspectedSlot = slots[relicIndex - stripStart];
            Link(newer, older, back, inspectedSlot);
            Link(older, newer, back, inspectedSlot);
            Link(back, back, inspectedSlot, firstControl ?? inspectedSlot);

            for (int i = 0; i < visibleSlots; i++)
            {
                Button slot = slots[i];
                // The outer slots step out to Previous relic or Next relic when that button is
                // enabled; otherwise the selection stays put.
                Button left = i > 0 ? slots[i - 1] : previous.interactable ? previous : slot;
                Button right = i + 1 < visibleSlots ? slots[i + 1] : next.interactable ? next : slot;
                slot.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = left,
                    selectOnRight = right,
                    selectOnUp = firstControl ?? back,
                    selectOnDown = back
                };
            }
            // Previous relic and Next relic step sideways into the nearest end of the strip.
            Link(previous, slots[0], firstControl ?? back, back);
            Link(next, slots[visibleSlots - 1], secondControl ?? back, back);
        }

        private static Button Available(Button first, Button second)
        {
            if (first.interactable) return first;
            return second.interactable ? second : null;
        }

        private static void Link(Button button, Button across, Button up, Button down)
        {
            // Left and right both go to across when it is enabled, otherwise back to the button
            // itself, so sideways moves never leave a two-button row.
            Button side = across.interactable ? across : button;
            button.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = side,
                selectOnRight = side,
                selectOnUp = up,
                selectOnDown = down
            };
        }

        /// <summary>
        /// Standard 180 by 44 sheet button, placed by its top-left corner.
        /// </summary>
        private Button PageButton(string caption, float x, float y, Action click)
        {
            Button button = MakeButton(sheet, caption, click);
            Place((RectTransform)button.transform, x, y, 180, 44);
            return button;
        }

        /// <summary>
        /// Reuses the game button's sprite settings with the journal's own colour tints, and adds a
        /// stretched caption inset 3 units.
        /// </summary>
        private Button MakeButton(Transform parent, string caption, Action click)
        {
            RectTransform rect = Box(parent, caption, Color.white);
            Image image = rect.GetComponent<Image>();
            image.sprite = buttonStyle.sprite;
            image.type = buttonStyle.type;
            image.pixelsPerUnitMultiplier = buttonStyle.pixelsPerUnitMultiplier;
            JournalButton button = rect.gameObject.AddComponent<JournalButton>();
            button.targetGraphic = image;
            ColorBlock colors = button.colors;
            colors.normalColor = new Color32(115, 84, 60, 255);
            colors.selectedColor = colors.highlightedColor = Gold;
            colors.disabledColor = new Color32(85, 74, 68, 190);
            button.colors = colors;
            button.onClick.AddListener(() => click());
            TextMeshProUGUI text = Label(rect, caption, 28f, Color.white);
            button.SetCaption(text);
            Stretch(text.rectTransform, 3);
            return button;
        }

        /// <summary>
        /// Copies the font, material and sprite asset from the game's caption. Text auto-sizes
        /// between 13 and the requested size, and rich text stays off unless a caller turns it on.
        /// </summary>
        private TextMeshProUGUI Label(Transform parent, string caption, float size, Color color)
        {
            GameObject text = new GameObject("Text", typeof(RectTransform));
            text.transform.SetParent(parent, false);
            TextMeshProUGUI label = text.AddComponent<TextMeshProUGUI>();
            label.font = style.font;
            label.fontSharedMaterial = style.fontSharedMaterial;
            label.spriteAsset = style.spriteAsset;
            label.alignment = TextAlignmentOptions.Center;
            label.fontSize = size;
            label.enableWordWrapping = true;
            label.enableAutoSizing = true;
            label.fontSizeMin = 13f;
            label.fontSizeMax = size;
            label.color = color;
            label.raycastTarget = false;
            label.richText = false;
            label.text = caption;
            return label;
        }

        internal static RectTransform Box(Transform parent, string name, Color color)
        {
            GameObject box = new GameObject(name, typeof(RectTransform), typeof(Image));
            box.transform.SetParent(parent, false);
            box.GetComponent<Image>().color = color;
            return (RectTransform)box.transform;
        }

        /// <summary>
        /// Fills the parent, inset by margin on all four sides.
        /// </summary>
        private static void Stretch(RectTransform rect, float margin = 0)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.one * margin;
            rect.offsetMax = -Vector2.one * margin;
        }

        internal static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            // Anchors and pivot sit at the parent's top-left and y is negated, so y grows
            // downward. Example: Place(r, 24, 12, 732, 54) puts the top-left corner 24 units right
            // and 12 units down.
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.up;
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// The launcher and overlay live under other parents, so they are destroyed explicitly.
        /// Closing first hands overlay state back to the game.
        /// </summary>
        private void OnDestroy()
        {
            if (Current == this) Current = null;
            if (IsOpen && title != null) Close();
            if (launcher != null) Destroy(launcher.gameObject);
            if (overlay != null) Destroy(overlay.gameObject);
        }
    }
}
