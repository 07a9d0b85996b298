/*
 * Wraps an ImageObject and toggles the inherited m_visible flag each time a countdown runs out.
 * The blink interval can shrink or grow over time. Position and content loading pass straight
 * through to the image.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class BlinkingObject : GameObject
    {
        private ImageObject m_image;
        private float m_blinkTime;
        private float m_currentTime;
        private float m_blinkTimeSpeed;
        private float m_blinkTimeAcceleration;

        public new Vector2 Position { get { return m_image.Position; } set { m_image.Position = value; } }
        /// <summary>
        /// Setting the interval also restarts the current countdown.
        /// </summary>
        public float BlinkTime { get { return m_blinkTime; } set { m_blinkTime = value; m_currentTime = value; } }
        public float Speed { get { return m_blinkTimeSpeed; } set { m_blinkTimeSpeed = value; } }
        public float Acceleration { get { return m_blinkTimeAcceleration; } set { m_blinkTimeAcceleration = value; } }

        public BlinkingObject(ImageObject image, float blinkTime)
        {
            m_image = image;
            m_blinkTime = blinkTime;
            m_blinkTimeSpeed = 0;
            m_blinkTimeAcceleration = 0;
            m_currentTime = m_blinkTime;
        }

        public BlinkingObject(ImageObject image, float blinkTime, float speed, float acceleration)
            : this(image, blinkTime)
        {
            m_blinkTimeSpeed = speed;
            m_blinkTimeAcceleration = acceleration;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            m_currentTime -= deltaTime;
            // Acceleration changes the speed, and speed shrinks the interval. With interval 0.5,
            // speed 0.1 and no acceleration, the interval is 0.4 after one second, so blinking
            // quickens.
            m_blinkTimeSpeed += m_blinkTimeAcceleration * deltaTime;
            m_blinkTime -= m_blinkTimeSpeed * deltaTime;

            if (m_currentTime < 0)
            {
                // The countdown restarts from the current, possibly shrunken interval rather than
                // the starting one.
                m_currentTime = m_blinkTime;
                m_visible = !m_visible;
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            m_image.Draw(ref spriteBatch);
        }
        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_image.LoadContent(graphicsDevice, contentManager);
        }
    }
}
