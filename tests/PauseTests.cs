/*
 * Plays matches reached through SetupTests.ToMatch and checks the pause menu and the states around
 * a match. MatchState, Ship and the other match helpers come from MatchTests. Playing lets four
 * seconds of the match pass before the first press. In the pause menu, Down reaches Restart,
 * Options and Help in turn, and Up wraps to Quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Piratfisk.Objects;
using Piratfisk.States;
using Xunit;
using static Piratfisk.Tests.MatchTests;

namespace Piratfisk.Tests
{
    public class PauseTests
    {
        private const string Playing = "wait 4\n";

        [Fact]
        public void OnlyTheMatchsPadsPauseAndTheClockStopsWhilePaused()
        {
            double pausedAt = -1;
            // Pad 3 has no ship in a two-player match, so its Start must not pause. Pad 1's Start
            // pauses the match, three seconds pass, and A resumes it.
            GameHost.Play(this, 3, SetupTests.ToMatch(2) + Playing + "3 Start\nwait 0.5\n1 Start\nwait 3\n1 A\nwait 0.5\n", () =>
            {
                // The game time counts down. After about 0.5 s of play since the resume, it lies
                // 0.3 to 1.5 s below its value at the pause. If the clock had run while paused,
                // the three seconds would have put it outside that range.
                Assert.IsType<GameStatePlaying>(MatchState());
                // paused for 3 seconds, playing for about 0.5 since
                Assert.InRange(GameSettings.GameTime.TotalSeconds, pausedAt - 1.5, pausedAt - 0.3);
            }, everyFrame: () =>
            {
                // Records the game time on the first frame the match shows as paused; -1 means not
                // yet recorded.
                if (pausedAt < 0 && MatchState() is GameStatePaused)
                    pausedAt = GameSettings.GameTime.TotalSeconds;
            });
        }

        [Fact]
        public void ShipsOfAnEarlierLargerMatchDoNotPauseTheNextOne()
        {
            // three players, quit (Up wraps to the last entry), then two players
            string script = SetupTests.ToMatch(3) + Playing + "1 Start\nwait 0.5\n1 Up\n1 A\nwait 1\n" +
                "1 A\nwait 0.5\n2 A\n1 A\n2 A\n1 A\nwait 0.5\n1 A\nwait 0.5\n1 A\nwait 1\n" + Playing + "3 Start\nwait 0.5\n";
            // After the three-player match is quit, the next match has two ships. Slot 2 of Ships
            // is null, so pad 3's Start leaves the match playing.
            GameHost.Play(this, 3, script, () =>
            {
                Assert.IsType<GameStatePlaying>(MatchState());
                Assert.Null(GameSettings.Ships[2]);
            });
        }

        [Fact]
        public void RestartPlaysTheSameLevelAgainWithTheSamePlayersAndCountries()
        {
            // pads 2 and 3 play (Norway and Denmark) after pad 1 has left
            string script = SetupTests.ToPlayerSelect(3) + "1 B\n2 A\n3 A\n2 A\nwait 0.5\n2 A\nwait 0.5\n2 A\nwait 1\n" + Playing +
                "2 Start\nwait 0.5\n2 Down\n2 A\nwait 1\n";
            // Filled on the first frame a controller is current, so the restarted controller can
            // be told apart from it.
            GameStateController first = null;
            GameHost.Play(this, 3, script, () =>
            {
                GameStateController controller = Assert.IsType<GameStateController>(PiratefishGame.CurrentState);
                Assert.NotSame(first, controller);
                Assert.Equal(System.IO.Path.Combine("Levels", "2 Players", "Level1.xml"), GameSettings.NextLevel);
                Assert.Equal(new[] { "Norway", "Denmark" }, GameSettings.PlayerCountries.Take(2));
                // Script pads count from 1 and GamePadID counts from 0, so pads 2 and 3 become IDs
                // 1 and 2 after pad 1 left.
                Assert.Equal(new[] { 1, 2 }, new[] { Ship(1).GamePadID, Ship(2).GamePadID });
                // A fresh three-minute clock of 180 s has run down only a few seconds.
                Assert.InRange(GameSettings.GameTime.TotalSeconds, 170, 180);
            }, everyFrame: () =>
            {
                if (first == null)
                    first = PiratefishGame.CurrentState as GameStateController;
            });
        }

        [Fact]
        public void OptionsAndHelpOpenFromThePauseMenuAndComeBackToIt()
        {
            // Two Downs from Resume select Options.
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 Start\nwait 0.5\n1 Down\n1 Down\n1 A\nwait 0.5\n", () =>
            {
                Assert.IsType<AudioSettingsState>(PiratefishGame.CurrentState);
            });
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 Start\nwait 0.5\n1 Down\n1 Down\n1 A\nwait 0.5\n1 B\nwait 0.5\n" +
                "1 Down\n1 A\nwait 0.5\n1 Right\n", () =>
            {
                HelpState help = Assert.IsType<HelpState>(PiratefishGame.CurrentState);
                Assert.Equal(1, GameHost.Field<int>(help, "m_currentSlide"));
            });
            // Three Downs select Help, and B from there returns to the pause state rather than to
            // the main menu.
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 Start\nwait 0.5\n1 Down\n1 Down\n1 Down\n1 A\nwait 0.5\n1 B\nwait 0.5\n", () =>
            {
                Assert.IsType<GameStatePaused>(MatchState());
            });
        }

        [Fact]
        public void QuitGoesBackToTheMainMenu()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "2 Start\nwait 0.5\n2 Up\n2 A\nwait 1\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                // Quitting clears all four entries of ActivePlayers.
                Assert.Equal(new[] { false, false, false, false }, GameSettings.ActivePlayers);
            });
        }

        [Fact]
        public void UnpluggingAPadPausesTheFirstMatchWithANotice()
        {
            // Unplugging pad 2 in play pauses the match and adds a single LifetimeObject that
            // wraps the disconnection notice.
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "2 unplug\nwait 1\n", () =>
            {
                GameStatePaused paused = Assert.IsType<GameStatePaused>(MatchState());
                LifetimeObject notice = Assert.Single(GameHost.Field<List<GameObject>>(paused, "m_objects").OfType<LifetimeObject>());
                Assert.IsType<DisconnectedControllerNotification>(notice.GameObject);
                // Gamepad ID 4 is out of range: FromGamepadID throws and names the parameter
                // pGamepadID.
                Assert.Equal("pGamepadID", Assert.Throws<ArgumentOutOfRangeException>(() => EventGamepad.FromGamepadID(4)).ParamName);
                // Popping the controller's top state makes the playing state current again, so the
                // pause was held above it.
                GameHost.Field<GameStateController>(paused, "m_controller").PopState();
                Assert.IsType<GameStatePlaying>(MatchState());
            });
        }
    }
}
