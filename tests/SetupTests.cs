/*
 * Builds the input scripts that lead from the main menu to player select, level select and a
 * started match; other test classes reuse them. Checks those setup screens and the match they
 * load. The builders chain: ToMatch extends ToLevelSelect, which extends ToPlayerSelect, each
 * adding one more screen's presses. Pad 1 drives the menus once the players have joined. Match
 * reads the state the controller holds for the match.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Piratfisk.States;
using Xunit;

namespace Piratfisk.Tests
{
    public class SetupTests
    {
        /// <summary>Main menu, Play, and pads 2..n join: the players stand on the first free countries.</summary>
        public static string ToPlayerSelect(int pads)
        {
            // Pad 1 presses A on Play and is already in; each later pad joins with its own A. Pads
            // join on the first free country.
            string script = GameHost.ToMainMenu + "1 A\nwait 0.5\n";
            for (int pad = 2; pad <= pads; pad++)
                script += pad + " A\n";
            return script;
        }

        /// <summary>Every player ready, on to the level list.</summary>
        public static string ToLevelSelect(int pads)
        {
            string script = ToPlayerSelect(pads);
            // A second A readies each joined pad, then pad 1's A moves on to the level list.
            for (int pad = 1; pad <= pads; pad++)
                script += pad + " A\n";
            return script + "1 A\nwait 0.5\n";
        }

        /// <summary>Level 1 with the set time's own choices: 3 minutes.</summary>
        public static string ToMatch(int pads)
        {
            // A picks the first level, and A on the time screen starts the match with its
            // defaults.
            return ToLevelSelect(pads) + "1 A\nwait 0.5\n1 A\nwait 1\n";
        }

        internal static GameState Match()
        {
            GameStateController controller = Assert.IsType<GameStateController>(PiratefishGame.CurrentState);
            // The controller keeps the match's current state, playing or paused, in m_gameState.
            return GameHost.Field<GameState>(controller, "m_gameState");
        }

        [Fact]
        public void TwoPlayersPickCountriesAndGoOnAndATrialLockedCountryIsRefused()
        {
            // pad 2 joins on Norway, moves past Denmark and Finland to England (the fifth: locked in trial)
            GameHost.Play(this, 2, ToPlayerSelect(2) + "2 Right\n2 Right\n2 Right\n2 A\n2 Left\n2 A\n1 A\n1 A\nwait 0.5\n", () =>
            {
                // A on England is refused. Left returns to Finland, A readies pad 2, then pad 1
                // readies and moves on.
                Assert.IsType<SelectLevelState>(PiratefishGame.CurrentState);
                Assert.Equal(new[] { true, true, false, false }, GameSettings.ActivePlayers);
                Assert.Equal("Sweden", GameSettings.PlayerCountries[0]);
                Assert.Equal("Finland", GameSettings.PlayerCountries[1]);
            });
        }

        [Fact]
        public void PlayerSelectNeedsTwoReadyPlayersAndSkipsTakenCountries()
        {
            // alone and ready, A does not go on
            GameHost.Play(this, 1, ToPlayerSelect(1) + "1 A\n1 A\nwait 0.5\n", () =>
            {
                Assert.IsType<SelectPlayersState>(PiratefishGame.CurrentState);
            });
            // pad 1 on Sweden, pad 2 on Norway: pad 1 going right skips Norway; pad 2 unready, then leaves
            GameHost.Play(this, 2, ToPlayerSelect(2) + "1 Right\n2 A\n2 B\n2 B\n1 A\n1 A\nwait 0.5\n", () =>
            {
                // Pad 2 left, so pad 1, alone though ready, cannot move on.
                Assert.IsType<SelectPlayersState>(PiratefishGame.CurrentState);
                Assert.Equal(new[] { true, false, false, false }, GameSettings.ActivePlayers);
            });
            // the last player leaving goes back to the menu
            GameHost.Play(this, 1, ToPlayerSelect(1) + "1 B\nwait 0.5\n", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
            });
        }

        [Fact]
        public void LevelSelectListsTheFolderOfThePlayerCountAndRefusesALockedLevel()
        {
            // Three players get the 3 Players folder. Down selects Level2, which is locked, so A
            // leaves the list on screen.
            GameHost.Play(this, 3, ToLevelSelect(3) + "1 Down\n1 A\nwait 0.3\n", () =>
            {
                SelectLevelState levels = Assert.IsType<SelectLevelState>(PiratefishGame.CurrentState);
                Assert.Equal(new[] { "Level1.xml", "Level2.xml" }, GameHost.Field<List<string>>(levels, "m_levelFileList"));
                Assert.Equal(new[] { "Treasure Bay", "Open Sea" }, GameHost.Field<List<string>>(levels, "m_levelNameList"));
                Assert.Equal("No intel available", GameHost.Field<string>(levels, "m_LevelCannons"));
                Assert.True(GameHost.Field<bool>(levels, "m_lockedOption"));
            });
            // Down then Up returns to Level1, which A accepts. Its path joins the folder for the
            // player count.
            GameHost.Play(this, 3, ToLevelSelect(3) + "1 Down\n1 Up\n1 A\nwait 0.5\n", () =>
            {
                Assert.IsType<SetTimeState>(PiratefishGame.CurrentState);
                Assert.Equal(Path.Combine("Levels", "3 Players", "Level1.xml"), GameSettings.NextLevel);
            });
        }

        [Fact]
        public void SetTimeStartsTheMatchWithTheChosenMinutesAndPickupProfile()
        {
            // 3 minutes, left three times wraps 1 to 9; pickups from Medium (2) to High (3)
            GameHost.Play(this, 2, ToLevelSelect(2) + "1 A\nwait 0.5\n1 Left\n1 Left\n1 Left\n1 Down\n1 Right\n1 A\nwait 0.5\n", () =>
            {
                Assert.IsType<GameStateController>(PiratefishGame.CurrentState);
                // Left from 3 goes 2, 1, then wraps to 9: 9 minutes is 540 seconds.
                Assert.Equal(9 * 60f, GameSettings.SetGameTime);
                Assert.Equal(7, Pickups.Spawner.Settings.BaseTime); // the High profile
                Assert.Equal(5, Pickups.Spawner.Settings.RandomTime);
            });
        }

        [Fact]
        public void TheLoadedMatchHasAShipHarbourAndHudForEachPlayer()
        {
            GameHost.Play(this, 2, ToMatch(2), () =>
            {
                GameState match = Match();
                List<GameObject> objects = GameHost.Field<List<GameObject>>(match, "m_objects");
                // Sorting by PlayerID lines ship i up with Ships[i] and harbour i. Its GamePadID
                // equals the same index counted from 0.
                Ship[] ships = objects.OfType<Ship>().OrderBy(s => s.PlayerID).ToArray();
                Assert.Equal(2, ships.Length);
                Assert.Equal(2, objects.OfType<HUDObject>().Count());
                Vector2[] spawns = { new Vector2(260, 200), new Vector2(1020, 520) };
                for (int player = 0; player < 2; player++)
                {
                    Assert.Same(ships[player], GameSettings.Ships[player]);
                    Assert.Equal(player, ships[player].GamePadID);
                    Assert.Same(ships[player], GameSettings.PlayerHarbors[player].Owner);
                    // The spawns are shuffled, so each ship only needs to stand on one of the two
                    // spawn points.
                    Assert.Contains(ships[player].Position, spawns);
                }
                // Only two harbours are filled for two players.
                Assert.Null(GameSettings.PlayerHarbors[2]);
            });
        }

        [Fact]
        public void EachShipStartsNearestItsOwnHarbourWhereverTheShuffleSendsIt()
        {
            // a shuffle of the spawns alone gives the wrong harbour in half the loads: load 25 times
            GameHost.Play(this, 2, ToMatch(2), () =>
            {
                // The same two ships are passed by ref into each rebuild.
                Ship[] ships = { MatchTests.Ship(1), MatchTests.Ship(2) };
                // If each load had an even chance of the wrong harbour, 25 passes in a row by luck
                // would be 1 in 2^25.
                for (int load = 0; load < 25; load++)
                {
                    if (load > 0)
                        LevelBuilderV3.CreateLevel(GameSettings.NextLevel, ref ships);
                    for (int player = 1; player <= 2; player++)
                    {
                        Vector2 spawn = Level.GetSpawn(player);
                        float own = Vector2.Distance(spawn, GameSettings.PlayerHarbors[player - 1].Position);
                        // 2 - player picks the other harbour: index 1 for player 1, index 0 for
                        // player 2.
                        float other = Vector2.Distance(spawn, GameSettings.PlayerHarbors[2 - player].Position);
                        Assert.True(own < other, "Player " + player + " starts at " + spawn + ", nearer another harbour.");
                    }
                }
            });
        }
    }
}
