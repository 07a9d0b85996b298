/*
 * Wraps another GameObject, passing draw, initialize, content loading, linking and ToString
 * through to it, and removes itself from its owning state when its time runs out. Update first
 * updates the wrapped object, then subtracts the frame time from Span. For example, with a 2
 * second span at 60 updates per second, the object is removed on about the 120th update. A zero or
 * negative span removes it on the first Update, after the wrapped object has updated once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Piratfisk.Objects
{
    class LifetimeObject : GameObject
    {
        public GameObject GameObject;
        public TimeSpan Span;
        /// <summary>
        /// The state that receives RemoveObject(this) once Span reaches zero or below.
        /// </summary>
        public States.IGameState Owner;

        public LifetimeObject(States.IGameState owner, GameObject gameObject, TimeSpan span)
        {
            GameObject = gameObject;
            Span = span;
            Owner = owner;
        }

        #region GameObject Members

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            GameObject.Draw(ref spriteBatch);
        }

        public override void Initialize()
        {
            GameObject.Initialize();
        }

        public override GameObject LinkedObject
        {
            get
            {
                // Linking is delegated, so reading or writing the link here acts on the wrapped
                // object, not on this wrapper.
                return GameObject.LinkedObject;
            }
            set
            {
                GameObject.LinkedObject = value;
            }
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            GameObject.LoadContent(graphicsDevice, contentManager);
        }

        public override string ToString()
        {
            return GameObject.ToString();
        }

        public override void UnloadContent(ContentManager contentManager)
        {
            GameObject.UnloadContent(contentManager);
        }

        public override void Update(float deltaTime)
        {
            GameObject.Update(deltaTime);
            Span -= TimeSpan.FromSeconds(deltaTime);

            if (Span.TotalSeconds <= 0)
            {
                Owner.RemoveObject(this);
            }
        }

        #endregion
    }
}
