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

        /// <summary>On the map, turns god mode on in Settings and then, with its debug panel shown, the 2D switch: 2D
        /// pictures open in the chunk-quad scene.</summary>
        protected string UseChunkScene()
        {
            return Run("click MapSettingBtn", "frames 30", "click DebugToggle", "click Popup_Close", "frames 30",
                "click MapSettingBtn", "frames 30", "click SettingBtnChange2d", "click Popup_Close", "frames 30");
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
