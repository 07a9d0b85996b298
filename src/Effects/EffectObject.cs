/*
 * Base for objects drawn with a custom shader instead of the sprite batch: the sealed Draw ends
 * the caller's batch, turns off culling, calls the subclass's parameterless Draw, then restarts
 * the batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Effects
{
    public abstract class EffectObject : GameObject
    {
        protected Effect m_renderEffect;

        protected abstract void Draw();

        public EffectObject(Effect renderEffect)
        {
            m_renderEffect = renderEffect;
        }

        public EffectObject(Effect renderEffect, int drawOrder, bool enabled, bool visible)
        {
            m_renderEffect = renderEffect;
            m_drawOrder = drawOrder;
            m_enabled = enabled;
            m_visible = visible;
        }

        public EffectObject(EffectObject sourceObject)
            : this(sourceObject.m_renderEffect, sourceObject.m_drawOrder, sourceObject.m_enabled, sourceObject.m_visible)
        {
        }

        public sealed override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.End();
            GameSettings.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            Draw();
            // The batch is restarted with deferred sorting and non-premultiplied blending,
            // whatever settings it had before.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }
    }
}
