/*
 * Plays an animation at a fixed position in bursts: one full cycle, then a random pause, then
 * another cycle. All instances share one Random, so lights created together still get different
 * timings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Piratfisk
{
    class BlinkenLights : GameObject
    {
        private static Random m_random = new Random();

        private Animation m_animation;
        private Vector2 m_position;
        private float m_waitTime;
        private float m_waitCounter;
        private bool m_wait;
        private bool m_hasTicked;

        public BlinkenLights(string animation, Vector2 position)
        {
            m_animation = AnimationFactory.GetInstance().GetAnimation(animation);
            m_position = position;
            m_wait = true;
            m_hasTicked = false;
            // m_waitTime lies in [0, 4) seconds. The first pause is a random fraction of it, so
            // the lights start out of step.
            m_waitTime = 0.0f + (float)m_random.NextDouble() * 4.0f;
            m_waitCounter = (float)m_random.NextDouble() * m_waitTime;
        }
		public override void Draw(ref SpriteBatch spriteBatch)
		{
			m_animation.Draw(spriteBatch, m_position, 0.0f, Vector2.Zero, 1);
			base.Draw(ref spriteBatch);
		}

		public override void Update(float deltaTime)
		{
            if (m_wait && m_waitCounter > 0)
            {
                m_waitCounter -= deltaTime;
                if (m_waitCounter <= 0)
                {
                    m_wait = false;
                    // Later pauses last between 2 and 2 + m_waitTime seconds.
                    m_waitCounter = (float)m_random.NextDouble() * m_waitTime + 2;
                }
            }

            if (!m_wait)
            {
                m_animation.Update(deltaTime);

                // A cycle ends when the frame returns to 0 after having left it. m_hasTicked tells
                // that return apart from the opening frames at 0.
                if (m_animation.CurrentFrame > 0)
                {
                    m_hasTicked = true;
                }

                if (m_hasTicked && m_animation.CurrentFrame == 0)
                {
                    m_wait = true;
                    m_hasTicked = false;
                }
            }
			base.Update(deltaTime);
		}
		
    }
}
