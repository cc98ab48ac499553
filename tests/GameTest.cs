using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the game through the host, as a user would, in a fresh data folder.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        protected GameHost Game;

        protected GameHost Start(int width = 1080, int height = 1920)
        {
            Game = new GameHost(DataDir, width, height);
            return Game;
        }

        /// <summary>Runs commands, one a line, and returns all they printed.</summary>
        protected string Run(params string[] commands)
        {
            string tOut = string.Empty;
            foreach (string tCommand in commands)
            {
                tOut += Game.Run(tCommand);
            }
            return tOut;
        }

        public void Dispose()
        {
            UnityEngine.EngineHost.Reset();
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
