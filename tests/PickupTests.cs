/*
 * Checks pickups in two-player matches: which frequency profile the spawner follows, and what
 * Health, Money, CargoUpgrade, Speed and Power do to a ship that sails over them. Pickups are
 * placed with Drop at the ship's position from callbacks run through MatchTests' WhenPlaying or
 * EveryPlayingFrame, the latter with a frame count. The timed tests count 45 frames as a second.
 * Results are read from ship fields, GameStats and the objects in the match.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Piratfisk.Pickups;
using Xunit;
using static Piratfisk.Tests.MatchTests;

namespace Piratfisk.Tests
{
    public class PickupTests
    {
        private static bool IsPickup(GameObject o)
        {
            return o is Health || o is Speed || o is Money || o is CargoUpgrade || o is Power;
        }

        /// <summary>Level 1, 3 minutes, the pickup frequency moved by the given presses.</summary>
        private static string ToMatchWithPickups(string presses)
        {
            // After the level is picked, Down moves to the pickup frequency row, where the presses
            // change its default. A then starts the match.
            return SetupTests.ToLevelSelect(2) + "1 A\nwait 0.5\n1 Down\n" + presses + "1 A\nwait 1\n";
        }

        /// <summary>
        /// Adds the pickup straight to the current state with a set draw order, instead of waiting
        /// for the spawner.
        /// </summary>
        private static void Drop(GameObject pickup)
        {
            pickup.DrawOrder = 17;
            PiratefishGame.CurrentState.AddObject(pickup);
        }

        [Fact]
        public void TheSpawnerFollowsTheChosenProfile()
        {
            // the highest frequency spawns within 4 to 6 seconds
            GameHost.Play(this, 2, ToMatchWithPickups("1 Right\n1 Right\n") + "wait 10\n", () =>
            {
                Assert.Contains(MatchTests.Objects(), IsPickup);
            });
            // None spawns none
            GameHost.Play(this, 2, ToMatchWithPickups("1 Left\n1 Left\n") + "wait 10\n", () =>
            {
                Assert.DoesNotContain(MatchTests.Objects(), IsPickup);
            });
        }

        [Fact]
        public void HealthMoneyAndCargoUpgradeApplyWhenSailedOver()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 5\n", () =>
            {
                // Eight hits take the ship from 12 to 4, and the Health pickup's 6 brings it to
                // 10.
                Assert.Equal(10, Ship(1).Health);
                // The hold of 100 grows by the CargoUpgrade's 2500.
                Assert.Equal(2600, Ship(1).Treasure.Capacity);
                Assert.Equal(25, Ship(1).Treasure.Value); // a quarter of the hold as it was
                // All three pickups were taken and none is left in the world.
                Assert.Equal(3, GameStats.GetPlayerStats(1).PickupsCollected);
                Assert.DoesNotContain(MatchTests.Objects(), IsPickup);
            }, everyFrame: WhenPlaying(() =>
            {
                // The ship is moved first so that each drop lands on its new position; the cargo
                // upgrade lies 30 below it.
                for (int i = 0; i < 8; i++)
                    Ship(1).Damage(null);
                Ship(1).Position = new Vector2(300, 420); // out of the cannons' reach
                Drop(new Health(Ship(1).Position, 15, 6));
                Drop(new Money(Ship(1).Position, 15));
                Drop(new CargoUpgrade(Ship(1).Position + new Vector2(0, 30), 15, 2500));
            }));
            // two ships over one pickup in the same collision pass: one of them takes it
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 5\n", () =>
            {
                // Whichever ship takes the money, the two counts add up to 1, so it is never
                // collected twice.
                Assert.Equal(1, GameStats.GetPlayerStats(1).PickupsCollected + GameStats.GetPlayerStats(2).PickupsCollected);
            }, everyFrame: WhenPlaying(() =>
            {
                Ship(1).Position = Ship(2).Position = new Vector2(300, 420);
                Drop(new Money(Ship(1).Position, 15));
            }));
        }

        [Fact]
        public void SpeedAndPowerLastForAWhileThenEnd()
        {
            float speedDuring = 0, speedAfter = 0;
            bool poweredDuring = false, poweredAfter = true;
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 20\n", () =>
            {
                // At 5 s both effects are on. At 16 s, past speed's 10 s and power's 15 s, both
                // are off.
                Assert.Equal(1.5f, speedDuring);
                Assert.True(poweredDuring);
                Assert.Equal(1f, speedAfter);
                Assert.False(poweredAfter);
            }, everyFrame: EveryPlayingFrame(frame =>
            {
                if (frame == 1)
                {
                    Ship(1).Position = new Vector2(300, 420);
                    Drop(new Speed(Ship(1).Position, 15, 1.5f));
                    Drop(new Power(Ship(1).Position, 15, 2500f));
                }
                if (frame == 45 * 5) // 5 s
                {
                    speedDuring = GameHost.Field<float>(Ship(1), "m_speedMultiplier");
                    poweredDuring = GameHost.Field<bool>(Ship(1), "m_poweredUp");
                }
                if (frame == 45 * 16) // speed lasts 10 s, power 15 s
                {
                    speedAfter = GameHost.Field<float>(Ship(1), "m_speedMultiplier");
                    poweredAfter = GameHost.Field<bool>(Ship(1), "m_poweredUp");
                }
            }));
        }

        [Fact]
        public void ASpeedUpStillEndsAfterTheShipSankWhileSpedUp()
        {
            // The first speed starts near frame 1 and ends near frame 450. The second is dropped
            // at frame 90, after the respawn, and runs to about frame 540. Frame 480 falls
            // between, so the multiplier is still 1.5. By 14 s both have ended and the count is
            // back to 0.
            float speedAfterFirst = 0;
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 14\n", () =>
            {
                Assert.Equal(1.5f, speedAfterFirst); // the second still runs when the first ends
                Assert.Equal(1f, GameHost.Field<float>(Ship(1), "m_speedMultiplier"));
                Assert.Equal(0, GameHost.Field<int>(Ship(1), "m_speedCountRef"));
            }, everyFrame: EveryPlayingFrame(frame =>
            {
                if (frame == 1)
                {
                    Ship(1).Position = new Vector2(300, 420);
                    Drop(new Speed(Ship(1).Position, 15, 1.5f));
                }
                // Twelve hits sink the ship while it is still sped up.
                if (frame == 10)
                    for (int i = 0; i < 12; i++)
                        Ship(1).Damage(null);
                if (frame == 90) // respawned: sail over a second one
                    Drop(new Speed(Ship(1).Position, 15, 1.5f));
                if (frame == 45 * 10 + 30)
                    speedAfterFirst = GameHost.Field<float>(Ship(1), "m_speedMultiplier");
            }));
        }
    }
}
