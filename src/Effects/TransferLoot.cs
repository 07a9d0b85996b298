/*
 * Moves its own copy of a loot animation along a spline from its start parameter toward 0 or 1,
 * fading in and out. Once it leaves that range it removes itself from the current state and its
 * path from the owning ship.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Piratfisk.Effects
{
    class TransferLoot : GameObject
    {
        private Animation m_animation;
        private Spline m_path;
        private Ship m_owner;

        private float m_pathPosition;
        private float m_speed;

        private Vector2 m_renderPosition;
        private Vector2 m_origin;
        private Vector4 m_color;

        public TransferLoot(Animation animationPrototype, Spline path, Ship owner, float startPosition, float speed)
        {
            m_animation = new Animation(animationPrototype);
            m_path = path;
            m_owner = owner;
            m_pathPosition = startPosition;
            m_speed = speed;
            DrawOrder = 47;
            m_origin = new Vector2(m_animation.Width / 2, m_animation.Height / 2);
            m_color = new Vector4(1f, 1f, 1f, 0f);
            m_renderPosition = m_path.Interpolate(m_pathPosition);
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Tangents are computed on the first update if the spline has not done so yet, before
            // Interpolate is used below.
            if (!m_path.Initialized)
            {
                m_path.CalculateTangents();
            }

            m_pathPosition += m_speed * deltaTime;
            // Alpha ramps over the first and last quarter of the path: 0.1 gives 0.4 and 0.9 gives
            // 0.4; between 0.25 and 0.75 it keeps its last value.
            if (m_pathPosition < 0.25f)
            {
                m_color.W = m_pathPosition * 4;
            }
            else if (m_pathPosition > 0.75f)
            {
                m_color.W = (1f - m_pathPosition) * 4;
            }
            if (m_pathPosition <= 0f || m_pathPosition >= 1f)
            {
                PiratefishGame.CurrentState.RemoveObject(this);
                m_owner.RemoveTransferPath(m_path);
            }
            else
            {
                m_renderPosition = m_path.Interpolate(m_pathPosition);
            }
            m_animation.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            m_animation.Draw(spriteBatch, m_renderPosition, 0f, m_origin, 1f, new Color(m_color));
        }
    }
}
