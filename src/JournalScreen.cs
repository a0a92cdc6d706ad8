/*
 * Adds a relic journal to the title screen, built entirely in code. Attach copies the Play
 * button's font, sprite and anchors to make a launcher beside it, and builds a hidden full-screen
 * overlay holding a fixed 780×544 page. Open reads the completed runs, enters the title manager's
 * overlay state and shows the page; Render then fills every label, the relic detail panel and a
 * five-slot relic strip from runIndex and relicIndex, and rewires explicit gamepad navigation.
 * ChangeRun, ChangeRelic and InspectSlot only move those two indices and re-render, with resolved
 * relic details cached until the run changes. Open relies on Attach having run first.
 */
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.TitleScreen;
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Set at the end of the launcher setup in Attach, and cleared in OnDestroy only if it
        /// still points at this instance.
        /// </summary>
        internal static JournalScreen Current { get; private set; }
        /// <summary>
        /// False until Attach has built the overlay, so Update and Close do nothing before then.
        /// </summary>
        internal bool IsOpen => overlay != null && overlay.gameObject.activeSelf;
        /// <summary>
        /// The page's design size in canvas units. FitScale adds a 20-unit margin to it and scales
        /// the whole page uniformly.
        /// </summary>
        private static readonly Vector2 PageSize = new Vector2(780f, 544f);

        /// <summary>
        /// style is the Play button's label, and every Label copies its font, material and sprite
        /// asset.
        /// </summary>
        private TextMeshProUGUI style, page, summary, count, relicName, description, missingIcon;
        /// <summary>
        /// buttonStyle is the Play button's Image, and MakeButton copies its sprite onto every
        /// button.
        /// </summary>
        private Image buttonStyle, icon, crest;
        private JournalButtonArt buttonArt;
        /// <summary>
        /// Any of these may be null when TryPlates catches a failure, and they are passed to UseArt
        /// unchanged.
        /// </summary>
        private JournalButtonArt.Plates launcherPlates, actionPlates, backPlates;
        private RectTransform detailArt, detailTitle;
        private static readonly Color Gold = new Color32(255, 217, 146, 255);
        internal static readonly Color Parchment = new Color32(255, 239, 202, 255);
        private TextMeshProUGUI day, completed;
        private const int StripSize = 5;
        /// <summary>
        /// stripStart is the relic index of the first strip slot and is always a multiple of
        /// StripSize. visibleSlots runs from 0 to StripSize.
        /// </summary>
        private int stripStart, visibleSlots;
        private readonly Button[] slots = new Button[StripSize];
        private readonly Image[] slotIcons = new Image[StripSize];
        private readonly GameObject[] markers = new GameObject[StripSize];
        private RectTransform overlay, sheet, play, viewport;
        private Button launcher, newer, older, previous, next, back;
        private ControlHint submitHint, cancelHint;
        /// <summary>
        /// These are delegates to TitleScreenManager's non-public OpenOverlay and CloseOverlay,
        /// bound by reflection and called with title as the instance.
        /// </summary>
        private Action<TitleScreenManager> openOverlay, closeOverlay;
        private TitleScreenManager title;
        /// <summary>
        /// Replaced on every Open. Index 0 is shown as the newest run: "Newer run" lowers runIndex
        /// and the page label counts down from runs.Count.
        /// </summary>
        private List<CompletedRun> runs;
        private int runIndex, relicIndex;
        /// <summary>
        /// Set when the reader reports any message or throws, and used to choose between the
        /// "unavailable" text and the "no runs yet" text.
        /// </summary>
        private bool readFailed;
        /// <summary>
        /// Resolved relic details keyed by relic id, so the detail panel and the strip resolve each
        /// id only once. Cleared on Open and whenever the run changes.
        /// </summary>
        private readonly Dictionary<string, RelicDetail> details = new Dictionary<string, RelicDetail>();

        /// <summary>
        /// first is the Play button, used as the style and placement source. settings supplies the
        /// launcher's sibling index, and continueOverlay supplies an optional frame sprite. All
        /// three plate sets are built before MakeButton is first called, because MakeButton hands
        /// them to UseArt.
        /// </summary>
        internal void Attach(TitleScreenManager manager, GameObject first, GameObject settings, GameObject continueOverlay)
        {
            title = manager;
            // Harmony binds each instance method to a delegate that takes the manager as its
            // argument, so one delegate serves whatever title is.
            openOverlay = AccessTools.MethodDelegate<Action<TitleScreenManager>>(
                AccessTools.Method(typeof(TitleScreenManager), "OpenOverlay"));
            closeOverlay = AccessTools.MethodDelegate<Action<TitleScreenManager>>(
                AccessTools.Method(typeof(TitleScreenManager), "CloseOverlay"));
            style = first.GetComponentInChildren<TextMeshProUGUI>(true);
            buttonStyle = first.GetComponent<Image>();
            buttonArt = new JournalButtonArt();
            launcherPlates = TryPlates(false, ButtonColors(false, true));
            actionPlates = TryPlates(false, ButtonColors(false, false));
            backPlates = TryPlates(true, ButtonColors(true, false));
            play = (RectTransform)first.transform;
            // The root canvas is used so the overlay covers the whole screen even if Play sits
            // inside a nested canvas.
            Canvas canvas = first.GetComponentInParent<Canvas>(true).rootCanvas;
            viewport = (RectTransform)canvas.transform;
            launcher = MakeButton(play.parent, "Relic Journal", Open, false, true);
            RectTransform launcherTransform = (RectTransform)launcher.transform;
            launcherTransform.anchorMin = play.anchorMin;
            launcherTransform.anchorMax = play.anchorMax;
            launcherTransform.pivot = play.pivot;
            launcherTransform.sizeDelta = play.sizeDelta;
            // The starting spot is one Play width plus a 12-unit gap to the left of Play.
            // FitLauncher replaces both size and position straight away.
            launcherTransform.anchoredPosition = play.anchoredPosition - Vector2.right * (play.rect.width + 12f);
            launcherTransform.SetSiblingIndex(settings.transform.GetSiblingIndex());
            FitLauncher();
            Current = this;

            // The overlay is a child of the root canvas, with a dark tint at alpha 179 of 255,
            // about 70%.
            overlay = Box(canvas.transform, "Relic Loadout Journal",
                new Color32(20, 14, 12, 179));
            Stretch(overlay);
            overlay.gameObject.SetActive(false);

            sheet = Box(overlay, "Journal", new Color32(94, 67, 46, 255));
            sheet.anchorMin = sheet.anchorMax = sheet.pivot = new Vector2(0.5f, 0.5f);
            sheet.anchoredPosition = Vector2.zero;
            // Borrows the frame sprite from the stock continue overlay's Panel child when there is
            // one. Otherwise the sheet stays flat brown.
            Image stockFrame = continueOverlay.transform.Find("Panel")?.GetComponent<Image>();
            if(stockFrame != null && stockFrame.sprite != null)
            {
                Image pageFrame = sheet.GetComponent<Image>();
                pageFrame.sprite = stockFrame.sprite;
                pageFrame.type = stockFrame.type;
                pageFrame.pixelsPerUnitMultiplier = stockFrame.pixelsPerUnitMultiplier;
                pageFrame.color = stockFrame.color;
            }
            sheet.sizeDelta = PageSize;
            // The inner page is inset by 10 units, which leaves a frame border of the sheet's
            // colour or sprite.
            Stretch(Box(sheet, "Page", new Color32(52, 38, 32, 255)), 10f);

            // Place measures from the parent's top-left corner, with y growing downward.
            Place(Label(sheet, "Relic Loadout Journal", 38f, Gold).rectTransform, 24, 12, 732, 54);
            page = Label(sheet, "", 23f, Parchment); Place(page.rectTransform, 205, 74, 370, 29);
            completed = Label(sheet, "", 20f, Parchment); Place(completed.rectTransform, 205, 103, 370, 26);
            newer = PageButton("Newer run", 30, 80, () => ChangeRun(-1));
            older = PageButton("Older run", 570, 80, () => ChangeRun(1));
            crest = Box(sheet, "Kingdom crest", Color.white).GetComponent<Image>();
            crest.preserveAspect = true;
            crest.raycastTarget = false;
            Place(crest.rectTransform, 44, 142, 42, 42);
            summary = Label(sheet, "", 31f, Gold);
            summary.alignment = TextAlignmentOptions.Left;
            day = Label(sheet, "", 29f, Parchment);
            day.alignment = TextAlignmentOptions.Right;
            Place(day.rectTransform, 550, 137, 186, 50);

            RectTransform detail = Box(sheet, "Held relic", new Color32(123, 85, 56, 255));
            Place(detail, 28, 195, 724, 212);
            Stretch(Box(detail, "Relic detail", new Color32(37, 28, 25, 255)), 2f);
            detailArt = Box(detail, "Relic illustration", new Color32(90, 60, 42, 255));
            Place(detailArt, 14, 16, 132, 180);
            RectTransform iconWell = Box(detailArt, "Relic icon well", new Color32(55, 39, 33, 255));
            Place(iconWell, 2, 2, 128, 142);
            icon = Box(iconWell, "Relic icon", Color.white).GetComponent<Image>();
            icon.raycastTarget = false;
            icon.preserveAspect = true;
            Place(icon.rectTransform, 9, 16, 110, 110);
            // This "?" fills the icon well when the relic has no sprite, and Render switches it on
            // and off against the icon.
            missingIcon = Label(iconWell, "?", 50f, Gold);
            Stretch(missingIcon.rectTransform);
            count = Label(detailArt, "", 19f, Parchment);
            Place(count.rectTransform, 2, 146, 128, 32);
            detailTitle = Box(detail, "Relic title band", new Color32(73, 47, 34, 255));
            relicName = Label(detailTitle, "", 32f, Gold);
            relicName.alignment = TextAlignmentOptions.Left;
            relicName.overflowMode = TextOverflowModes.Ellipsis;
            // Stops TextMeshPro from turning escape sequences such as \n in a relic name into
            // control characters.
            relicName.parseCtrlCharacters = false;
            Stretch(relicName.rectTransform, 9f);
            description = Label(detail, "", 27f, Parchment);
            description.paragraphSpacing = 5f;

            previous = PageButton("Previous relic", 30, 425, () => ChangeRelic(-1), "<  Previous relic");
            next = PageButton("Next relic", 570, 425, () => ChangeRelic(1), "Next relic  >");
            // Each slot index is copied into slot so every click lambda captures its own value
            // instead of the shared loop variable.
            for(int i = 0; i < StripSize; i++)
            {
                int slot = i;
                // The "?" caption is shown only when the slot's relic has no icon.
                Button slotButton = MakeButton(sheet, "?", () => InspectSlot(slot));
                slots[i] = slotButton;
                slotButton.name = "Held relic " + (i + 1);
                Image slotIcon = Box(slotButton.transform, "Icon", Color.white).GetComponent<Image>();
                slotIcon.raycastTarget = false; slotIcon.preserveAspect = true;
                Stretch(slotIcon.rectTransform, 7f); slotIcons[i] = slotIcon;
                RectTransform marker = Box(slotButton.transform, "Inspected relic", Parchment);
                marker.GetComponent<Image>().raycastTarget = false;
                // A thin 34×3 bar near the bottom of the 48-unit slot marks the relic being
                // inspected.
                Place(marker, 7, 42, 34, 3); markers[i] = marker.gameObject;
            }
            // The caption "Back" gives this button the cancel style. It is then placed again at
            // 122×36, so it is centred on x = 329 + 61 = 390, half of the page width.
            back = PageButton("Back", 329, 488, Close);
            Place((RectTransform)back.transform, 329, 488, 122, 36);
            submitHint = new ControlHint(sheet, "Select", 30, Label);
            cancelHint = new ControlHint(sheet, "Back", 540, Label);
        }

        /// <summary>
        /// Returns early if the journal is already open or the title manager does not report
        /// IsOpen. Any warning from the reader marks readFailed but keeps the runs it returned,
        /// while an exception leaves an empty list.
        /// </summary>
        private void Open()
        {
            if(IsOpen || !title.IsOpen()) return;
            readFailed = false;
            try { runs = Plugin.CurrentJournal().Read(m => { readFailed = true; Plugin.Warn(m); }); }
            catch(Exception e)
            {
                Plugin.Warn("Could not read history: " + e.Message);
                runs = new List<CompletedRun>(); readFailed = true;
            }
            // Indices and the cache are reset before the stock overlay state is entered, so a
            // reopened journal starts again at the newest run.
            runIndex = relicIndex = 0; details.Clear(); openOverlay(title);
            // SetAsLastSibling draws the overlay above the canvas's other children.
            overlay.SetAsLastSibling(); overlay.gameObject.SetActive(true);
            Fit(); Render();
            // Runs after Render because visibleSlots and older.interactable are computed there.
            // Focus goes to the first strip slot, then to Older run, then to Back.
            Focus(visibleSlots > 0 ? slots[0] : (older.interactable ? older : back));
        }

        internal void Close()
        {
            if(!IsOpen) return;
            // Leaves the stock overlay state and returns focus to the launcher that opened the
            // journal.
            overlay.gameObject.SetActive(false); closeOverlay(title); Focus(launcher);
        }

        // Focus the exact selectable so stock handoff/ticking cannot leave
        // the launcher highlighted underneath the freshly opened page.
        private static void Focus(Button button)
        {
            GamepadManager.Instance.SetGameObjectToSelect(button.gameObject, true);
            EventSystem.current?.SetSelectedGameObject(button.gameObject);
        }

        private void Update()
        {
            // While closed, the launcher is refitted every frame it is visible, so it follows
            // changes in screen size.
            if(!IsOpen)
            {
                if(launcher != null && launcher.gameObject.activeInHierarchy) FitLauncher();
                return;
            }
            Fit();
            var input = EventSystem.current?.currentInputModule as InputSystemUIInputModule;
            bool gamepad = GamepadManager.Instance.IsGamepadInUse();
            submitHint.Refresh(input?.submit?.action, gamepad);
            cancelHint.Refresh(input?.cancel?.action, gamepad);
            // The stock settings selections can still tick beneath this
            // overlay. Keep keyboard and Steam Deck focus on its own page.
            if(gamepad && EventSystem.current != null)
            {
                GameObject selected = EventSystem.current.currentSelectedGameObject;
                // && binds tighter than ||, so the button test only catches a selected button that
                // is not interactable. Any lost, outside, hidden or disabled selection sends focus
                // to the inspected slot, or to Back when there is no strip.
                if(selected == null || !selected.transform.IsChildOf(overlay) || !selected.activeInHierarchy
                    || selected.TryGetComponent(out Button selectedButton) && !selectedButton.IsInteractable())
                    Focus(visibleSlots > 0 ? slots[relicIndex - stripStart] : back);
            }
        }

        /// <summary>
        /// Fills the gap between the canvas's left edge and Play with the launcher, keeping 12
        /// units clear of Play. This relies on the anchors copied from Play in Attach.
        /// </summary>
        private void FitLauncher()
        {
            Vector3 leftEdge = viewport.TransformPoint(new Vector3(viewport.rect.xMin, viewport.rect.center.y));
            // The canvas's left edge, taken at its vertical centre, is converted into Play's local
            // space. The width is that gap minus 22, clamped between 1 and Play's own width.
            float width = Mathf.Clamp(play.rect.xMin - play.InverseTransformPoint(leftEdge).x - 22f, 1f, play.rect.width);
            RectTransform launcherTransform = (RectTransform)launcher.transform;
            if(!Mathf.Approximately(launcherTransform.rect.width, width))
                launcherTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            Vector2 position = play.anchoredPosition;
            // This puts the launcher's right edge 12 units left of Play's left edge. For example,
            // with pivot x 0.5 and width 200, the pivot sits 112 units left of that edge.
            position.x += play.rect.xMin - 12f - (1f - launcherTransform.pivot.x) * width;
            // Values are written only when they change, so calling this every frame does not keep
            // reassigning the same layout.
            if(launcherTransform.anchoredPosition != position) launcherTransform.anchoredPosition = position;
        }

        private void Fit()
        {
            sheet.localScale = Vector3.one * FitScale(overlay.rect.size);
        }

        // One stable design, scaled as a whole. The small wall margin keeps
        // the parchment off the screen edge; scaling prevents overlap.
        internal static float FitScale(Vector2 available)
        {
            // The scale never goes above 1. At 1920×1080 it is min(1920/800, 1080/564) = 1.91,
            // clamped to 1. At 640×400 it is min(0.8, 0.709) = 0.709.
            return Mathf.Clamp(Mathf.Min(available.x / (PageSize.x + 20f),
                available.y / (PageSize.y + 20f)), 0f, 1f);
        }

        private void ChangeRun(int delta)
        {
            // Switching runs resets the relic to the first one and clears the cache, because ids
            // are resolved per run.
            runIndex = Mathf.Clamp(runIndex + delta, 0, runs.Count - 1);
            relicIndex = 0; details.Clear(); Render();
            // If the move disabled the button just pressed, focus jumps to the opposite button so
            // it does not stay on a disabled control.
            if(delta > 0 && !older.interactable) Focus(newer);
            if(delta < 0 && !newer.interactable) Focus(older);
        }

        private void ChangeRelic(int delta)
        {
            // The index is clamped to the current run's relics, and focus is handed off the same
            // way as in ChangeRun.
            relicIndex = Mathf.Clamp(relicIndex + delta, 0, runs[runIndex].Relics.Length - 1);
            Render();
            if(delta > 0 && !next.interactable) Focus(previous);
            if(delta < 0 && !previous.interactable) Focus(next);
        }

        private void InspectSlot(int slot)
        {
            // slot counts from the start of the strip, so slot 2 with stripStart 5 inspects relic
            // 7.
            relicIndex = stripStart + slot; Render(); Focus(slots[slot]);
        }

        private RelicDetail Detail(string id)
        {
            if(!details.TryGetValue(id, out RelicDetail detail)) details[id] = detail = RelicDetail.Resolve(id);
            return detail;
        }

        /// <summary>
        /// Rebuilds the whole page from runIndex and relicIndex. The interactable flags set here
        /// also drive WireNavigation and the focus fallbacks.
        /// </summary>
        private void Render()
        {
            CompletedRun run = runs.Count == 0 ? null : runs[runIndex];
            int total = run == null ? 0 : run.Relics.Length;
            newer.interactable = runIndex > 0; older.interactable = runIndex + 1 < runs.Count;
            previous.interactable = relicIndex > 0; next.interactable = relicIndex + 1 < total;
            // The run number counts down: runIndex 0 of 4 runs shows "Run 4 of 4".
            page.text = run == null ? "" : string.Format("Run {0} of {1}", runs.Count - runIndex, runs.Count);
            count.text = total == 0 ? "" : string.Format("Relic {0} of {1}", relicIndex + 1, total);
            ShowRun(run);
            string id = total == 0 ? null : run.Relics[relicIndex];
            RelicDetail detail = id == null ? null : Detail(id);
            icon.sprite = detail != null ? detail.Icon : null;
            icon.enabled = icon.sprite != null;
            bool hasRelic = detail != null;
            // Without a relic, the illustration and title band are hidden, and the description
            // fills the panel centred.
            detailArt.gameObject.SetActive(hasRelic);
            detailTitle.gameObject.SetActive(hasRelic);
            missingIcon.enabled = !icon.enabled;

            // The band is 54 tall with an icon and 76 without. The description starts 24 below it
            // and ends at 198 either way: 54+24+120 or 76+24+98.
            float titleHeight = icon.enabled ? 54f : 76f; Place(detailTitle, 160, 16, 550, titleHeight);
            Place(description.rectTransform, hasRelic ? 169 : 22, hasRelic ? titleHeight + 24 : 22,
                hasRelic ? 528 : 680, hasRelic ? 174f - titleHeight : 166f);
            description.alignment = hasRelic ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;
            // Relic names may shrink only to 19, rather than the 13 that Label sets.
            relicName.fontSizeMin = 19f;
            relicName.text = detail?.Name ?? "";
            // Rich text is on only for real relic descriptions, so the fallback messages show
            // literally.
            description.richText = hasRelic;
            description.text = detail?.Description
                ?? (run == null ? (readFailed ? "See the BepInEx log for details." : "Finish a run to see its relics here.")
                : "No relics held.");
            // Integer division picks the block of five holding the relic. For relicIndex 7 with 8
            // relics, stripStart is 5 and visibleSlots is 3. With no relics, both are 0 and every
            // slot is hidden.
            stripStart = relicIndex / StripSize * StripSize;
            visibleSlots = Math.Min(total - stripStart, StripSize);
            for(int i = 0; i < StripSize; i++)
            {
                slots[i].gameObject.SetActive(i < visibleSlots);
                if(i >= visibleSlots) continue;
                // The row is centred on x = 390, with 48-unit slots and 8-unit gaps. Three slots
                // span 160 units, starting at x 310, 366 and 422.
                Place((RectTransform)slots[i].transform,
                    390f - (visibleSlots * 56 - 8) / 2f + i * 56, 423, 48, 48);
                Sprite slotIconSprite = Detail(run.Relics[stripStart + i]).Icon;
                slotIcons[i].sprite = slotIconSprite; slotIcons[i].enabled = slotIconSprite != null;
                slots[i].GetComponentInChildren<TextMeshProUGUI>(true).enabled = slotIconSprite == null;
                markers[i].SetActive(stripStart + i == relicIndex);
            }
            WireNavigation();
        }

        private void ShowRun(CompletedRun run)
        {
            // Completion time is shown as a local short date in the current culture.
            completed.text = run == null ? "" : run.CompletedUtc.ToLocalTime().ToString("d");
            day.text = run == null ? "" : string.Format("Day {0}", run.FinalDay);
            crest.sprite = null;
            if(run == null) summary.text = readFailed ? "History unavailable" : "No completed runs yet";
            else
            {
                Races race = (Races)run.Kingdom;
                // The raw enum name and hero id are set first, so they remain if the lookups below
                // throw.
                summary.text = race + " / " + run.Hero;
                try
                {
                    KingdomData kingdom = PrefabsManager.Instance?.GetKingdomData(race);
                    Hero hero = AddressablesManager.Instance?.GetHero(run.Hero);
                    crest.sprite = kingdom != null ? kingdom.GetIcon() : null;
                    summary.text = (kingdom != null ? kingdom.GetTitle() : race.ToString()) + " / "
                        + (hero != null ? hero.GetName(true) : run.Hero);
                }
                catch(Exception e) { Plugin.Warn("Could not display run details: " + e.Message); }
            }
            crest.enabled = crest.sprite != null;
            // With a crest, the summary moves right to 100 and narrows to 444. Without one it
            // starts at 44 with width 500, so it ends at 544 either way.
            Place(summary.rectTransform, crest.enabled ? 100 : 44, 136, crest.enabled ? 444 : 500, 54);
        }

        /// <summary>
        /// Builds explicit navigation. The first pass covers a page with no strip. When slots are
        /// visible, the run buttons and Back point down and up to the inspected slot. Each slot
        /// links sideways through the strip to Previous and Next, and Previous and Next point back
        /// to the strip ends.
        /// </summary>
        private void WireNavigation()
        {
            Button available = Available(newer, older), otherRun = Available(older, newer);
            Button availableRelic = Available(previous, next), otherRelic = Available(next, previous);
            Link(newer, older, back, availableRelic ?? back); Link(older, newer, back, otherRelic ?? back);
            Link(previous, next, available ?? back, back); Link(next, previous, otherRun ?? back, back);
            Link(back, back, availableRelic ?? available ?? back, available ?? availableRelic ?? back);
            if(visibleSlots == 0) return;
            Button inspected = slots[relicIndex - stripStart];
            Link(newer, older, back, inspected); Link(older, newer, back, inspected);
            Link(back, back, inspected, available ?? inspected);
            for(int i = 0; i < visibleSlots; i++)
            {
                Button slot = slots[i];
                Button left = i > 0 ? slots[i - 1] : previous.interactable ? previous : slot;
                Button right = i + 1 < visibleSlots ? slots[i + 1] : next.interactable ? next : slot;
                slot.navigation = new Navigation { mode = Navigation.Mode.Explicit,
                    selectOnLeft = left, selectOnRight = right,
                    selectOnUp = available ?? back, selectOnDown = back };
            }
            Link(previous, slots[0], available ?? back, back); Link(next, slots[visibleSlots - 1], otherRun ?? back, back);
        }

        private static Button Available(Button first, Button second)
        {
            // Returns the first interactable button of the two, or null when neither is.
            return first.interactable ? first : second.interactable ? second : null;
        }

        private static void Link(Button button, Button across, Button up, Button down)
        {
            // Left and right both go to the partner button, or stay on this button when the
            // partner is disabled.
            Button side = across.interactable ? across : button;
            button.navigation = new Navigation { mode = Navigation.Mode.Explicit,
                selectOnLeft = side, selectOnRight = side, selectOnUp = up, selectOnDown = down };
        }

        private Button PageButton(string caption, float x, float y, Action click, string display = null)
        {
            // Only the caption "Back" gets the cancel style. Buttons default to 180×44.
            Button created = MakeButton(sheet, display ?? caption, click, caption == "Back");
            created.name = caption; Place((RectTransform)created.transform, x, y, 180, 44); return created;
        }

        private static ColorBlock ButtonColors(bool cancel, bool titleLauncher)
        {
            ColorBlock colors = ColorBlock.defaultColorBlock;
            // There are three palettes: title launcher, cancel and ordinary page button.
            colors.normalColor = titleLauncher ? new Color32(115, 84, 60, 255)
                : cancel ? new Color32(106, 32, 25, 255) : new Color32(94, 66, 49, 255);
            colors.selectedColor = colors.highlightedColor = titleLauncher ? Gold
                : (Color)(cancel ? new Color32(143, 44, 31, 255) : new Color32(123, 84, 55, 255));
            // Multiplying a Color also scales its alpha, so pressed buttons drop from 255 to about
            // 209 alpha.
            colors.pressedColor = colors.normalColor * 0.82f;
            colors.disabledColor = new Color32(85, 74, 68, 190);
            return colors;
        }

        private JournalButtonArt.Plates TryPlates(bool cancel, ColorBlock colors)
        {
            // A failure is logged and returns null, and the buttons are still created with null
            // plates.
            try { return buttonArt.Create(cancel, colors); }
            catch(Exception e) { Plugin.Warn("Could not skin the journal controls: " + e.Message); return null; }
        }

        private JournalButton MakeButton(Transform parent, string caption, Action click,
            bool cancel = false, bool titleLauncher = false)
        {
            RectTransform frame = Box(parent, caption, Color.white);
            // Every button copies the Play button's sprite, slicing type and pixels-per-unit
            // multiplier.
            Image background = frame.GetComponent<Image>(); background.sprite = buttonStyle.sprite;
            background.type = buttonStyle.type; background.pixelsPerUnitMultiplier = buttonStyle.pixelsPerUnitMultiplier;
            JournalButton button = frame.gameObject.AddComponent<JournalButton>();
            button.targetGraphic = background; button.colors = ButtonColors(cancel, titleLauncher);
            button.onClick.AddListener(() => click());
            TextMeshProUGUI text = Label(frame, caption, 28f, Color.white);
            // Plates are chosen to match the colour palette: launcher, cancel or ordinary action.
            button.UseArt(titleLauncher ? launcherPlates : (cancel ? backPlates : actionPlates), text, titleLauncher); Stretch(text.rectTransform, 3f);
            return button;
        }

        private TextMeshProUGUI Label(Transform parent, string caption, float size, Color color)
        {
            GameObject obj = new GameObject("Text", typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            TextMeshProUGUI label = obj.AddComponent<TextMeshProUGUI>();
            label.font = style.font; label.fontSharedMaterial = style.fontSharedMaterial;
            label.spriteAsset = style.spriteAsset;
            label.alignment = TextAlignmentOptions.Center; label.fontSize = size;
            // Text auto-sizes between 13 and the requested size, and starts with rich text off.
            label.enableWordWrapping = true; label.enableAutoSizing = true;
            label.fontSizeMin = 13f; label.fontSizeMax = size;
            label.color = color; label.raycastTarget = false;
            label.richText = false; label.text = caption; return label;
        }

        internal static RectTransform Box(Transform parent, string name, Color color)
        {
            // Every panel, frame and icon is a RectTransform with an Image. Callers tint it or
            // give it a sprite.
            GameObject obj = new GameObject(name, typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(parent, false); obj.GetComponent<Image>().color = color;
            return (RectTransform)obj.transform;
        }

        private static void Stretch(RectTransform rect, float margin = 0f)
        {
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
            // The margin insets all four edges. For example, Stretch(page, 10) leaves a 10-unit
            // border inside the sheet.
            rect.offsetMin = Vector2.one * margin; rect.offsetMax = -Vector2.one * margin;
        }

        internal static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            // The anchor and pivot are put at the parent's top-left, and y is negated. For
            // example, Place(r, 28, 195, …) sets r's top-left 28 units right of and 195 units
            // below the parent's top-left.
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.up;
            rect.anchoredPosition = new Vector2(x, -y); rect.sizeDelta = new Vector2(width, height);
        }

        private void OnDestroy()
        {
            // Current is cleared only if it still points here.
            if(Current == this) Current = null;
            // An open journal is closed first so the title manager leaves its overlay state.
            if(IsOpen && title != null) Close();
            // The launcher and overlay were parented to the title screen's objects rather than
            // created under this component, so they are destroyed explicitly.
            if(launcher != null) Destroy(launcher.gameObject);
            if(overlay != null) Destroy(overlay.gameObject);
            buttonArt?.Dispose();
        }
    }
}
