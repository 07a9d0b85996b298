/*
 * Checks how gold moves between the deposit island, the ships and the harbours. Gold moves on
 * trigger presses, after the callbacks have set positions and amounts. The deposit is reached
 * through LevelBuilderV3's private s_links map under "gold". By the asserted amounts, loading and
 * stealing move 5 per action and unloading 10, capped by what is left or by free room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static Piratfisk.Tests.MatchTests;

namespace Piratfisk.Tests
{
    public class TreasureTests
    {
        // pull the triggers in turn: each change is one action
        private const string Pull4 = "wait 4\n1 LT\n1 RT\n1 LT\n1 RT\nwait 0.5\n";

        /// <summary>
        /// Looks up the object the level linked as "gold" and casts it to TreasureIsland; the cast
        /// throws if the object is of another type.
        /// </summary>
        private static TreasureIsland Deposit()
        {
            return (TreasureIsland)GameHost.StaticField<Dictionary<string, GameObject>>(typeof(LevelBuilderV3), "s_links")["gold"];
        }

        [Fact]
        public void LoadingAtTheDepositTakesItsGoldAndShowsWhatIsLeft()
        {
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + Pull4, () =>
            {
                // Four actions at 5 take 20 of the 40 set, and 20 stays in the deposit.
                Assert.Equal(20, Ship(1).Treasure.Value);
                Assert.Equal(20, Deposit().Treasure.Value);
                AnimatedObject island = MatchTests.Objects().OfType<AnimatedObject>().Single(o => o.Name == "gold");
                Assert.Equal(2, island.Animation.CurrentFrame); // 20 of 120 left: three quarters of the way
                Assert.Equal(20, GameStats.GetPlayerStats(1).MinedGold);
                Assert.NotEmpty(MatchTests.Objects().OfType<Effects.TransferLoot>());
            }, everyFrame: WhenPlaying(() =>
            {
                Deposit().Treasure.Value = 40; // of 120 (40 a minute, 3 minutes)
                Ship(1).Position = new Vector2(640, 250);
            }));
        }

        [Fact]
        public void StealingUnloadingAndAFullHoldMoveTheRightAmounts()
        {
            // steal from the other harbour: 5 an action
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 4\n1 LT\n1 RT\nwait 0.5\n", () =>
            {
                // Two actions at 5 take 10 of the harbour's 50. This counts as stolen gold for
                // player 1 and as gold lost from base for player 2.
                Assert.Equal(10, Ship(1).Treasure.Value);
                Assert.Equal(40, GameSettings.PlayerHarbors[1].Treasure.Value);
                Assert.Equal(10, GameStats.GetPlayerStats(1).StolenGold);
                Assert.Equal(10, GameStats.GetPlayerStats(2).GoldStolenFromBase);
            }, everyFrame: WhenPlaying(() =>
            {
                GameSettings.PlayerHarbors[1].Treasure.Value = 50;
                Ship(1).Position = InHarbour(2);
            }));
            // unload in the own harbour: 10 an action, then the rest
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 4\n1 LT\n1 RT\n1 LT\nwait 0.5\n", () =>
            {
                // Actions of 10 leave 15 and then 5, and the third unloads the last 5, so all 25
                // reach harbour 1.
                Assert.Equal(0, Ship(1).Treasure.Value);
                Assert.Equal(25, GameSettings.PlayerHarbors[0].Treasure.Value);
            }, everyFrame: WhenPlaying(() =>
            {
                Ship(1).Treasure.Value = 25;
                Ship(1).Position = InHarbour(1);
            }));
            // a hold with room for 2 takes 2, and says it is full
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 4\n1 LT\nwait 0.5\n", () =>
            {
                // A hold of 100 with 98 aboard takes 2. The deposit's 120 drops to 118, and "Cargo
                // full!" appears as a FloatingText.
                Assert.Equal(100, Ship(1).Treasure.Value);
                Assert.Equal(118, Deposit().Treasure.Value);
                Assert.Contains(MatchTests.Objects().OfType<FloatingText>(), text => GameHost.Field<string>(text, "m_text") == "Cargo full!");
            }, everyFrame: WhenPlaying(() =>
            {
                Ship(1).Treasure.Value = 98;
                Ship(1).Position = new Vector2(640, 250);
            }));
        }

        [Fact]
        public void NoCapacityLeavesRoomAndALoweredCapacityCutsTheValue()
        {
            // A capacity of 0 still reports free space. Lowering a capacity of 100 to 60 cuts a
            // held 80 down to 60.
            Assert.True(new Treasure(50, 0).FreeSpace > 0);
            Treasure treasure = new Treasure(80, 100);
            treasure.Capacity = 60;
            Assert.Equal(60, treasure.Value);
        }

        [Fact]
        public void LeavingOneCircleOfAnIslandKeepsTheShipInItsOtherCircle()
        {
            // the deposit has a ring of 110 round 640, 360 and one of 60 round 640, 450
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 5\n1 LT\n1 RT\nwait 0.5\n", () =>
            {
                // The point 640, 500 lies 140 from the first centre, outside its 110, but 50 from
                // the second, inside its 60. Both actions therefore still load 5 each.
                Assert.Equal(10, Ship(1).Treasure.Value);
            }, everyFrame: EveryPlayingFrame(frame =>
            {
                if (frame == 1)
                    Ship(1).Position = new Vector2(640, 470); // in both
                if (frame == 20)
                    Ship(1).Position = new Vector2(640, 500); // out of the first, in the second
            }));
        }
    }
}
