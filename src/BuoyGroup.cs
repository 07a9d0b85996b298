/*
 * Draws one shared animation at every position in a list, so all buoys show the same frame; Update
 * advances that animation once per tick, however many positions there are.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    /// <summary>
    /// Handles drawing of buoys at given positions.
    /// </summary>
    class BuoyGroup : GameObject
    {
        private Animation mBuoyAnimation;
        private Vector2 mOrigin;
        private List<Vector2> mPositions = new List<Vector2>();

        public List<Vector2> Positions
        {
            get { return mPositions; }
        }

        public BuoyGroup(Animation animation)
        {
            mBuoyAnimation = animation;
            // The centre of one frame, used as the draw origin so that each position marks a
            // buoy's middle; integer division rounds odd sizes down.
            mOrigin = new Vector2(animation.Width / 2, animation.Height / 2);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // Iterate over every barrel
            foreach (Vector2 barrel in mPositions)
            {
                // Draw the animation at barrel position.
                mBuoyAnimation.Draw(spriteBatch, barrel, 0, mOrigin, 1);
            }
            base.Draw(ref spriteBatch);
        }

        public override void Update(float deltaTime)
        {
            mBuoyAnimation.Update(deltaTime);

            base.Update(deltaTime);
        }
    }
}
