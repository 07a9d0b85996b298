/*
 * Spawns a random pickup at a free spot after a random delay, then draws a new delay.
 * SpawnSettings gives the delay in seconds as a base plus a random extra below RandomTime.
 * UseProfile replaces the shared static settings, and a Spawner reads them when built and after
 * each spawn. Spawn retries random points until a test circle overlaps nothing in the quad tree,
 * then picks one of five pickup kinds with equal chance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Pickups
{
    // Should spawn a pickup for once every X seconds, on timer.
    class Spawner : GameObject
    {
        /// <summary>
        /// Shared by every spawner and by SpawnSettings.BuildTime.
        /// </summary>
        internal static Random m_random = new Random();

        public enum SpawnProfile
        { 
            None,
            Low,
            Medium,
            High,
            Ultra
        }

        public class SpawnSettings
        {
            public int BaseTime;
            public int RandomTime;

            public SpawnSettings()
                : this(15, 7)
            { }

            public SpawnSettings(int baseTime, int randomTime)
            {
                BaseTime = baseTime;
                RandomTime = randomTime;
            }

            public int BuildTime() 
            { 
                // Next(n) returns 0 to n-1, so the defaults (15, 7) give 15 to 21 seconds; a
                // RandomTime of 0 adds nothing.
                return BaseTime + Spawner.m_random.Next(RandomTime);
            }
        }
        public static SpawnSettings Settings = new SpawnSettings();

        /// <summary>
        /// Replaces the shared settings. None uses int.MaxValue seconds, so its timer effectively
        /// never fires.
        /// </summary>
        public static void UseProfile(SpawnProfile profile)
        {
            switch (profile)
            { 
                case SpawnProfile.None:
                    Settings = new SpawnSettings(int.MaxValue, 0);
                    break;
                case SpawnProfile.Low:
                    Settings = new SpawnSettings(15, 15);
                    break;
                case SpawnProfile.Medium:
                    Settings = new SpawnSettings(8, 15);
                    break;
                case SpawnProfile.High:
                    Settings = new SpawnSettings(7, 5);
                    break;
                case SpawnProfile.Ultra:
                    Settings = new SpawnSettings(4, 3);
                    break;
            }
        }

        private float m_time;
        private float m_threshold;

        public Spawner()
        {
            // The first delay comes from the settings in force at construction, so a later
            // UseProfile takes effect only after the next spawn.
            m_threshold = GetThreshold();
        }

        private float GetThreshold()
        {
            return Settings.BuildTime();
        }

        public override void Update(float deltaTime)
        {
            m_time += deltaTime;
            // The timer restarts at zero, dropping any time past the threshold.
            if (m_time >= m_threshold)
            {
                m_time = 0;
                Spawn();
            }
            base.Update(deltaTime);
        }

        private void Spawn()
        {
            // Get free xy
            Vector2 pos;
            float radius = 15f;
            CollisionObject temp_obj;
            // Draws centres until a radius-15 circle there overlaps no object of any group in the
            // quad tree.
            do
            {
                pos = RandomVector(120f, 120f, 1060f, 600f);
                temp_obj = new CollisionObject(pos, radius, CollisionObject.CollisionGroup.POWERUP);
            } while (GameSettings.QuadTree.TestCollision(temp_obj, (uint)CollisionObject.CollisionGroup.ALL));

            // The next delay is drawn here, at spawn time, from the current shared settings.
            m_threshold = GetThreshold();
            GameObject go = null;

            // Next(5) yields 0 to 4, one value per case, so go is always set.
            int rand = m_random.Next(5);
            switch (rand)
            { 
                case 0: // Health
                    go = new Health(pos, radius, 6);
                    break;
                case 1:
                    go = new Speed(pos, radius, 1.5f);
                    break;
                case 2:
                    go = new Money(pos, radius);
                    break;
                case 3:
                    go = new CargoUpgrade(pos, radius, 2500);
                    break;
                case 4:
                    go = new Power(pos, radius, 2500.0f);
                    break;
            }

            go.DrawOrder = 17;
            AudioManager.Instance().PlaySound("Pickup_Emerge");
            PiratefishGame.CurrentState.AddObject(go);
        }

        private Vector2 RandomVector(float x1, float y1, float x2, float y2)
        {
            // Uniform in [x1, x2) by [y1, y2). For example, NextDouble 0.5 gives (590, 360) for
            // the area Spawn uses.
            float x = (float)m_random.NextDouble() * (x2 - x1) + x1;
            float y = (float)m_random.NextDouble() * (y2 - y1) + y1;
            return new Vector2(x, y);
        }
    }
}
