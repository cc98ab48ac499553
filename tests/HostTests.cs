/*
 * Checks the host's command loop only through its printed output. The game starts on the map
 * scene, and an unknown command answers with an error and leaves the scene running. Clicks reach
 * only the shown buttons of the newest popup, and state lists only the texts that are on the
 * screen.
 */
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

        [Fact]
        public void ClickPressesOnlyShownButtonsOfTheNewestPopupAndStateShowsItsTexts()
        {
            Start();
            Assert.Contains("popups: Store_FirstSession_hightScreen", Run("frames 200"));
            // The store popup is on top, so the map's settings button behind it gives an error.
            Assert.StartsWith("error: click MapSettingBtn", Run("click MapSettingBtn"));
            Assert.Contains("popups: \n", Run("back", "frames 30"));
            // The banner on screen shows its own title and button text; those off the screen are not listed.
            string tState = Run("state");
            Assert.Contains("text titleText: Unlock everything\ntext btnText: Go\n", tState);
            Assert.DoesNotContain("text titleText: Paint in 3D", tState);
            Assert.Contains("popups: MapSettingPopup", Run("click MapSettingBtn", "frames 30"));
            Assert.StartsWith("error: click MapPageBtn2", Run("click MapPageBtn2"));
            tState = Run("state");
            Assert.Contains("text Text: Debug Off", tState);
            Assert.DoesNotContain("titleText", tState);
        }
    }
}
