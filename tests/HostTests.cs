using Xunit;

namespace Tests
{
    public class HostTests : GameTest
    {
        [Fact]
        public void StartEntersTheMapAndAnUnknownCommandIsAnError()
        {
            Start();
            Assert.Contains("scene: MapSceneManager", Run("state"));
            Assert.StartsWith("error: unknown command 'fly'", Run("fly"));
            Assert.Contains("scene: MapSceneManager", Run("frames 2", "state"));
        }
    }
}
