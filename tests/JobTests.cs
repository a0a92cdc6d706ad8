/*
 * Exercises the plug-in end to end through a host driven by text commands, asserting on the
 * console text each Session.Run call returns. Runs are built with "run <id> <kingdom> <hero> <day>
 * <relics...>" and then finished or aborted, and recorded runs are checked in the JSON file at
 * Session.History. Other checks read Harmony patch owners, the plug-in's private Cache and
 * title-screen objects, all static and shared, so they rely on Session turning off parallel test
 * runs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using SuperFantasyKingdom;
using SuperFantasyKingdom.TitleScreen;
using UnityEngine;
using Xunit;

namespace RelicLoadoutJournal.Tests
{
    /// <summary>
    /// One test for each job of the jobs list, driven through the host's commands.
    /// </summary>
    public sealed class JobTests
    {
        /// <summary>
        /// Methods that must carry a patch owned by the plug-in's Harmony id after loading and lose
        /// it after quit.
        /// </summary>
        private static readonly System.Reflection.MethodBase[] Patched =
        {
            AccessTools.Method(typeof(TitleScreenManager), "Awake"),
            AccessTools.Method(typeof(MainManager), nameof(MainManager.LoadTitleScene)),
            AccessTools.Method(typeof(TitleScreenManager), nameof(TitleScreenManager.Close))
        };

        [Fact]
        public void LoadBindsConfigPatchesAndDropsCacheOnSceneLoad()
        {
            // The config file exists before the host starts, so these asserts check the plug-in
            // keeps the given values and adds a Path entry.
            using var session = new Session("[General]\nDiagnosticLogging = false\nDebugLogging = true\n");
            string config = File.ReadAllText(session.ConfigFile);
            Assert.Contains("DiagnosticLogging = false", config);
            Assert.Contains("DebugLogging = true", config);
            // Path names a folder beside the .cfg; Session.History lies in its "1" subfolder.
            Assert.Contains("Path = " + Path.Combine(session.Root, "BepInEx", "config", "com.sfk.relicloadoutjournal"), config);
            Assert.All(Patched, method => Assert.Contains("com.sfk.relicloadoutjournal", Harmony.GetPatchInfo(method).Owners));

            // Opening the journal with no history reads zero runs and leaves one entry in the
            // cache.
            Assert.Contains("Read 0 completed runs", session.Run("click Relic Journal"));
            Assert.Single(Session.Cache);
            // Closing the journal and aborting must empty the cache again.
            session.Run("back", "abort");
            Assert.Empty(Session.Cache);
            // With this config, the broken title layout must print nothing containing Warning.
            Assert.DoesNotContain("Warning", session.Run("title broken"));
        }

        /// <summary>
        /// Only a finished run with a GUID id reaches the history file.
        /// </summary>
        [Fact]
        public void FinishedRunIsRecordedAndOthersAreNot()
        {
            using var session = new Session();
            session.Run("run " + Session.RunA + " Elves hero_ranger 17 EmberCrown LuckyCoin", "finish");
            JObject run = (JObject)JArray.Parse(File.ReadAllText(session.History)).Single();
            Assert.Equal(Session.RunA, (string)run["RunId"]);
            // The kingdom is stored as the enum's integer value, and relics keep the order given
            // on the command line.
            Assert.Equal((int)Races.Elves, (int)run["Kingdom"]);
            Assert.Equal("hero_ranger", (string)run["Hero"]);
            Assert.Equal(17, (int)run["FinalDay"]);
            Assert.Equal(new[] { "EmberCrown", "LuckyCoin" }, run["Relics"].Values<string>());

            // An aborted run writes nothing, and a finished run whose id is not a GUID prints a
            // failure instead; either way the file still holds one run.
            session.Run("run " + Session.RunB + " Humans hero_knight 3", "abort");
            Assert.Contains("Could not record completed run", session.Run("run not-a-guid Humans hero_knight 3", "finish"));
            Assert.Single(JArray.Parse(File.ReadAllText(session.History)));
        }

        [Fact]
        public void TitleLauncherSitsLeftOfPlayInBothLayoutsOnce()
        {
            using var session = new Session();
            foreach (string layout in new[] { "continue", "new" })
            {
                session.Run("title " + layout);
                // The launcher is found by path under the second scene root, in the overlay that
                // matches the layout.
                var launcher = (RectTransform)MainManager.SceneRoots[1].transform.Find("TitleScreen/StartOverlay/" + (layout == "new" ? "NewGameOverlay" : "ContinueOverlay") + "/Relic Journal");
                var play = (RectTransform)launcher.parent.Find(layout == "new" ? "FirstStartButton" : "ContinueButton");
                // Compares the world-space x of the launcher's right edge with the play button's
                // left edge, so overlap fails as well as a launcher on the right.
                Assert.True(launcher.TransformPoint(new Vector3(launcher.rect.xMax, 0f)).x < play.TransformPoint(new Vector3(play.rect.xMin, 0f)).x);
            }

            // Calling Awake again on the same title manager must not add a second launcher.
            AccessTools.Method(typeof(TitleScreenManager), "Awake").Invoke(Session.Title, null);
            Assert.Single(Regex.Matches(session.Run("show"), @"\[Relic Journal\]"));
            // A broken layout prints a notice and places no launcher.
            string broken = session.Run("title broken", "show");
            Assert.Contains("title menu layout changed", broken);
            Assert.DoesNotContain("[Relic Journal]", broken);
        }

        [Fact]
        public void JournalShowsNewestRunWithRelicDetails()
        {
            using var session = new Session();
            // An empty history shows a placeholder page; back closes it before runs are added.
            Assert.Contains("No completed runs yet", session.Run("click Relic Journal", "show"));
            session.Run("back", "run " + Session.RunA + " Elves hero_ranger 4 LuckyCoin", "finish");
            session.Run("run " + Session.RunB + " Humans hero_knight 23 EmberCrown WardenShield", "finish");

            // The newest run opens first and is numbered last, so RunB, finished second, shows as
            // Run 2 of 2 with display names instead of ids.
            string page = session.Run("click Relic Journal", "show");
            Assert.Contains("Run 2 of 2", page);
            Assert.Contains("picture: Humans icon", page);
            Assert.Contains("Kingdom of Men / Sir Aldric", page);
            Assert.Contains("Day 23", page);
            Assert.Contains("Relic 1 of 2", page);
            Assert.Contains("picture: EmberCrown icon", page);
            Assert.Contains("Ember Crown", page);
            // Description lines are joined with a comma and line break and indented two spaces; a
            // line holding a whole colour pair stays as markup.
            Assert.Contains("Fire Damage:,\n  +12),\n  <color=#4A90E2>Basic Attack Damage +75%</color>", page);

            // Both the history and its .bak backup are broken, since a bad main file alone falls
            // back to the backup.
            File.WriteAllText(session.History, "{ broken");
            File.WriteAllText(session.History + ".bak", "[ broken");
            // Reopening reads again, so the failure shows on the page and in the log.
            string failed = session.Run("back", "click Relic Journal", "show");
            Assert.Contains("History unavailable", failed);
            Assert.Contains("[Warning:Relic Loadout Journal] Could not read", failed);
        }

        [Fact]
        public void RunButtonsPageAndDisableAtTheEnds()
        {
            using var session = new Session();
            session.Run("run " + Session.RunA + " Elves hero_ranger 4 LuckyCoin", "finish");
            session.Run("run " + Session.RunB + " Humans hero_knight 23 EmberCrown WardenShield", "finish");
            // Moving to another relic leaves the run buttons alone; on the newest run only Older
            // is enabled.
            string newest = session.Run("click Relic Journal", "click Next relic", "show");
            Assert.Contains("[Newer run] disabled", newest);
            Assert.Contains("[Older run] enabled", newest);

            // The older run, RunA, has a single relic, and both run buttons swap states.
            string older = session.Run("click Older run", "show");
            Assert.Contains("Run 1 of 2", older);
            Assert.Contains("Sylvan Realm / Wren the Ranger", older);
            Assert.Contains("Relic 1 of 1", older);
            Assert.Contains("[Newer run] enabled", older);
            Assert.Contains("[Older run] disabled", older);
            Assert.Contains("Run 2 of 2", session.Run("click Newer run", "show"));
        }

        [Fact]
        public void RelicButtonsAndSlotsSelectRelicsAndStripPagesByFive()
        {
            using var session = new Session();
            // Seven relics fill two strip pages of five slots.
            session.Run("run " + Session.RunA + " Humans hero_knight 9 EmberCrown WardenShield LuckyCoin FrostBell Horn Lantern Mask", "finish");
            string first = session.Run("click Relic Journal", "show");
            Assert.Contains("[Previous relic] disabled", first);
            Assert.Contains("[Held relic 5]", first);
            // Next relic moves from relic 1 to relic 2, WardenShield.
            Assert.Contains("Warden's Shield", session.Run("click Next relic", "show"));
            Assert.Contains("Relic 4 of 7", session.Run("click Held relic 4", "show"));

            // From relic 4, two steps reach relic 6, which moves the strip to its second page:
            // slots 1 and 2 stand for relics 6 and 7 and there is no slot 3.
            string second = session.Run("click Next relic", "click Next relic", "show");
            Assert.Contains("Relic 6 of 7", second);
            Assert.Contains("[Held relic 2]", second);
            Assert.DoesNotContain("[Held relic 3]", second);
            // Slot 2 on that page selects relic 7, the last, so Next relic is disabled.
            string last = session.Run("click Held relic 2", "show");
            Assert.Contains("Relic 7 of 7", last);
            Assert.Contains("[Next relic] disabled", last);
            // Two steps back from 7 reach relic 5, on the first page again.
            Assert.Contains("Relic 5 of 7", session.Run("click Previous relic", "click Previous relic", "show"));
        }

        [Fact]
        public void BackButtonAndBackActionCloseTheJournal()
        {
            using var session = new Session();
            // Both the Back button and the back action close the journal, reopen the title screen
            // and return focus to the launcher; while the journal is open the title screen reports
            // closed.
            string closed = session.Run("click Relic Journal", "click Back", "show");
            Assert.DoesNotContain("Relic Loadout Journal", closed);
            Assert.Contains("Selected: Relic Journal", closed);
            Assert.True(Session.Title.IsOpen());

            Assert.Contains("Relic Loadout Journal", session.Run("click Relic Journal", "show"));
            Assert.False(Session.Title.IsOpen());
            string back = session.Run("back", "show");
            Assert.DoesNotContain("Relic Loadout Journal", back);
            Assert.Contains("Selected: Relic Journal", back);
            Assert.True(Session.Title.IsOpen());
        }

        [Fact]
        public void GamepadFocusNavigationHintsAndFit()
        {
            using var session = new Session();
            // Gamepad mode is on before the journal opens, so focus starts on the first relic slot
            // and hints name gamepad buttons.
            session.Run("run " + Session.RunA + " Humans hero_knight 9 EmberCrown WardenShield LuckyCoin", "finish", "gamepad on");
            string open = session.Run("click Relic Journal", "show");
            Assert.Contains("Selected: Held relic 1", open);
            Assert.Contains("Button South  Select", open);
            Assert.Contains("Button East  Back", open);
            // Right moves along the strip, submit selects the focused relic, down reaches Back and
            // up returns to the slot left.
            Assert.Contains("Selected: Held relic 2", session.Run("move right", "show"));
            Assert.Contains("Relic 2 of 3", session.Run("submit", "show"));
            Assert.Contains("Selected: Back", session.Run("move down", "show"));
            Assert.Contains("Selected: Held relic 2", session.Run("move up", "show"));

            // Switching to keyboard changes the hints, and a 640 by 400 screen shrinks the page to
            // scale 0.71.
            string keyboard = session.Run("gamepad off", "size 640 400", "show");
            Assert.Contains("Enter  Select", keyboard);
            Assert.Contains("Escape  Back", keyboard);
            Assert.Contains("page scale 0.71", keyboard);
        }

        [Fact]
        public void QuitUnpatchesClosesJournalAndDisposesJournals()
        {
            using var session = new Session();
            session.Run("click Relic Journal");
            Assert.Single(Session.Cache);
            // Quit removes every patch listed in Patched, reopens the title screen, clears the
            // open journal, removes the launcher and empties the cache.
            session.Run("quit");
            Assert.All(Patched, method => Assert.DoesNotContain("com.sfk.relicloadoutjournal", Harmony.GetPatchInfo(method).Owners));
            Assert.True(Session.Title.IsOpen());
            Assert.Null(JournalScreen.Current);
            Assert.DoesNotContain("Relic", session.Run("show"));
            Assert.Empty(Session.Cache);
        }
    }
}
