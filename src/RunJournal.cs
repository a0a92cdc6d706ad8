using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SuperFantasyKingdom.Brick.General;

namespace RelicLoadoutJournal
{
    /// <summary>
    /// One finished run, as Complete records it and JournalScreen shows it.
    /// </summary>
    internal sealed class CompletedRun
    {
        public Guid RunId { get; set; }
        public DateTime CompletedUtc { get; set; }
        /// <summary>
        /// The run's Races value.
        /// </summary>
        public int Kingdom { get; set; }
        /// <summary>
        /// The hero's entity identifier.
        /// </summary>
        public string Hero { get; set; }
        public int FinalDay { get; set; }
        /// <summary>
        /// The names of the relics held at the end, in the game's order.
        /// </summary>
        public string[] Relics { get; set; }
    }

    /// <summary>
    /// The completed-run history of one save: root/save/relic-history.json, oldest run first, and
    /// relic-history.json.bak, the file as it was before the last append.
    /// </summary>
    internal sealed class RunJournal : IDisposable
    {
        private const string FileName = "relic-history.json";
        private readonly string file, backup;
        /// <summary>
        /// Lets one read or write at a time touch the two files.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        internal RunJournal(string root, string save)
        {
            string folder = Path.Combine(root, save);
            file = Path.Combine(folder, FileName);
            backup = file + ".bak";
        }

        /// <summary>
        /// The active profile's folder name: profile 0 is "1".
        /// </summary>
        internal static string CurrentSaveDirectory()
        {
            return (SettingsManager.Instance.GetProfile() + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the run to the end of the history. A readable history becomes the backup first;
        /// an unreadable one is left as it is and the new file starts from the backup's runs.
        /// </summary>
        internal void Append(CompletedRun run)
        {
            gate.Wait();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                List<CompletedRun> runs;
                if (TryLoad(file, out runs, out _)) File.Copy(file, backup, true);
                else if (!TryLoad(backup, out runs, out _)) runs = new List<CompletedRun>();
                runs.Add(run);
                File.WriteAllText(file, JsonConvert.SerializeObject(runs, Formatting.Indented));
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// The runs, newest first. No history yet gives an empty list without a warning; an
        /// unreadable history warns and falls back to the backup, which warns again if it fails.
        /// </summary>
        internal List<CompletedRun> Read(Action<string> warn)
        {
            gate.Wait();
            try
            {
                List<CompletedRun> runs = new List<CompletedRun>();
                if (File.Exists(file))
                {
                    string error;
                    if (!TryLoad(file, out runs, out error))
                    {
                        warn("Could not read " + file + ": " + error);
                        if (!TryLoad(backup, out runs, out error))
                        {
                            warn("Could not read the backup " + backup + ": " + error);
                            runs = new List<CompletedRun>();
                        }
                    }
                }
                if (Plugin.DebugLogging.Value) Plugin.Logger.LogInfo("Read " + runs.Count + " completed runs from " + file + ".");
                return runs.OrderByDescending(run => run.CompletedUtc).ToList();
            }
            finally
            {
                gate.Release();
            }
        }

        private static bool TryLoad(string path, out List<CompletedRun> runs, out string error)
        {
            runs = null;
            error = null;
            try
            {
                runs = JsonConvert.DeserializeObject<List<CompletedRun>>(File.ReadAllText(path));
                if (runs == null) error = "the file holds no run list";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return error == null;
        }

        public void Dispose()
        {
            gate.Dispose();
        }
    }
}
