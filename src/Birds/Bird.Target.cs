using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Birds
{
    /// <summary>
    /// Represents a bird that will fly at a specific target until he arrives there and then idle animate.
    /// </summary>
    partial class Bird : GameObject
    {
        /// <summary>
        /// The point the bird flies toward before it switches to its idle animation.
        /// </summary>
        public Vector2 Target
        {
            get { return m_targetPosition; }
            set { m_targetPosition = value; }
        }
    }
}
