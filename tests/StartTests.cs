using Xunit;

namespace Piratfisk.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashScreensPassToTheTrialMainMenu()
        {
            GameHost.Play(this, 1, "wait 9", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                Assert.True(GameSettings.IsTrial);
                Assert.True(AudioManager.Instance().IsMusicPlaying);
            });
        }
    }
}
