/*
 * Models one sprite particle whose velocity, position, color, rotation and scale change linearly
 * with time, and which counts down a lifetime. Update advances every value by deltaTime, IsDead
 * reports when the lifetime is used up, and the Draw overloads render it with an optional offset
 * and alpha factor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class Particle
    {
        protected ParticleSprite m_sprite;
        /// <summary>
        /// RGBA as X, Y, Z, W, turned into a Color only when drawing; m_colorSpeed is added per
        /// second.
        /// </summary>
        protected Vector4 m_color;
        protected Vector4 m_colorSpeed;
        protected Vector2 m_position;
        protected Vector2 m_velocity;
        protected Vector2 m_acceleration;
        protected float m_angle;
        protected float m_angleSpeed;
        protected float m_scale;
        protected float m_scaleSpeed;
        protected float m_timeToLive;

        public Particle(ParticleSprite sprite, Vector4 color, Vector4 colorSpeed, Vector2 position, 
                        Vector2 velocity, Vector2 acceleration, float angle, float angleSpeed, float scale, 
                        float scaleSpeed, float timeToLive)
        {
            m_sprite = sprite;
            m_color = color;
            m_colorSpeed = colorSpeed;
            m_position = position;
            m_velocity = velocity;
            m_acceleration = acceleration;
            m_angle = angle;
            m_angleSpeed = angleSpeed;
            m_scale = scale;
            m_scaleSpeed = scaleSpeed;
            m_timeToLive = timeToLive;
        }

        /// <summary>
        /// Velocity is updated before position, so each move uses the new velocity. For example,
        /// v=0, a=10 and dt=0.1 give v=1 and a move of 0.1.
        /// </summary>
        public void Update(float deltaTime)
        {
            // Velocity
            m_velocity.X += m_acceleration.X * deltaTime;
            m_velocity.Y += m_acceleration.Y * deltaTime;

            // Position
            m_position.X += m_velocity.X * deltaTime;
            m_position.Y += m_velocity.Y * deltaTime;

            // Color over speed
            m_color.X += m_colorSpeed.X * deltaTime;
            m_color.Y += m_colorSpeed.Y * deltaTime;
            m_color.Z += m_colorSpeed.Z * deltaTime;
            m_color.W += m_colorSpeed.W * deltaTime;

            // Rotation
            m_angle += m_angleSpeed * deltaTime;

            // Scale
            m_scale += m_scaleSpeed * deltaTime;

            // Time to live
            m_timeToLive -= deltaTime;
        }

        public void Draw(ref SpriteBatch spriteBatch, Vector2 offset)
        {
            // Draw sprite
            spriteBatch.Draw(m_sprite.Texture, m_position + offset, m_sprite.Rectangle, new Color(m_color), 
                             m_angle, m_sprite.Origin, m_scale, SpriteEffects.None, 0.0f);
        }

        public void Draw(ref SpriteBatch spriteBatch)
        {
            // Call other draw without any offset
            Draw(ref spriteBatch, Vector2.Zero);
        }

        public bool IsDead()
        {
            // Zero or below counts as dead, so a particle created with timeToLive 0 is dead before
            // its first update.
            return (m_timeToLive <= 0);
        }

        /// <summary>
        /// Scales the alpha of a copy only, so the stored color is unchanged. For example, W=0.8
        /// with alpha 0.5 draws at 0.4.
        /// </summary>
        public void Draw(ref SpriteBatch spriteBatch, Vector2 offset, float alpha)
        {
            Vector4 tempColor = m_color;
            tempColor.W = tempColor.W * alpha;
            Color alphaColor = new Color(tempColor);
            spriteBatch.Draw(m_sprite.Texture, m_position + offset, m_sprite.Rectangle, alphaColor, m_angle, m_sprite.Origin, m_scale, SpriteEffects.None, 0.0f);

        }
        public void Draw(ref SpriteBatch spriteBatch, float alpha)
        {
            Draw(ref spriteBatch, Vector2.Zero, alpha);
        }
    }
}
