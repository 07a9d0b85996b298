/*
 * Acts as a harbor with its own treasure. Its owner unloads gold into it and heals while inside,
 * and any other ship steals from it. Position comes from the first collision area, so Area must
 * get an entry before Position is read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class HarborIsland : IslandStrategy
    {
        Treasure mTreasure;
        Ship mOwner;

        public Treasure Treasure { get { return mTreasure; } }
        public Ship Owner { get { return mOwner; } }

        List<CollisionObject> mAreas = new List<CollisionObject>();

        public HarborIsland(Ship owner)
        {
            mOwner = owner;
            mTreasure = new Treasure(0, -1);
        }

        public Vector2 Position
        {
            get { return mAreas[0].Position; }
        }


        public void DoAction(Ship ship)
        {
            //If inside own harbor, unload the treasure
            if (mOwner == ship)
            {
                // Unloads UnloadSpeed per call while the ship holds at least that much; otherwise
                // the remainder is emptied into the harbor.
                if (ship.Treasure.Value >= ship.UnloadSpeed)
                {
                    mTreasure.Value += ship.UnloadSpeed;
                    ship.Treasure.Value -= ship.UnloadSpeed;
                }
                else
                    mTreasure.Value += ship.Treasure.Empty();
            }
            //If inside opponent harbor, steal the gold or as much as available or as much as possible
            else
            {
                int stealAmount;

                // The stolen amount is the smallest of the steal speed, the harbor's gold and the
                // ship's free space. For example, speed 10, harbor 6 and free space 4 steal 4.
                if (mTreasure.Value >= ship.HarborIslandStealSpeed)
                    stealAmount = ship.HarborIslandStealSpeed;
                else
                    stealAmount = mTreasure.Value;

                if (ship.Treasure.FreeSpace < stealAmount)
                    stealAmount = ship.Treasure.FreeSpace;

                ship.Treasure.Value += stealAmount;
                mTreasure.Value -= stealAmount;
                GameStats.StealGold(ship, mOwner, stealAmount);
            }
        }

        public void InArea(Ship ship, float deltaTime)
        {
            //Heal if inside own harbor
            if (mOwner == ship)
            {
                // Healing scales with elapsed time.
                ship.HealthCharge += ship.HealSpeed * deltaTime;
            }
        }

        public List<CollisionObject> Area { get { return mAreas; } }
    }
}
