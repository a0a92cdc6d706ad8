/*
 * Entry point of the BepInEx plugin. Awake binds the config, patches TitleScreenManager.Awake so
 * each title screen gets a JournalScreen, and applies the assembly's other Harmony patches under
 * the same id. RunJournal instances are cached per save directory and are all disposed whenever a
 * scene loads. Destroying the plugin also unpatches everything and removes the journal screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Newtonsoft.Json;
using SuperFantasyKingdom.Brick.General;
using SuperFantasyKingdom.TitleScreen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RelicLoadoutJournal
{
    [BepInPlugin(Guid, Name, Version)]
    public sealed partial class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "com.sfk.relicloadoutjournal";
        internal const string Name = "Relic Loadout Journal";
        internal const string Version = "0.1.3";

        internal new static ManualLogSource Logger { get; private set; }
        internal static ConfigEntry<bool> Diagnostics;
        internal static ConfigEntry<bool> DebugLogging;
        internal static ConfigEntry<string> Path;

        private static readonly Harmony Harmony = new Harmony(Guid);
        /// <summary>
        /// One journal per save directory string; Dispose empties it.
        /// </summary>
        private static readonly Dictionary<string, RunJournal> Cache = new Dictionary<string, RunJournal>();

        private void Awake()
        {
            Logger = base.Logger;
            Diagnostics = Config.Bind("General", "DiagnosticLogging", true,
                "Write one warning when the journal cannot read history.");
            DebugLogging = Config.Bind("General", "DebugLogging", false,
                "Write history read counts and title-screen refresh timing to the BepInEx log.");
            Path = Config.Bind("General", "Path", System.IO.Path.Combine(Paths.ConfigPath, Guid),
                "Folder containing this mod's config, one directory per save, relic-history.json and its backup. " +
                "Leave this as the default unless you know what it does.");
            // Every scene load drops the cached journals, so the next CurrentJournal call builds a
            // fresh one.
            SceneManager.sceneLoaded += (s, m) => Dispose();
            Harmony.Patch(AccessTools.Method(typeof(TitleScreenManager), "Awake"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(TitlePostfix)));
            // The [HarmonyPatch] handlers (run complete, back action) go under the same id, so
            // UnpatchSelf removes them too.
            Harmony.PatchAll(typeof(Plugin).Assembly);
        }

        private static void TitlePostfix(TitleScreenManager __instance)
        {
            // The launcher copies Continue when the continue overlay is active, else the
            // first-start button. If any required object is missing, nothing is added.
            bool continueScreen = __instance.transform.Find("StartOverlay/ContinueOverlay")?.gameObject.activeInHierarchy == true;
            GameObject first = __instance.transform.Find(continueScreen ? "StartOverlay/ContinueOverlay/ContinueButton" : "StartOverlay/NewGameOverlay/FirstStartButton")?.gameObject;
            GameObject settings = __instance.transform.Find("Underlay/Overlay/SettingsOverlay/Buttons/Exit Settings/ExitSettings")?.gameObject;
            GameObject continueOverlay = __instance.transform.Find("StartOverlay/ContinueOverlay")?.gameObject;
            if (first == null || settings == null || continueOverlay == null)
            {
                Warn("The game's title menu layout changed. Relic Journal was not added, and the game was not modified.");
                return;
            }
            // The component check stops a second journal being added when the postfix runs again
            // on the same manager.
            if (__instance.GetComponent<JournalScreen>() == null)
            {
                __instance.gameObject.AddComponent<JournalScreen>().Attach(__instance, first, settings, continueOverlay);
            }
        }

        internal static RunJournal CurrentJournal()
        {
            string save = RunJournal.CurrentSaveDirectory();
            if (!Cache.TryGetValue(save, out RunJournal journal)) Cache[save] = journal = new RunJournal(Path.Value, save);
            return journal;
        }

        internal static void Dispose() { foreach (var entry in Cache) entry.Value.Dispose(); Cache.Clear(); }
        /// <summary>
        /// Warnings are written only while DiagnosticLogging is on.
        /// </summary>
        internal static void Warn(string message) { if (Diagnostics.Value) Logger.LogWarning(message); }
        protected void OnDestroy()
        {
            Dispose(); Harmony.UnpatchSelf();
            // Destroying the component runs its OnDestroy, which closes the journal and removes
            // its UI.
            if (JournalScreen.Current != null) Destroy(JournalScreen.Current);
        }
    }
}
