/*
 * Island behaviour that lets ships take gold from it. DoAction moves gold from the island into the
 * ship, limited by the ship's steal speed, the gold left on the island and the ship's free space.
 * When the island's value is negative it instead gives the ship steal-speed gold without reducing
 * the island. Linking an AnimatedObject places the glitter particle system at the animation's
 * centre and adds it to the current state. The animation frame then tracks how much gold has been
 * taken, each new frame spawns a timed puff effect, and reaching the last frame finishes the
 * glitter.
 */
namespace Piratfisk
{
    class TreasureIsland : GameObject, IslandStrategy
    {
        private Treasure m_treasure;
        private AnimatedObject m_animation;
        private ParticleSystem m_goldGlitter;
        /// <summary>
        /// Frame for which the last puff was spawned; it starts at 0, so frame 0 never triggers a
        /// puff.
        /// </summary>
        private int m_oldFrame;

        public Treasure Treasure { get { return m_treasure; } }
        public override GameObject LinkedObject
        {
            get
            {
                return base.LinkedObject;
            }
            set
            {
                base.LinkedObject = value;

                // Only an AnimatedObject link gets the glitter and frame tracking; other links
                // just pass through to the base.
                if (value is AnimatedObject)
                {
                    m_animation = value as AnimatedObject;
                    m_goldGlitter.Position = m_animation.Position + new Microsoft.Xna.Framework.Vector2(m_animation.Animation.Width / 2, m_animation.Animation.Height / 2);
                    m_goldGlitter.Restart();
                    PiratefishGame.CurrentState.AddObject(m_goldGlitter);
                }
            }
        }

        public TreasureIsland(int value)
        {
            m_treasure = new Treasure(value, value);
            m_goldGlitter = ParticleFactory.Instance().CreateParticleSystem("IslandGlitter");
            m_goldGlitter.DrawOrder = 43;
            // The glitter stays stopped until an animation is linked and Restart is called.
            m_goldGlitter.Stop();
        }

        public Microsoft.Xna.Framework.Vector2 Position
        {
            get
            {
                return m_animation.Position + new Microsoft.Xna.Framework.Vector2(m_animation.Animation.Width / 2, m_animation.Animation.Height / 2);
            }
        }


        #region IslandStrategy Members
        
        public void DoAction(Ship ship)
        {
            // A negative island value works as an endless source: the ship gains steal-speed gold
            // and the ship's free space is not checked.
            if (m_treasure.Value < 0)
            {
                ship.Treasure.Value += ship.TreasureIslandStealSpeed;
                GameStats.MineGold(ship, ship.TreasureIslandStealSpeed);
            }
            else
            {
                int goldTransfer;

                // For example, with 30 gold on the island, a steal speed of 50 and 20 free space
                // on the ship, the transfer is first 30, then cut to 20, leaving the island with
                // 10.
                if (m_treasure.Value >= ship.TreasureIslandStealSpeed)
                {
                    goldTransfer = ship.TreasureIslandStealSpeed;
                }
                else
                {
                    goldTransfer = m_treasure.Value;
                }

                if (ship.Treasure.FreeSpace < goldTransfer)
                    goldTransfer = ship.Treasure.FreeSpace;

                ship.Treasure.Value += goldTransfer;
                m_treasure.Value -= goldTransfer;
                GameStats.MineGold(ship, goldTransfer);
            }

            // The animation is updated before the effects, so CreateEffects sees any frame change
            // caused by this transfer.
            UpdateAnimation();
            CreateEffects();
        }

        private void CreateEffects()
        {
            if (m_animation != null && m_animation.Animation.CurrentFrame != m_oldFrame)
            {
                m_oldFrame = m_animation.Animation.CurrentFrame;
                ParticleSystem emitterGold = ParticleFactory.Instance().CreateParticleSystem("TreasurePoff");
                emitterGold.Position = m_animation.Position + new Microsoft.Xna.Framework.Vector2(m_animation.Animation.Width / 2, m_animation.Animation.Height / 2);
                emitterGold.DrawOrder = m_animation.DrawOrder + 1;
                TimedParticleObject particle = new TimedParticleObject(emitterGold, 10.0f);
                particle.DrawOrder = emitterGold.DrawOrder;
                emitterGold.Restart();
                PiratefishGame.CurrentState.AddObject(particle);

                // A puff that lands on the last frame also winds the glitter down.
                if (m_animation.Animation.CurrentFrame == m_animation.Animation.TotalFrames - 1)
                    m_goldGlitter.Finishup();
            }
        }

        private void UpdateAnimation()
        {
            // Skips negative values and zero capacity; the zero check avoids dividing by zero
            // below.
            if (m_animation != null && m_treasure.Value >= 0 && m_treasure.Capacity > 0)
            {
                float currentValue = (float)m_treasure.Value / m_treasure.Capacity;
                // Frames advance as the gold runs out. For example, with 5 frames, capacity 100
                // and 30 left, 4 * (1 - 0.3) = 2.8 truncates to frame 2, and an empty island shows
                // the last frame.
                int currentFrame = (int)((m_animation.Animation.TotalFrames - 1) * (1.0f - currentValue));
                m_animation.Animation.CurrentFrame = currentFrame;
            }
        }

        public void InArea(Ship ship, float deltaTime)
        {
            
        }

        #endregion
    }
}
