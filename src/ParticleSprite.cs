/*
 * Holds one region of a particle texture along with the centre point used as its drawing origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class ParticleSprite
    {
        public Texture2D Texture
        {
            get { return m_texture; }
        }
        public Rectangle Rectangle
        {
            get { return m_rectangle; }
        }
        public Vector2 Origin
        {
            get { return m_origin; }
        }

        private Texture2D m_texture;
        private Rectangle m_rectangle;
        private Vector2 m_origin;

        public ParticleSprite(Texture2D texture, Rectangle rectangle)
        {
            m_texture = texture;
            m_rectangle = rectangle;
            // Integer division: a 33 by 20 rectangle gets origin (16, 10).
            m_origin.X = rectangle.Width / 2;
            m_origin.Y = rectangle.Height / 2;
        }
    }
}
