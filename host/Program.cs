using System;
using System.IO;

namespace RelicLoadoutJournal.Host
{
    public static class Program
    {
        /// <summary>
        /// Starts the host in the given game folder (default: the current folder) and reads
        /// commands from standard input, one a line.
        /// </summary>
        public static void Main(string[] args)
        {
            using var host = new Host(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
            Console.WriteLine(Host.Usage);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!host.Execute(line)) break;
            }
        }
    }
}
