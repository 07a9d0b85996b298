/*
 * Drives the game through its main menu with scripted pad input and checks the screen and settings
 * that result. Each test passes GameHost.Play a pad count, a script starting at
 * GameHost.ToMainMenu, and a callback that asserts on PiratefishGame.CurrentState and
 * GameSettings. Each script line names a pad and a button, or is a wait in seconds.
 */
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Piratfisk.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MarkerWrapsAtBothEndsAndExitEndsTheGame()
        {
            // Play, Options, Help, Buy, Exit: up from Play wraps to Exit, down from Exit wraps to Play
            GameHost.Play(this, 1, GameHost.ToMainMenu + "1 Up\n1 Down\n1 Up\n1 Start\nwait 1\n", () =>
            {
                // Start on Exit ends the run, which is why gameEnds is set; the state still
                // current at that point is the main menu.
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
            }, gameEnds: true);
        }

        [Fact]
        public void OptionsVolumesAreKeptAfterBackAndShownAgain()
        {
            // Down and A open Options. Three Lefts lower the effect volume, and after Down one
            // Left lowers the music. B leaves, and the screen is then opened and left once more
            // before the check.
            GameHost.Play(this, 1, GameHost.ToMainMenu +
                "1 Down\n1 A\nwait 0.5\n1 Left\n1 Left\n1 Left\n1 Down\n1 Left\n1 B\nwait 0.5\n" +
                "1 Down\n1 A\nwait 0.5\n1 B\nwait 0.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                // Ending at 6/9 after three Lefts and at 8/9 after one fits steps of a ninth from
                // 9/9, compared to four decimal places.
                Assert.Equal(6 / 9f, GameSettings.EffectVolume, 4);
                Assert.Equal(8 / 9f, GameSettings.MusicVolume, 4);
            });
        }

        [Fact]
        public void CreditsScrollFromOptionsAndGoBack()
        {
            // In Options, Up from the first entry selects Credits. After three seconds the scroll
            // position's Y has moved above 200.
            GameHost.Play(this, 1, GameHost.ToMainMenu + "1 Down\n1 A\nwait 0.5\n1 Up\n1 A\nwait 3\n", () =>
            {
                CreditsState credits = Assert.IsType<CreditsState>(PiratefishGame.CurrentState);
                Assert.True(GameHost.Field<Microsoft.Xna.Framework.Vector2>(credits, "m_position").Y < 200f);
            });
            // B from Credits after one second returns to Options, whose state is
            // AudioSettingsState.
            GameHost.Play(this, 1, GameHost.ToMainMenu + "1 Down\n1 A\nwait 0.5\n1 Up\n1 A\nwait 1\n1 B\nwait 0.5\n", () =>
            {
                Assert.IsType<AudioSettingsState>(PiratefishGame.CurrentState);
            });
        }

        [Fact]
        public void HelpSlidesStopAtBothEndsAndBReturns()
        {
            // Help is two Downs from Play.
            string toHelp = GameHost.ToMainMenu + "1 Down\n1 Down\n1 A\nwait 0.5\n";
            // Five Rights from slide 0 stop at slide 3 rather than going past it or wrapping.
            GameHost.Play(this, 1, toHelp + "1 Right\n1 Right\n1 Right\n1 Right\n1 Right\n", () =>
            {
                HelpState help = Assert.IsType<HelpState>(PiratefishGame.CurrentState);
                Assert.Equal(3, GameHost.Field<int>(help, "m_currentSlide"));
            });
            // One Right, then two Lefts: the second Left is held at slide 0.
            GameHost.Play(this, 1, toHelp + "1 Right\n1 Left\n1 Left\n", () =>
            {
                HelpState help = Assert.IsType<HelpState>(PiratefishGame.CurrentState);
                Assert.Equal(0, GameHost.Field<int>(help, "m_currentSlide"));
            });
            GameHost.Play(this, 1, toHelp + "1 B\nwait 0.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
            });
        }

        [Fact]
        public void BuyInTrialAsksForSignInAndStays()
        {
            // Two Ups from Play wrap past Exit to Buy.
            string toBuy = GameHost.ToMainMenu + "1 Up\n1 Up\n1 A\nwait 0.5\n";
            // In trial mode A and Y each ask for a sign-in, giving the count of 2, and the Buy
            // screen stays.
            GameHost.Play(this, 1, toBuy + "1 A\n1 Y\nwait 0.5\n", () =>
            {
                Assert.IsType<SalesState>(PiratefishGame.CurrentState);
                Assert.Equal(2, Guide.SignInRequests);
            });
            GameHost.Play(this, 1, toBuy + "1 Back\nwait 0.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
            });
        }

        [Fact]
        public void BuyWhenPurchasedReturnsOnA()
        {
            // The purchase happens while the Buy screen shows (a test's own call)
            GameHost.Play(this, 1, GameHost.ToMainMenu + "1 Up\n1 Up\n1 A\nwait 0.5\n1 A\nwait 0.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                Assert.False(GameSettings.IsTrial);
                Assert.Equal(0, Guide.SignInRequests);
            }, everyFrame: () =>
            {
                // Trial mode is cleared once the Buy screen is current, so its A returns to the
                // menu with no sign-in request.
                if (PiratefishGame.CurrentState is SalesState)
                    Guide.SimulateTrialMode = false;
            });
        }
    }
}
