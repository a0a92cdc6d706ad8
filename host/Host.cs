/*
 * Drives the plug-in from a console. The constructor points the config path at the game folder,
 * sets a default run, turns the gamepad off, picks profile 0 and a 1920×1080 screen, loads the
 * plug-in onto a manager object and opens the title screen. Execute splits each line into words
 * and matches the first word against a guard on the others. It then changes the run, screen, input
 * or selection through the game's managers and the EventSystem, and advances one frame unless the
 * line was quit or unrecognised. Button, title and selection lookups walk the current scene roots,
 * so they see only what the loaded scene holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Brick.General;
using SuperFantasyKingdom.TitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RelicLoadoutJournal.Host
{
    /// <summary>
    /// Plays BepInEx's and the game's part: boots the stand-in world, loads the plug-in through the
    /// chainloader, loads the title screen, then runs typed commands, each followed by one frame.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Printed at start-up and whenever a command is unknown or its guard rejects the
        /// arguments.
        /// </summary>
        internal const string Usage = "commands: run <id> <kingdom> <hero> <day> [relic ...] | finish | abort | profile <n> | "
            + "title continue|new|broken | size <width> <height> | click <button> | back | gamepad on|off | "
            + "move up|down|left|right | submit | tick [frames] | show | quit";
        /// <summary>
        /// Holds the plug-in component; Dispose destroys it last.
        /// </summary>
        private readonly GameObject manager = new GameObject("BepInEx_Manager");
        /// <summary>
        /// Null once Quit has run, so a second Quit prints nothing and destroys nothing.
        /// </summary>
        private BaseUnityPlugin plugin;

        /// <summary>
        /// root is the game folder; the plug-in's config goes to root/BepInEx/config.
        /// </summary>
        public Host(string root)
        {
            // Set before LoadPlugin because the plug-in's base class builds its ConfigFile from
            // Paths.ConfigPath when constructed.
            Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
            MainManager.Layout = TitleLayout.Continue;
            GamepadManager.Instance.SetGamepadInUse(false);
            SettingsManager.Instance.Profile = 0;
            Screen.SetResolution(1920, 1080, true);
            // A fresh Guid as run id, Humans, hero_knight, day 1 and no relics, so the managers
            // hold a run before the plug-in is loaded.
            SetRun(Guid.NewGuid().ToString(), Races.Humans, "hero_knight", 1, new string[0]);
            plugin = Chainloader.LoadPlugin(typeof(Plugin).Assembly, manager);
            MainManager.LoadTitleScene(false);
            Frame.Tick();
        }

        /// <summary>
        /// Runs one command line; false after quit.
        /// </summary>
        public bool Execute(string line)
        {
            // Runs of spaces collapse, so "click  Start   Game" gives rest "Start Game"; a name
            // with double spaces can never match.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                // Fewer than five words or an unparsable kingdom or day falls through to default;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings.
                case "run" when words.Length >= 5 && Enum.TryParse(words[2], out Races kingdom) && int.TryParse(words[4], out int day):
                    SetRun(words[1], kingdom, words[3], day, words.Skip(5));
                    break;
                case "finish":
                case "abort":
                    MainManager.LoadTitleScene(words[0] == "finish");
                    break;
                case "profile" when words.Length == 2 && int.TryParse(words[1], out int profile):
                    // The command takes a 1-based number: "profile 1" stores 0. No range is
                    // checked.
                    SettingsManager.Instance.Profile = profile - 1;
                    break;
                case "title" when words.Length == 2 && Layouts.ContainsKey(words[1]):
                    MainManager.Layout = Layouts[words[1]];
                    MainManager.LoadTitleScene(false);
                    break;
                case "size" when words.Length == 3 && int.TryParse(words[1], out int width) && int.TryParse(words[2], out int height):
                    Screen.SetResolution(width, height, true);
                    break;
                case "click" when rest.Length > 0:
                    // Only the first active button whose name equals rest exactly is pressed, as a
                    // submit without event data.
                    Button button = Buttons().FirstOrDefault(b => b.name == rest && b.gameObject.activeInHierarchy);
                    if (button == null) Console.WriteLine("No button named \"" + rest + "\" is on screen.");
                    else button.OnSubmit(null);
                    break;
                case "back":
                    // With no TitleScreenManager under any scene root this does nothing, but the
                    // frame still ticks.
                    Title()?.Close();
                    break;
                case "gamepad" when rest == "on" || rest == "off":
                    GamepadManager.Instance.SetGamepadInUse(rest == "on");
                    break;
                case "move" when words.Length == 2 && Moves.ContainsKey(words[1]):
                    // With nothing selected the move lambda gets null and returns null, so the
                    // selection stays; an inactive neighbour is ignored too.
                    Selectable target = Moves[words[1]](Selected()?.GetComponent<Selectable>());
                    if (target != null && target.gameObject.activeInHierarchy) EventSystem.current.SetSelectedGameObject(target.gameObject);
                    break;
                case "submit":
                    Selected()?.GetComponent<Button>()?.OnSubmit(null);
                    break;
                case "tick":
                    // The loop runs frames−1 ticks and the tick after the switch adds one: "tick
                    // 3" gives 3 frames, while "tick", "tick 0" or "tick -2" give 1.
                    int frames = words.Length > 1 && int.TryParse(words[1], out int count) ? count : 1;
                    for (int i = 1; i < frames; i++) Frame.Tick();
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    // Returns before the closing tick, and the false return ends Program's read
                    // loop.
                    Quit();
                    return false;
                default:
                    // Returns before the tick, so a rejected line leaves the scene unchanged.
                    Console.WriteLine(Usage);
                    return true;
            }
            Frame.Tick();
            return true;
        }

        private static readonly Dictionary<string, TitleLayout> Layouts = new Dictionary<string, TitleLayout>
        {
            ["continue"] = TitleLayout.Continue, ["new"] = TitleLayout.NewGame, ["broken"] = TitleLayout.Broken
        };

        /// <summary>
        /// The null-conditional calls let a missing selection produce null instead of throwing.
        /// </summary>
        private static readonly Dictionary<string, Func<Selectable, Selectable>> Moves = new Dictionary<string, Func<Selectable, Selectable>>
        {
            ["up"] = s => s?.FindSelectableOnUp(), ["down"] = s => s?.FindSelectableOnDown(),
            ["left"] = s => s?.FindSelectableOnLeft(), ["right"] = s => s?.FindSelectableOnRight()
        };

        /// <summary>
        /// Each relic name becomes one relic in the order given; an empty sequence clears them.
        /// </summary>
        private static void SetRun(string id, Races kingdom, string hero, int day, IEnumerable<string> relics)
        {
            GameDataManager.Instance.RunId = id;
            RaceManager.Instance.Race = kingdom;
            UnitManager.Instance.Hero = new Unit(hero);
            DaytimeManager.Instance.Day = day;
            RelicManager.Instance.SetRelics(relics);
        }

        private static TitleScreenManager Title()
        {
            // Returns the first scene root's TitleScreenManager, searching roots in list order.
            return MainManager.SceneRoots.Select(root => root.GetComponentInChildren<TitleScreenManager>()).FirstOrDefault(title => title != null);
        }

        private static GameObject Selected()
        {
            return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        }

        private static IEnumerable<Button> Buttons()
        {
            // Visits every node of every root, in Walk's order, keeping those that carry a Button.
            return MainManager.SceneRoots.SelectMany(root => Walk(root.transform)).Select(t => t.GetComponent<Button>()).Where(b => b != null);
        }

        /// <summary>
        /// Depth-first, parent before children, children in index order: a root, then all of child
        /// 0's subtree, then child 1's.
        /// </summary>
        private static IEnumerable<Transform> Walk(Transform transform)
        {
            yield return transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                foreach (Transform child in Walk(transform.GetChild(i))) yield return child;
            }
        }

        /// <summary>
        /// Prints what is on screen: labels, pictures, buttons with their state and plate, the
        /// selection, the journal page's scale.
        /// </summary>
        private static void Show()
        {
            Console.WriteLine("Screen " + Screen.width + "x" + Screen.height);
            foreach (Transform node in MainManager.SceneRoots.SelectMany(root => Walk(root.transform)).Where(t => t.gameObject.activeInHierarchy))
            {
                Button button = node.GetComponent<Button>();
                TextMeshProUGUI text = node.GetComponent<TextMeshProUGUI>();
                if (button != null)
                {
                    // The plate is the name of the sprite on the button's target Image, or "none"
                    // when that graphic is not an Image or has no sprite.
                    string plate = button.targetGraphic is Image image && image.sprite != null ? image.sprite.name : "none";
                    Console.WriteLine("  [" + button.name + "] " + (button.IsInteractable() ? "enabled" : "disabled") + ", plate: " + plate);
                }
                else if (text != null && text.enabled && text.text.Length > 0 && node.parent.GetComponent<Button>() == null)
                {
                    // Indents each extra line of a multi-line label to match the first. Captions
                    // inside a button are skipped, since the button line already names it.
                    Console.WriteLine("  " + text.text.Replace("\n", "\n  "));
                }
                else if (node.GetComponent<Image>() is Image picture && picture.enabled && picture.sprite != null)
                {
                    Console.WriteLine("  picture: " + picture.sprite.name);
                }
                // Printed on top of any other line for that node, with two decimals in invariant
                // culture: 0.756 prints as "0.76".
                if (node.name == "Journal") Console.WriteLine("  page scale " + node.localScale.x.ToString("0.00", CultureInfo.InvariantCulture));
            }
            Console.WriteLine("Selected: " + (Selected() != null ? Selected().name : "nothing"));
        }

        private void Quit()
        {
            // A null plugin means it was already unloaded, so the message appears at most once
            // even though Dispose calls this again.
            if (plugin == null) return;
            UnityEngine.Object.Destroy(plugin);
            plugin = null;
            Console.WriteLine("Plug-in unloaded.");
        }

        public void Dispose()
        {
            // The plug-in is destroyed before the scene it may hold objects in, and the manager
            // object last.
            Quit();
            MainManager.UnloadScene();
            UnityEngine.Object.Destroy(manager);
        }
    }
}
