/*
 * Two Harmony prefixes hook title-screen transitions. Before the title scene loads after a
 * finished run, one gathers the run's id, time, kingdom, hero, final day and relic names and
 * appends them to the current journal. The other makes the title screen's close action dismiss an
 * open journal screen instead.
 */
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

public sealed partial class Plugin
{
    [HarmonyPatch(typeof(MainManager), nameof(MainManager.LoadTitleScene))]
    private static class Complete
    {
        private static void Prefix(bool runComplete)
        {
            // Only completed runs are recorded; other returns to the title add no entry.
            if (!runComplete) return;
            try
            {
                // Guid.Parse throws on a malformed run id, but the catch below keeps the scene
                // load going.
                var record = new CompletedRun
                {
                    RunId = System.Guid.Parse(GameDataManager.Instance.GetRunID()),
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

    /// <summary>
    /// The empty Type array selects the parameterless Close overload.
    /// </summary>
    [HarmonyPatch(typeof(TitleScreenManager), nameof(TitleScreenManager.Close), new Type[0])]
    private static class Back
    {
        private static bool Prefix()
        {
            // Returning true lets the original Close run; returning false skips it.
            if (JournalScreen.Current == null || !JournalScreen.Current.IsOpen) return true;
            JournalScreen.Current.Close();
            return false;
        }
    }
}
