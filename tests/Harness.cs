using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A run of the game through the example's scene and commands, with its saves in a temp folder.</summary>
    public sealed class Game : IDisposable
    {
        public readonly string Data;
        public readonly string Database;
        public Session Session { get; private set; }

        /// <param name="keepStore">The buyer's store account outlives the app: a restart or a new install keeps what was bought.</param>
        public Game(string data = null, string database = null, bool keepStore = false)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "cardgame-test-" + Guid.NewGuid().ToString("N"));
            Database = database;
            if (!keepStore) UnityEngine.Purchasing.StandInStore.Reset();
            Session = new Session(new SceneOptions { DataPath = Data, DatabaseUrl = database });
        }

        /// <summary>Runs a command as a user would and returns what it printed and what the screen shows.</summary>
        public string Run(string command) => Session.Run(command);

        /// <summary>Quits (saving, as a phone does) and starts again on the same saves.</summary>
        public Game Restart()
        {
            Run("quit");
            Session.Dispose();
            return new Game(Data, Database, keepStore: true);
        }

        public static T One<T>(int n = 1) where T : Component => Session.Find<T>(n);

        public void Dispose() => Session.Dispose();
    }
}
