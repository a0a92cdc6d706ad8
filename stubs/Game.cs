/*
 * Stand-in for the game's managers and data types that the plug-in calls. They hold a run that the
 * host sets, serve item, hero and kingdom data from catalogue.json, and load a title scene whose
 * hierarchy has the paths the plug-in looks up. Nothing of the game's own logic is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using SuperFantasyKingdom.Brick.General;
using SuperFantasyKingdom.Inputs;
using SuperFantasyKingdom.TitleScreen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace SuperFantasyKingdom
{
    public enum Races
    {
        Humans,
        Elves,
        Dwarves,
        Undead
    }

    public enum Colors
    {
        Common,
        Rare,
        Epic,
        Legendary
    }

    /// <summary>
    /// Which title screen LoadTitleScene builds; Broken leaves out the settings overlay.
    /// </summary>
    public enum TitleLayout
    {
        Continue,
        NewGame,
        Broken
    }

    public sealed class GameDataManager
    {
        public static GameDataManager Instance { get; } = new GameDataManager();
        public string RunId { get; set; }
        public string GetRunID() => RunId;
    }

    public sealed class RaceManager
    {
        public static RaceManager Instance { get; } = new RaceManager();
        public Races Race { get; set; }
        public Races GetRace() => Race;
    }

    public sealed class Unit
    {
        private readonly string identifier;

        public Unit(string identifier)
        {
            this.identifier = identifier;
        }

        public string GetEntityIdentifier() => identifier;
    }

    public sealed class UnitManager
    {
        public static UnitManager Instance { get; } = new UnitManager();
        public Unit Hero { get; set; }
        public Unit GetHero() => Hero;
    }

    public sealed class DaytimeManager
    {
        public static DaytimeManager Instance { get; } = new DaytimeManager();
        public int Day { get; set; }
        public int CurrentDay() => Day;
    }

    public sealed class Relic : ScriptableObject
    {
    }

    public sealed class RelicManager
    {
        public static RelicManager Instance { get; } = new RelicManager();
        private readonly List<Relic> relics = new List<Relic>();

        public void SetRelics(IEnumerable<string> names)
        {
            relics.Clear();
            relics.AddRange(names.Select(name => new Relic { name = name }));
        }

        public List<Relic> GetRelics() => relics;
    }

    public sealed class GamepadManager
    {
        public static GamepadManager Instance { get; } = new GamepadManager();
        private bool inUse;

        public void SetGamepadInUse(bool value) => inUse = value;
        public bool IsGamepadInUse() => inUse;

        /// <summary>
        /// Hands the object to the EventSystem when select is set or a gamepad is in use.
        /// </summary>
        public void SetGameObjectToSelect(GameObject target, bool select)
        {
            if ((select || inUse) && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
        }
    }

    public sealed class UserInterfaceManager
    {
        public static UserInterfaceManager Instance { get; } = new UserInterfaceManager();

        public Color GetColorByType(Colors type)
        {
            HtmlToColor.TryParse("<color=" + Catalogue.Data["colors"][type.ToString()] + ">", out Color color);
            return color;
        }
    }

    public sealed class FkItemData
    {
        private readonly JObject data;
        private Sprite picture;

        internal FkItemData(JObject data)
        {
            this.data = data;
        }

        public string LocalizedNameText => (string)data["nameKey"];

        public Sprite GetPicture() => (bool)data["icon"] ? picture ?? (picture = Catalogue.Picture((string)data["id"])) : null;

        /// <summary>
        /// The item's plain name, with its first letter upper-cased when capitalized is set.
        /// </summary>
        public string GetNameItem(bool capitalized)
        {
            string name = (string)data["name"];
            return capitalized ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }

        public string GetTooltip() => (string)data["tooltip"];
    }

    public sealed class Hero
    {
        private readonly JObject data;

        internal Hero(JObject data)
        {
            this.data = data;
        }

        /// <summary>
        /// The localized name, or the hero id when localized is off or the text is missing.
        /// </summary>
        public string GetName(bool localized)
        {
            return (localized ? FkLocalizationManager.Instance.GetLocalizedText((string)data["nameKey"]) : null) ?? (string)data["id"];
        }
    }

    public sealed class KingdomData
    {
        private readonly JObject data;
        private Sprite icon;

        internal KingdomData(JObject data)
        {
            this.data = data;
        }

        public Sprite GetIcon() => (bool)data["icon"] ? icon ?? (icon = Catalogue.Picture((string)data["race"])) : null;
        public string GetTitle() => FkLocalizationManager.Instance.GetLocalizedText((string)data["titleKey"]) ?? (string)data["race"];
    }

    public sealed class AddressablesManager
    {
        public static AddressablesManager Instance { get; } = new AddressablesManager();

        public FkItemData GetItem(string id)
        {
            JObject item = Catalogue.Find("items", "id", id);
            return item == null ? null : new FkItemData(item);
        }

        public Hero GetHero(string id)
        {
            JObject hero = Catalogue.Find("heroes", "id", id);
            return hero == null ? null : new Hero(hero);
        }
    }

    public sealed class PrefabsManager
    {
        public static PrefabsManager Instance { get; } = new PrefabsManager();

        public KingdomData GetKingdomData(Races race)
        {
            JObject kingdom = Catalogue.Find("kingdoms", "race", race.ToString());
            return kingdom == null ? null : new KingdomData(kingdom);
        }
    }

    /// <summary>
    /// catalogue.json beside the assembly: texts, rarity colours, items, heroes and kingdoms.
    /// </summary>
    internal static class Catalogue
    {
        internal static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));

        internal static JObject Find(string list, string key, string value)
        {
            return Data[list].OfType<JObject>().FirstOrDefault(entry => (string)entry[key] == value);
        }

        internal static Sprite Picture(string name)
        {
            return Sprite.Create(new Texture2D(64, 64) { name = name + " icon" }, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }
    }

    public static class MainManager
    {
        private static readonly List<GameObject> scene = new List<GameObject>();

        public static TitleLayout Layout { get; set; }
        public static IReadOnlyList<GameObject> SceneRoots => scene;

        /// <summary>
        /// Leaves the run for the title screen: unloads the current scene, builds the title scene
        /// in the chosen layout and finishes the load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadTitleScene(bool runComplete)
        {
            UnloadScene();
            BuildTitle();
            SceneManager.LoadScene("Title");
        }

        public static void UnloadScene()
        {
            foreach (GameObject root in scene) UnityEngine.Object.Destroy(root);
            scene.Clear();
        }

        private static void BuildTitle()
        {
            var events = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            var module = events.GetComponent<InputSystemUIInputModule>();
            module.submit = InputActionReference.Create(new InputAction("Submit")
                .AddBinding("<Keyboard>/enter", "Keyboard&Mouse").AddBinding("<Gamepad>/buttonSouth", "Gamepad"));
            module.cancel = InputActionReference.Create(new InputAction("Cancel")
                .AddBinding("<Keyboard>/escape", "Keyboard&Mouse").AddBinding("<Gamepad>/buttonEast", "Gamepad"));
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            scene.Add(events);
            scene.Add(canvas);
            var font = new TMP_FontAsset { name = "Title font" };

            RectTransform title = Panel(canvas.transform, "TitleScreen");
            RectTransform start = Panel(title, "StartOverlay");
            RectTransform resume = Panel(start, "ContinueOverlay");
            resume.gameObject.SetActive(Layout != TitleLayout.NewGame);
            Image frame = Panel(resume, "Panel", typeof(Image)).GetComponent<Image>();
            frame.sprite = Catalogue.Picture("Panel frame");
            frame.type = Image.Type.Sliced;
            MenuButton(resume, "ContinueButton", "Continue", font);
            RectTransform fresh = Panel(start, "NewGameOverlay");
            fresh.gameObject.SetActive(Layout == TitleLayout.NewGame);
            MenuButton(fresh, "FirstStartButton", "New game", font);
            if (Layout != TitleLayout.Broken)
            {
                RectTransform settings = Panel(Panel(Panel(title, "Underlay"), "Overlay"), "SettingsOverlay");
                settings.gameObject.SetActive(false);
                MenuButton(Panel(Panel(settings, "Buttons"), "Exit Settings"), "ExitSettings", "Back", font);
            }
            title.gameObject.AddComponent<TitleScreenManager>();
        }

        private static RectTransform Panel(Transform parent, string name, params Type[] extra)
        {
            var panel = new GameObject(name, new[] { typeof(RectTransform) }.Concat(extra).ToArray());
            panel.transform.SetParent(parent, false);
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// A 320×64 button centred 160 units above the bottom of its parent.
        /// </summary>
        private static void MenuButton(Transform parent, string name, string caption, TMP_FontAsset font)
        {
            var button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            button.transform.SetParent(parent, false);
            var rect = (RectTransform)button.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(0f, 160f);
            rect.sizeDelta = new Vector2(320f, 64f);
            Image image = button.GetComponent<Image>();
            image.sprite = Catalogue.Picture("Menu button");
            image.type = Image.Type.Sliced;
            button.GetComponent<Button>().targetGraphic = image;
            TextMeshProUGUI text = Panel(rect, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.font = font;
            text.text = caption;
        }
    }
}

namespace SuperFantasyKingdom.TitleScreen
{
    public sealed class TitleScreenManager : MonoBehaviour
    {
        private GameObject firstButton;
        private bool overlayOpen;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            bool resume = transform.Find("StartOverlay/ContinueOverlay")?.gameObject.activeSelf == true;
            firstButton = transform.Find(resume ? "StartOverlay/ContinueOverlay/ContinueButton" : "StartOverlay/NewGameOverlay/FirstStartButton")?.gameObject;
        }

        private void Start()
        {
            if (firstButton != null) GamepadManager.Instance.SetGameObjectToSelect(firstButton, true);
        }

        /// <summary>
        /// False while an overlay is open over the title menu.
        /// </summary>
        public bool IsOpen() => !overlayOpen;

        private void OpenOverlay() => overlayOpen = true;

        private void CloseOverlay() => overlayOpen = false;

        /// <summary>
        /// The back action: closes the open overlay, if any.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (overlayOpen) CloseOverlay();
        }
    }
}

namespace SuperFantasyKingdom.Brick.General
{
    public sealed class SettingsManager
    {
        public static SettingsManager Instance { get; } = new SettingsManager();
        public int Profile { get; set; }
        public int GetProfile() => Profile;
    }

    public sealed class FkLocalizationManager
    {
        public static FkLocalizationManager Instance { get; } = new FkLocalizationManager();

        /// <summary>
        /// The text for the key, or null when the catalogue has none.
        /// </summary>
        public string GetLocalizedText(string key) => (string)Catalogue.Data["texts"][key];
    }
}

namespace SuperFantasyKingdom.Inputs
{
    public static class HtmlToColor
    {
        /// <summary>
        /// Parses a colour tag line such as "&lt;color=#FF8040&gt;" (or with alpha, #RRGGBBAA).
        /// </summary>
        public static bool TryParse(string html, out Color color)
        {
            color = Color.white;
            if (!html.StartsWith("<color=#") || !html.EndsWith(">")) return false;
            string hex = html.Substring(8, html.Length - 9);
            if (hex.Length != 6 && hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            if (hex.Length == 6) value = value << 8 | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
