/*
 * Checks the level's moving parts in started matches. Defence cannons aim and fire through their
 * trackers, ClosestTracker and LeaderTracker choose targets, and birds and a cloud move. TrackerAt
 * finds a tracker by the exact position of the cannon it drives, read from its private m_cannon
 * field. Ships and harbour treasure are placed in callbacks so that each choice has one right
 * answer.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Piratfisk.Birds;
using Piratfisk.DefenceCannons;
using Piratfisk.Effects;
using Xunit;
using static Piratfisk.Tests.MatchTests;

namespace Piratfisk.Tests
{
    public class WorldTests
    {
        private static T TrackerAt<T>(float x, float y) where T : Tracker
        {
            // Single throws unless exactly one tracker of the type sits at that cannon position.
            return MatchTests.Objects().OfType<T>().Single(t => GameHost.Field<DefenceCannon>(t, "m_cannon").Position == new Vector2(x, y));
        }

        [Fact]
        public void ACannonTurnsToAShipInRangeFiresAndItsBallsDamageIt()
        {
            // the neutral 360 degree cannon at 640, 90 (range 300); ship 2 far away
            DefenceCannon cannon = null;
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 10\n", () =>
            {
                // Ship 1 has been hit but not sunk, so its health is below 12. Ship 2, out of
                // range, keeps all 12.
                Assert.InRange(Ship(1).Health, 1, 11);
                Assert.Equal(12, Ship(2).Health);
                // The ship is 210 straight below the cannon, and with y growing down the screen
                // that angle is PiOver2, within 0.2.
                Assert.Equal(MathHelper.PiOver2, cannon.CurrentAngle, 0.2f); // straight down at the ship
            }, everyFrame: WhenPlaying(() =>
            {
                Ship(1).Position = new Vector2(640, 300);
                Ship(2).Position = new Vector2(1100, 420);
                cannon = GameHost.Field<DefenceCannon>(TrackerAt<ClosestTracker>(640, 90), "m_cannon");
            }));
        }

        [Fact]
        public void TrackersChooseTheClosestOrTheRichestShipInRangeButNeverTheOwner()
        {
            GameHost.Play(this, 3, SetupTests.ToMatch(3) + "wait 4\n", () =>
            {
                ClosestTracker closest = TrackerAt<ClosestTracker>(640, 90);
                Ship(1).Position = new Vector2(640, 250);
                Ship(2).Position = new Vector2(700, 300);
                Ship(3).Position = new Vector2(1100, 420); // out of range
                // Ship 1 is 160 away and ship 2 about 218. Ship 3 is about 566 away, past the
                // range of 300.
                Assert.Same(Ship(1), closest.SelectTarget());
                Ship(1).Position = new Vector2(800, 330);
                // At 800, 330, ship 1 is about 288 away, so ship 2 is now nearer.
                Assert.Same(Ship(2), closest.SelectTarget());

                // the owned cannon at 260, 60 (range 280) goes for the richest, never for its owner
                LeaderTracker leader = TrackerAt<LeaderTracker>(260, 60);
                int owner = GameHost.Field<DefenceCannon>(leader, "m_cannon").Owner.PlayerID;
                // Cycles the other two IDs: owner 2 gives poorer 3 and richer 1, and owner 3 gives
                // 1 and 2.
                int poorer = owner % 3 + 1, richer = poorer % 3 + 1;
                Ship(1).Position = new Vector2(300, 150);
                Ship(2).Position = new Vector2(380, 120);
                Ship(3).Position = new Vector2(320, 250);
                // All three ships stand within about 200 of the cannon. The owner's harbour has
                // the most at 50, but the owner is never chosen.
                GameSettings.PlayerHarbors[owner - 1].Treasure.Value = 50;
                GameSettings.PlayerHarbors[poorer - 1].Treasure.Value = 10;
                GameSettings.PlayerHarbors[richer - 1].Treasure.Value = 20;
                Assert.Same(Ship(richer), leader.SelectTarget());
                GameSettings.PlayerHarbors[poorer - 1].Treasure.Value = 30;
                Assert.Same(Ship(poorer), leader.SelectTarget());
                // With only the owner left in range, there is no target.
                Ship(poorer).Position = Ship(richer).Position = new Vector2(1100, 420);
                Assert.Null(leader.SelectTarget());
            });
        }

        [Fact]
        public void BirdsFlapOnTheirOwnAndFollowTheirLeadersAndCloudsDrift()
        {
            float cloudTime = 0;
            GameHost.Play(this, 2, SetupTests.ToMatch(2) + "wait 6\n", () =>
            {
                List<Bird> birds = MatchTests.Objects().OfType<Bird>().ToList();
                Assert.Equal(6, birds.Count); // two eagles, three seagulls, one bat
                List<Animation> animations = birds.SelectMany(b => new[] { GameHost.Field<Animation>(b, "m_flapAnimation"), GameHost.Field<Animation>(b, "m_idleAnimation") }).ToList();
                // No two birds share a flap or idle Animation, so each bird flaps on its own.
                Assert.Equal(animations.Count, animations.Distinct().Count());
                // the eagles follow the richest player's ship, the seagulls their leader
                foreach (LeaderBird eagle in birds.OfType<LeaderBird>())
                    Assert.Equal(Ship(2).Position, eagle.Target);
                // A gull's target may lag by one update of its leader, so it need only lie within
                // 5 of the leader.
                foreach (Seagull gull in birds.OfType<Seagull>())
                {
                    Bird leader = GameHost.Field<Bird>(gull, "m_packLeader");
                    if (leader != null)
                        Assert.InRange(Vector2.Distance(leader.Position, gull.Target), 0, 5); // as of the leader's last update
                }
                Cloud cloud = Assert.Single(MatchTests.Objects().OfType<Cloud>());
                // The cloud's clock has moved on by about the six seconds waited since cloudTime
                // was read.
                Assert.InRange(GameHost.Field<float>(cloud, "m_time") - cloudTime, 3, 7);
            }, everyFrame: WhenPlaying(() =>
            {
                // Harbour 2 is set to 40 so that the eagles follow ship 2.
                GameSettings.PlayerHarbors[1].Treasure.Value = 40;
                cloudTime = GameHost.Field<float>(MatchTests.Objects().OfType<Cloud>().Single(), "m_time");
            }));
        }
    }
}
