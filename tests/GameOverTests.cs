/*
 * Drives whole matches through GameHost to their end and checks the game-over path: the HUD's
 * leader frame, the state sequence from countdown to main menu, ranking by gold with shared
 * places, the awards, and which pad's marker shows the winner. Gold and statistics are seeded
 * through everyFrame hooks at the first playing update. Private fields of the HUD, match and
 * game-over state are read by reflection once the script has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Piratfisk.States;
using Xunit;
using static Piratfisk.Tests.MatchTests;

namespace Piratfisk.Tests
{
    public class GameOverTests
    {
        /// <summary>Level 1 for a one-minute match.</summary>
        private static string ToOneMinuteMatch(int pads)
        {
            return SetupTests.ToLevelSelect(pads) + "1 A\nwait 0.5\n1 Left\n1 Left\n1 A\nwait 1\n";
        }

        /// <summary>The clock is run down at the start of play (a test's own shortcut to time's up).</summary>
        private static Action WhenPlayingRunDownTheClock(Action action)
        {
            return WhenPlaying(() =>
            {
                // Shortens the match clock before the test's own setup runs, so the seeded match
                // ends within the script's waits.
                GameSettings.SetGameTime = 1;
                action();
            });
        }

        [Fact]
        public void HudShowsItsHarbourGoldAndTheLeaderGetsTheGoldenFrame()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 6\n", () =>
            {
                // Sorting by the owner's PlayerID puts player 1's HUD first.
                HUDObject[] huds = MatchTests.Objects().OfType<HUDObject>().OrderBy(h => GameHost.Field<Ship>(h, "m_owner").PlayerID).ToArray();
                // The everyFrame hook set player 1's harbour gold to 30 at the start of play, so
                // after six seconds the HUD prints 30 and player 1 leads.
                Assert.Equal(30f, GameHost.Field<float>(huds[0], "m_treasureValueToPrint"));
                Assert.True(huds[0].Leader);
                Assert.False(huds[1].Leader);
                // With player 1's harbour emptied, one 0.1-second HUD update must take the golden
                // frame away.
                GameSettings.PlayerHarbors[0].Treasure.Value = 0;
                huds[0].Update(0.1f);
                Assert.False(huds[0].Leader);
            }, everyFrame: WhenPlaying(() => GameSettings.PlayerHarbors[0].Treasure.Value = 30));
        }

        [Fact]
        public void TimesUpLeadsToGameOverAndEachPlayersAReturnsToTheMenu()
        {
            List<string> seen = new List<string>();
            bool critical = false;
            // The 72-second wait outlasts the one-minute match, so each pad's A press lands after
            // game over, and together they lead back to the menu.
            GameHost.Play(this, 2, ToOneMinuteMatch(2) + "wait 72\n1 A\n2 A\nwait 2.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                Assert.Equal(new[] { "GameStateStarting", "GameStatePlaying", "GameStateEnding", "GameOverState", "MainMenuState" }, seen);
                Assert.True(critical);
                // DeviceReset's backing field is null when nothing is subscribed; otherwise no
                // handler may still belong to an AwardList after leaving game over.
                Delegate reset = GameHost.Field<Delegate>(GameSettings.GraphicsDevice, "DeviceReset");
                Assert.DoesNotContain(reset == null ? new Delegate[0] : reset.GetInvocationList(), handler => handler.Target is AwardList);
            }, everyFrame: () =>
            {
                // Names the match's inner state while in the match, and the top state otherwise.
                IGameState match = MatchState();
                string now = match != null ? match.GetType().Name : PiratefishGame.CurrentState.GetType().Name;
                // Recording starts at GameStateStarting and adds a name only when it differs from
                // the last one, so the list is the order of distinct states passed.
                if (seen.Count > 0 || now == "GameStateStarting")
                    if (seen.Count == 0 || seen[seen.Count - 1] != now)
                        seen.Add(now);
                // The critical-time flag is sampled while fewer than 9 seconds are left, and the
                // OR keeps it once it has been seen.
                if (match is GameStatePlaying && GameSettings.GameTime.TotalSeconds < 9)
                    critical |= GameHost.Field<bool>(SetupTests.Match(), "m_criticalTime");
            });
        }

        [Fact]
        public void GameOverRanksByGoldWithTiesSharingAPlaceAndGivesTheAwards()
        {
            List<AwardList> lists = null;
            Action setUp = WhenPlayingRunDownTheClock(() =>
            {
                GameSettings.PlayerHarbors[0].Treasure.Value = 30;
                GameSettings.PlayerHarbors[1].Treasure.Value = 30;
                GameSettings.PlayerHarbors[2].Treasure.Value = 10;
                // Player 1 hits 3 of 4 shots, player 3 hits 1 of 2 and player 2 none of 2; the
                // check expects best aim in player 1's list and worst aim in player 2's.
                GameStats.Fire(Ship(1), 4);
                for (int i = 0; i < 3; i++)
                    GameStats.ShootHit(Ship(1));
                GameStats.Fire(Ship(2), 2);
                GameStats.Fire(Ship(3), 2);
                GameStats.ShootHit(Ship(3));
                GameStats.StealGold(Ship(2), Ship(1), 10);
                GameStats.KilledOnePlayer(Ship(2));
                GameStats.MineGold(Ship(1), 20);
                GameStats.TakePickup(Ship(2));
                GameStats.TakeDamage(Ship(1), 3);
                GameStats.Heal(Ship(2), 2);
            });
            GameHost.Play(this, 3, SetupTests.ToMatch(3) + "wait 12\n", () =>
            {
                Assert.NotNull(lists);
                // by pad: gold 30, 30, 10 gives places 1, 1 and 3
                Assert.Equal(new[] { 0, 0, 2 }, lists.Select(l => GameHost.Field<int>(l, "m_rankID")));
                Assert.Equal(new[] { 30, 30, 10 }, lists.Select(l => GameHost.Field<int>(l, "m_gold")));
                // best aim 0, worst aim 1, sneaky 2, deadly 3, miner 4, chump 5, hogger 6, target 7, coward 8
                Assert.Equal(new[] { 0, 4, 5, 7 }, GameHost.Field<List<int>>(lists[0], "m_awardList"));
                Assert.Equal(new[] { 1, 2, 3, 6, 8 }, GameHost.Field<List<int>>(lists[1], "m_awardList"));
                // Player 3 earns no award despite its one hit.
                Assert.Empty(GameHost.Field<List<int>>(lists[2], "m_awardList"));
                // Calling the stored DeviceReset delegate, as a device reset would, must dispose
                // the award render target taken beforehand.
                RenderTarget2D awards = GameHost.Field<RenderTarget2D>(lists[0], "m_aquiredAwards");
                GameHost.Field<EventHandler<EventArgs>>(GameSettings.GraphicsDevice, "DeviceReset")(GameSettings.GraphicsDevice, EventArgs.Empty);
                Assert.True(awards.IsDisposed);
            }, everyFrame: () =>
            {
                setUp();
                // The award lists are taken in the first update that shows GameOverState.
                if (lists == null && PiratefishGame.CurrentState is GameOverState)
                    lists = GameHost.Field<List<AwardList>>(PiratefishGame.CurrentState, "m_awardLists");
            });
        }

        [Fact]
        public void PadsAfterTheFirstPlayAndLeaveGameOverWithTheirOwnMarker()
        {
            // pad 1 starts, pads 2 and 3 join, pad 1 leaves: players 1 and 2 are on pads 2 and 3
            string script = SetupTests.ToPlayerSelect(3) + "1 B\n2 A\n3 A\n2 A\nwait 0.5\n2 A\nwait 0.5\n2 A\nwait 1\n" + "wait 12\n3 Back\nwait 1\n";
            string winnerMarker = null;
            // Player 2, on pad 3, gets the only gold, so the winner picture must be pad 3's
            // marker.
            Action setUp = WhenPlayingRunDownTheClock(() => GameSettings.PlayerHarbors[1].Treasure.Value = 10);
            GameHost.Play(this, 3, script, () =>
            {
                Assert.Equal(@"Textures\Player\Player3_marker", winnerMarker);
                // Pad 3's Back on the game-over screen returns to the main menu.
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
            }, everyFrame: () =>
            {
                setUp();
                if (winnerMarker == null && PiratefishGame.CurrentState is GameOverState)
                    winnerMarker = GameHost.Field<Texture2D>(PiratefishGame.CurrentState, "m_winningPlayer").Name;
            });
        }
    }
}
