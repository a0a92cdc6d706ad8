using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using SuperFantasyKingdom;
using SuperFantasyKingdom.TitleScreen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RelicLoadoutJournal.Tests
{
    /// <summary>
    /// One host in a fresh game folder, with the console captured so tests read what the host
    /// and the plug-in's log printed.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        internal const string RunA = "0b5c3e8a-61a1-4f0e-9d4e-1a2b3c4d5e6f";
        internal const string RunB = "7e2d9f10-3c4b-4a5d-8e6f-a1b2c3d4e5f6";
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        /// <summary>
        /// config, when given, is written to the plug-in's .cfg file before it loads.
        /// </summary>
        internal Session(string config = null)
        {
            Root = Path.Combine(Path.GetTempPath(), "relic-journal-" + Guid.NewGuid().ToString("N"));
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                File.WriteAllText(ConfigFile, config);
            }
            Console.SetOut(output);
            Host = new Host.Host(Root);
        }

        internal string Root { get; }
        internal Host.Host Host { get; }
        internal string ConfigFile => Path.Combine(Root, "BepInEx", "config", "com.sfk.relicloadoutjournal.cfg");
        internal string History => Path.Combine(Root, "BepInEx", "config", "com.sfk.relicloadoutjournal", "1", "relic-history.json");
        internal static TitleScreenManager Title => MainManager.SceneRoots.Select(root => root.GetComponentInChildren<TitleScreenManager>()).First(title => title != null);
        internal static IDictionary Cache => (IDictionary)typeof(Plugin).GetField("Cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Runs the command lines and returns what they printed.
        /// </summary>
        internal string Run(params string[] lines)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string line in lines) Host.Execute(line);
            return output.ToString().Substring(start);
        }

        public void Dispose()
        {
            Host.Dispose();
            Console.SetOut(console);
            Directory.Delete(Root, true);
        }
    }
}
