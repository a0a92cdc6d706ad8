/*
 * Calls the plug-in's journal, tooltip, relic and layout helpers directly, using a Session only
 * for a temporary root folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RelicLoadoutJournal.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public sealed class RuleTests
    {
        /// <summary>
        /// A missing file reads as empty with no warning; after three appends Read lists days 3, 2,
        /// 1. With the main file corrupted, Read falls back to the backup, which lacks the last
        /// append, so it returns days 2 and 1 and reports one warning.
        /// </summary>
        [Fact]
        public void ReadReturnsNewestFirstAndFallsBackToTheBackup()
        {
            using var session = new Session();
            var warnings = new List<string>();
            using var journal = new RunJournal(Path.Combine(session.Root, "history"), "2");
            Assert.Empty(journal.Read(warnings.Add));
            Assert.Empty(warnings);

            foreach (int day in new[] { 1, 2, 3 })
                journal.Append(new CompletedRun { RunId = Guid.NewGuid(), CompletedUtc = new DateTime(2026, 12, day, 0, 0, 0, DateTimeKind.Utc), FinalDay = day, Relics = new string[0] });
            Assert.Equal(new[] { 3, 2, 1 }, journal.Read(warnings.Add).Select(run => run.FinalDay));

            File.WriteAllText(Path.Combine(session.Root, "history", "2", "relic-history.json"), "not json");
            Assert.Equal(new[] { 2, 1 }, journal.Read(warnings.Add).Select(run => run.FinalDay));
            Assert.Single(warnings);
        }

        [Fact]
        public void ReadableTurnsColourAndCloseTagLinesIntoText()
        {
            // Lines are trimmed, blanks dropped and the rest joined with a comma and line break; a
            // colour line adds a colon to the text before it, or becomes its hex plus "(" with
            // none, and a close line adds ")" or stays as markup.
            Assert.Equal("Damage:,\n+5)", TooltipText.Readable("Damage\n<color=#FF0000>\n+5\n</color>"));
            Assert.Equal("FF8040(,\nBurn", TooltipText.Readable("<color=#FF8040>\r\n\n  Burn \r\n"));
            Assert.Equal("</color>,\nA:,\n</color>", TooltipText.Readable("</color>\nA\n<color=#FFFFFF>\n</color>"));
        }

        [Fact]
        public void ResolveNamesKnownAndUnknownRelicsAndColoursRarity()
        {
            RelicDetail known = RelicDetail.Resolve("EmberCrown");
            Assert.Equal("Ember Crown", known.Name);
            Assert.NotNull(known.Icon);
            Assert.EndsWith("<color=#4A90E2>Basic Attack Damage +75%</color>", known.Description);

            // An id with no translation is split into words for its name.
            RelicDetail untranslated = RelicDetail.Resolve("FrostBell");
            Assert.Equal("Frost bell", untranslated.Name);
            Assert.Equal("<color=#F0A030>Slow Enemies 20%,</color>\n(Mythic) Freeze +1", untranslated.Description);

            RelicDetail unknown = RelicDetail.Resolve("Horn");
            Assert.Equal("Horn", unknown.Name);
            Assert.Null(unknown.Icon);
            Assert.Null(unknown.Description);
        }

        [Fact]
        public void FitScaleNeverEnlargesAndFollowsTheTighterSide()
        {
            // 400 wide gives 0.5, while 1920 by 1080 stays at 1 rather than growing.
            Assert.Equal(1f, JournalScreen.FitScale(new Vector2(1920f, 1080f)));
            Assert.Equal(0.5f, JournalScreen.FitScale(new Vector2(400f, 1080f)));
        }
    }
}
