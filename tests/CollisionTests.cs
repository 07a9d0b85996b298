/*
 * Checks the quad tree's collision pass and how a collision object keeps its tree nodes as it
 * moves. Hits builds a tree over the match's world area, adds two radius-20 circles with a
 * counting trigger each, runs one collision test and returns how many triggers fired, so a
 * colliding pair gives 2 and a missed one 0.
 */
using Microsoft.Xna.Framework;
using Piratfisk;
using Xunit;

namespace Piratfisk.Tests
{
    public class CollisionTests
    {
        private static int Hits(CollisionObject.CollisionGroup groupA, Vector2 posA, CollisionObject.CollisionGroup groupB, Vector2 posB)
        {
            // The match's world area (GameState.OnPush)
            QuadTree.QuadTree tree = new QuadTree.QuadTree(new Rectangle(-10, -10, 1300, 740));
            CollisionObject a = new CollisionObject(posA, 20, groupA);
            CollisionObject b = new CollisionObject(posB, 20, groupB);
            a.Solid = false;
            b.Solid = false;
            int hits = 0;
            Trigger triggerA = new Trigger();
            Trigger triggerB = new Trigger();
            // Each trigger adds one for its own object, which is why one colliding pair counts
            // twice.
            triggerA.OnTrigger += delegate { hits++; };
            triggerB.OnTrigger += delegate { hits++; };
            tree.AddObject(a, triggerA);
            tree.AddObject(b, triggerB);
            tree.RunCollisionTest();
            return hits;
        }

        [Fact]
        public void OverlappingCirclesOfCollidingGroupsTrigger()
        {
            // Centres 20 apart with radius 20 each overlap, and the tests expect SHIP with SHIP
            // and SHIP with CARGO to collide.
            Assert.Equal(2, Hits(CollisionObject.CollisionGroup.SHIP, new Vector2(100, 100), CollisionObject.CollisionGroup.SHIP, new Vector2(120, 100)));
            Assert.Equal(2, Hits(CollisionObject.CollisionGroup.SHIP, new Vector2(100, 100), CollisionObject.CollisionGroup.CARGO, new Vector2(120, 100)));
        }

        [Fact]
        public void CirclesApartOrOfTheSameGroupDoNotTrigger()
        {
            // At 50 apart the circles no longer overlap, and two CARGO objects are expected not to
            // collide even when they overlap.
            Assert.Equal(0, Hits(CollisionObject.CollisionGroup.SHIP, new Vector2(100, 100), CollisionObject.CollisionGroup.SHIP, new Vector2(150, 100)));
            Assert.Equal(0, Hits(CollisionObject.CollisionGroup.CARGO, new Vector2(100, 100), CollisionObject.CollisionGroup.CARGO, new Vector2(120, 100)));
        }

        [Fact]
        public void AnObjectMovingInsideOneLeafIsListedThereOnceAndOneOutsideTheTreeMovesFreely()
        {
            QuadTree.QuadTree tree = new QuadTree.QuadTree(new Rectangle(-10, -10, 1300, 740));
            CollisionObject ship = new CollisionObject(new Vector2(100, 100), 20, CollisionObject.CollisionGroup.SHIP);
            tree.AddObject(ship, new Trigger());
            // Steps of 10 and then 20 stay inside one leaf, so the ship is expected to be listed
            // in exactly one node after each.
            ship.Position = new Vector2(110, 100);
            Assert.Single(ship.ActiveNodes);
            ship.Position = new Vector2(120, 100);
            Assert.Single(ship.ActiveNodes);

            // This object is never added to a tree, yet setting its position and radius must still
            // work and keep the new position.
            CollisionObject loose = new CollisionObject(new Vector2(100, 100), 20, CollisionObject.CollisionGroup.CANNON_BALL);
            loose.Position = new Vector2(110, 100);
            loose.Radius = 10;
            Assert.Equal(new Vector2(110, 100), loose.Position);
        }
    }
}
