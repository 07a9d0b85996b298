/*
 * Draws a number picker. The value is shown as the current frame of a "numbers" animation, with
 * left and right arrows beside it. Increase and Decrease step the frame and set the arrows' frames
 * to show which way the value last moved, and ResetArrows sets both arrows back to frame 0.
 * LoadContent must run before Draw or any value change, because these use the animations fetched
 * there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class Counter
    {
        GraphicsDevice m_graphicsDevice;
        ContentManager m_contentManager;

        Vector2 m_position;
        Animation m_valueAnim;
        Animation m_leftArrow;
        Animation m_rightArrow;

        public Counter(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_graphicsDevice = graphicsDevice;
            m_contentManager = contentManager;
        }

        public void LoadContent()
        {
            // The value is simply the frame index of this animation, so its usable range is the
            // animation's frame count.
            m_valueAnim = AnimationFactory.GetInstance().GetAnimation("numbers");
            m_leftArrow = AnimationFactory.GetInstance().GetAnimation("leftArrow");
            m_rightArrow = AnimationFactory.GetInstance().GetAnimation("rightArrow");
        }

        public void Draw(ref SpriteBatch spriteBatch)
        {
            m_valueAnim.Draw(spriteBatch,
                m_position, 0.0f, Vector2.Zero, 1.0f);

            // The right arrow sits 65 pixels right of m_position; the left arrow is drawn at
            // m_position with (30,0) passed as its origin argument.
            Vector2 offset = new Vector2(65, 0); // distance between arrows

            m_leftArrow.Draw(spriteBatch,
                m_position, 0, new Vector2(30,0), 1.0f);

            m_rightArrow.Draw(spriteBatch,
                m_position+offset, 0.0f, Vector2.Zero, 1.0f);
        }

        public void Increase()
        {
            // Right arrow goes to frame 1 and left to 0; Decrease mirrors this.
            m_valueAnim.CurrentFrame += 1;
            m_leftArrow.CurrentFrame = 0;
            m_rightArrow.CurrentFrame = 1;
        }

        public void Decrease()
        {
            m_valueAnim.CurrentFrame -= 1;
            m_leftArrow.CurrentFrame = 1;
            m_rightArrow.CurrentFrame = 0;
        }

        public void ResetArrows()
        {
            m_leftArrow.CurrentFrame = 0;
            m_rightArrow.CurrentFrame = 0;
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Reads and writes the frame index directly, leaving any bounds to Animation.
        /// </summary>
        public int Value{
            get { return m_valueAnim.CurrentFrame; }
            set { m_valueAnim.CurrentFrame = value; }
        }
    }
}
