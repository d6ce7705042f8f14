using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- [--database http://127.0.0.1:port/] [--data folder]
    /// Builds the game's scene, prints the main menu, then plays one command a line (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new SceneOptions { DataPath = Path.Combine(Path.GetTempPath(), "cardgame-data") };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--database") options.DatabaseUrl = args[i + 1];
                else if (args[i] == "--data") options.DataPath = Path.GetFullPath(args[i + 1]);
                else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
            }
            using var session = new Session(options, paced: true);
            Console.Write(session.Report());
            string line;
            while (!session.Quit && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(session.Run(line));
            }
            if (!session.Quit) Console.Write(session.Run("quit"));
            return 0;
        }
    }
}
