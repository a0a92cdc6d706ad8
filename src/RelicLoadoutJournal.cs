using BepInEx;
using HarmonyLib;
using Newtonsoft.Json;
using SuperFantasyKingdom;
using SuperFantasyKingdom.TitleScreen;
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RelicLoadoutJournal;

[BepInPlugin(Id, "Relic Loadout Journal", "0.1.3")]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Id = "sfk.relicloadoutjournal";
    private static Plugin instance;

    private Harmony patches;
    private void Awake()
    {
        instance = this;
        patches = new Harmony(Id);
        patches.PatchAll(typeof(Plugin).Assembly);
    }

    private void OnDestroy()
    {
        patches?.UnpatchSelf();
        instance = null;
        if (JournalScreen.Current != null) Destroy(JournalScreen.Current);
    }

    internal static void Warn(string message) => instance?.Logger.LogWarning(message);
    internal static Journal CurrentJournal() =>
        new(Path.Combine(Application.persistentDataPath, "RelicLoadoutJournal"), SettingsManager.Instance.GetProfile() + 1);

    [HarmonyPatch(typeof(MainManager), nameof(MainManager.LoadTitleScene))]
    private static class Complete
    {
        /// <summary>
        /// Harmony binds this parameter by name, so it must keep the original's parameter name.
        /// </summary>
        private static void Prefix(bool runComplete)
        {
            // Only finished runs are recorded, and aborted runs are ignored.
            if (!runComplete) return;
            try
            {
                // A run id that isn't a GUID makes Guid.Parse throw, so nothing is appended.
                var record = new CompletedRun
                {
                    RunId = Guid.Parse(GameDataManager.Instance.GetRunID()),
                    CompletedUtc = DateTime.UtcNow,
                    Kingdom = (int)RaceManager.Instance.GetRace(),
                    Hero = UnitManager.Instance.GetHero().GetEntityIdentifier(),
                    FinalDay = DaytimeManager.Instance.CurrentDay(),
                    Relics = RelicManager.Instance.GetRelics()
                        .Where(r => r != null)
                        .Select(r => r.name).ToArray()
                };
                CurrentJournal().Append(record);
            }
            catch (Exception ex)
            {
                Warn($"Could not record completed run: {ex.Message}");
            }
        }
    }

    [HarmonyPatch(typeof(TitleScreenManager), "Start")]
    private static class TitleMenu
    {
        /// <summary>
        /// Harmony injects private fields by the triple-underscore names, so these must match the
        /// field names exactly.
        /// </summary>
        private static void Postfix(TitleScreenManager __instance, GameObject ___firstButton, GameObject ___settingsButton, GameObject ___continueOverlay)
        {
            try
            {
                __instance.gameObject.AddComponent<JournalScreen>()
                    .Attach(__instance, ___firstButton, ___settingsButton, ___continueOverlay);
            }
            catch (Exception ex)
            {
                Warn($"Could not attach journal: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The empty Type array selects the parameterless Close overload.
    /// </summary>
    [HarmonyPatch(typeof(TitleScreenManager), nameof(TitleScreenManager.Close), new Type[0])]
    private static class Back
    {
        private static bool Prefix()
        {
            // Returning false skips the original Close, so the back action closes an open journal
            // screen instead of leaving the title screen.
            if (JournalScreen.Current == null || !JournalScreen.Current.IsOpen) return true;
            JournalScreen.Current.Close();
            return false;
        }
    }
}

internal sealed class RelicDetail
{
    internal string Name;
    internal string Description;
    internal Sprite Icon;
    internal static RelicDetail Resolve(string id)
    {
        var detail = new RelicDetail { Name = id, Description = "Relic unavailable in this installation." };
        try
        {
            var relic = AddressablesManager.Instance?.GetRelic(id);
            if (relic == null) return detail;
            detail.Icon = relic.GetIcon();
            var title = relic.GetTitle();
            // A blank title keeps the relic id as the shown name.
            if (!string.IsNullOrWhiteSpace(title)) detail.Name = title;
            detail.Description = relic.GetDescription();
        }
        catch (Exception ex)
        {
            // An exception after the icon is set keeps that icon.
            detail.Description = "Relic details unavailable.";
            Plugin.Warn($"Could not display relic {id}: {ex.Message}");
        }
        return detail;
    }
}
