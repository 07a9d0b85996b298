/*
 * Tests the running match through GameHost and provides helpers that the game-over tests share.
 * MatchState, Objects and the private-field reads look into the live game. WhenPlaying and
 * EveryPlayingFrame wrap actions for the everyFrame hook, so ships can be placed, damaged or
 * loaded at the start of play. Each test then plays a pad script and checks positions, health,
 * stats and particles once the script has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Piratfisk.States;
using Xunit;

namespace Piratfisk.Tests
{
    public class MatchTests
    {
        /// <summary>The match's inner state (starting, playing, paused, ending), or null outside the match.</summary>
        internal static IGameState MatchState()
        {
            GameStateController controller = PiratefishGame.CurrentState as GameStateController;
            // Outside a GameStateController, such as on a menu or the game-over screen, there is
            // no inner state and null comes back.
            return controller == null ? null : GameHost.Field<IGameState>(controller, "m_state");
        }

        /// <summary>Runs action once, in the first update of the playing match.</summary>
        internal static Action WhenPlaying(Action action)
        {
            // Each returned closure keeps its own flag, so each hook fires once, and separate
            // calls do not share it.
            bool done = false;
            return () =>
            {
                if (!done && MatchState() is GameStatePlaying)
                {
                    done = true;
                    action();
                }
            };
        }

        /// <summary>Runs action in every update of the playing match, with that update's number from 1.</summary>
        internal static Action EveryPlayingFrame(Action<int> action)
        {
            // Only playing updates are counted, so frame 1 is the first update of play, after the
            // countdown's updates.
            int frames = 0;
            return () =>
            {
                if (MatchState() is GameStatePlaying)
                    action(++frames);
            };
        }

        internal static List<GameObject> Objects()
        {
            return GameHost.Field<List<GameObject>>(SetupTests.Match(), "m_objects");
        }

        internal static Ship Ship(int player)
        {
            // Players are numbered from 1, the Ships array from 0.
            return GameSettings.Ships[player - 1];
        }

        /// <summary>A point in the player's harbour ring (radius 90), 75 from its centre towards the middle of the bay.</summary>
        internal static Vector2 InHarbour(int player)
        {
            Vector2 centre = GameSettings.PlayerHarbors[player - 1].Position;
            // A harbour left of x 640 gets the point to its right and any other to its left: a
            // centre at x 100 gives x 175.
            return centre + new Vector2(centre.X < 640 ? 75 : -75, 0);
        }

        /// <summary>
        /// After ToMatch, four seconds take the countdown through to play, which the first test
        /// checks.
        /// </summary>
        private const string Playing = "wait 4\n";

        [Fact]
        public void CountdownRunsPlayerByPlayerThenStartsTheMusicAndTheClock()
        {
            List<int> countdown = new List<int>();
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing, () =>
            {
                Assert.IsType<GameStatePlaying>(MatchState());
                // the text, player 1, player 2, then "Go"
                Assert.Equal(new[] { 0, 1, 2, -1 }, countdown);
                Assert.Equal("Ingame_Loop", GameHost.Field<string>(AudioManager.Instance(), "m_currentMusicName"));
                Assert.True(AudioManager.Instance().IsMusicPlaying);
                Assert.InRange(GameSettings.GameTime.TotalSeconds, 150, 179.9);
            }, everyFrame: () =>
            {
                GameStateStarting starting = MatchState() as GameStateStarting;
                if (starting == null)
                    return;
                // -1 stands for the final "Go" step; otherwise the value is the player index being
                // counted.
                int current = GameHost.Field<bool>(starting, "m_starting") ? -1 : GameHost.Field<int>(starting, "m_current");
                if (countdown.Count == 0 || countdown[countdown.Count - 1] != current)
                    countdown.Add(current);
            });
        }

        [Fact]
        public void TheStickSteersAndDrivesOnlyItsOwnShip()
        {
            Vector2 start1 = Vector2.Zero, start2 = Vector2.Zero;
            // Pad 1 holds the stick fully up for one second.
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 stick 0 1 1\n", () =>
            {
                // Up on screen is falling Y: from 400 the ship must have gone at least 60 and face
                // -π/2, while ship 2 stays where it was.
                Assert.InRange(Ship(1).Position.Y, 0, start1.Y - 60);
                Assert.Equal(-MathHelper.PiOver2, Ship(1).Angle, 0.01f);
                Assert.Equal(start2, Ship(2).Position);
                // the wake's line (60 long, 10 particles) is covered to its end: 6 apart
                LineEmitter wake = (LineEmitter)GameHost.Field<ParticleSystem>(Ship(1), "m_waves").GetEmitter(0);
                List<Particle> particles = GameHost.Field<List<Particle>>(wake, "m_particles");
                int first = particles.Count;
                wake.SpawnLineParticle();
                // The tenth particle of the new batch lies 9 gaps of 6 from the first, so the
                // distance is 54.
                Assert.Equal(54f, Vector2.Distance(GameHost.Field<Vector2>(particles[first], "m_position"), GameHost.Field<Vector2>(particles[first + 9], "m_position")), 0.01f);
            }, everyFrame: WhenPlaying(() =>
            {
                Ship(1).Position = start1 = new Vector2(400, 400);
                start2 = Ship(2).Position;
            }));
        }

        [Fact]
        public void ShipsDoNotSailIntoSolidLand()
        {
            // from above the gold island (centre 640, 360; solid radius 50), straight down at it
            float closest = float.MaxValue;
            // Starting 200 above the island centre, the stick is held straight down for 3 seconds,
            // yet the closest approach must stay between the solid radius of 50 and 80.
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 stick 0 -1 3\n", () =>
            {
                Assert.InRange(closest, 50, 80);
            }, everyFrame: EveryPlayingFrame(frame =>
            {
                if (frame == 1)
                    Ship(1).Position = new Vector2(640, 160);
                closest = Math.Min(closest, Vector2.Distance(Ship(1).Position, new Vector2(640, 360)));
            }));
        }

        [Fact]
        public void ABroadsideHitsAShipAlongsideAndTheOtherBallLandsOnWater()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "1 A\nwait 5\n", () =>
            {
                // One broadside fires two balls, one up and one down; a single hit takes ship 2
                // from 12 to 11, and after five seconds no ball remains.
                Assert.Equal(11, Ship(2).Health);
                Assert.Equal(2, GameStats.GetPlayerStats(1).ShootsFired);
                Assert.Equal(1, GameStats.GetPlayerStats(1).ShootsHit);
                Assert.Empty(Objects().OfType<CannonBall>());
            }, everyFrame: WhenPlaying(() =>
            {
                // both face along the x axis from their spawns: the broadsides go up and down
                Ship(1).Position = new Vector2(200, 420); // out of the defence cannons' reach
                Ship(2).Position = new Vector2(200, 540);
            }));
        }

        [Fact]
        public void ASunkShipDropsHalfItsCargoAndRespawnsWithFullHealth()
        {
            int healthWhenSunk = -1, healthWhenRespawned = -1;
            Vector2 respawnedAt = Vector2.Zero;
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "wait 3\n", () =>
            {
                Assert.Equal(0, healthWhenSunk);
                Assert.Equal(12, healthWhenRespawned);
                Assert.Equal(Level.GetSpawn(2), respawnedAt);
                Assert.Equal(0, Ship(2).Treasure.Value);
                Cargo cargo = Assert.Single(Objects().OfType<Cargo>());
                Assert.Equal(5, GameHost.Field<Treasure>(cargo, "m_treasure").Value);
                Assert.Equal(1, GameStats.GetPlayerStats(1).Kills);
            }, everyFrame: EveryPlayingFrame(frame =>
            {
                if (frame == 1)
                {
                    // With 11 treasure, twelve Damage calls from ship 1 take it from full health
                    // to 0; the check expects half of 11 (5 under integer division) in one Cargo,
                    // an empty hold and the kill for player 1.
                    Ship(2).Treasure.Value = 11;
                    Ship(2).Position = new Vector2(640, 600);
                    for (int i = 0; i < 12; i++)
                        Ship(2).Damage(Ship(1));
                    healthWhenSunk = Ship(2).Health;
                }
                else if (healthWhenRespawned < 0 && Ship(2).Health > 0)
                {
                    // the defence cannons may fire at it from then on
                    healthWhenRespawned = Ship(2).Health;
                    respawnedAt = Ship(2).Position;
                }
            }));
        }

        [Fact]
        public void OwnHarbourHealsADamagedShip()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Playing + "wait 3\n", () =>
            {
                Assert.Equal(12, Ship(1).Health);
                Assert.Equal(3, GameStats.GetPlayerStats(1).TotalHealed);
            }, everyFrame: WhenPlaying(() =>
            {
                // Three null-attacker hits, then a move into the harbour ring: three seconds there
                // must restore all 12 health and count 3 healed for player 1.
                for (int i = 0; i < 3; i++)
                    Ship(1).Damage(null);
                Ship(1).Position = InHarbour(1);
            }));
        }
    }
}
