/*
 * Pairs an Animation with a screen position so it can live in the game as a GameObject. Update
 * advances the animation by the frame time and then runs the base update. Draw renders the current
 * frame at the stored position with zero rotation, a zero origin and unit scale, then runs the
 * base draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class AnimatedObject : GameObject
    {
        private Animation m_anim;
        public Animation Animation
        {
            get
            {
                return m_anim;
            }
            set
            {
                m_anim = value;
            }
        }

        private Vector2 m_pos;
        public Vector2 Position
        {
            get
            {
                return m_pos;
            }
            set
            {
                m_pos = value;
            }
        }

        public AnimatedObject(Animation anim, Vector2 pos)
        {
            m_anim = anim;
            m_pos = pos;
        }
        /// <summary>
        /// Same as the two-argument constructor, but also sets the inherited Name.
        /// </summary>
        public AnimatedObject(Animation anim, Vector2 pos, string name)
        {
            m_anim = anim;
            m_pos = pos;
            Name = name;
        }

        public override void Update(float deltaTime)
        {
            m_anim.Update(deltaTime);

            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            m_anim.Draw(spriteBatch, m_pos, 0, Vector2.Zero, 1.0f);
            base.Draw(ref spriteBatch);
        }
    }
}
