/*
 * Draws an animated glow over an image object by rendering a textured quad through a shader. The
 * constructor sets the shader's textures, colours and thresholds once and caches the Time
 * parameter. Update advances the clock, and each Draw rebuilds the quad from the parent's current
 * position and size, sets the time and runs every pass of the current technique.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Effects
{
    class Glow : EffectObject
    {
        private ImageObject mParentObject;

        private VertexBuffer mVertexBuffer;
        private float mTime;

        private EffectParameter mTimeParameter;

        public Glow(Effect renderEffect, Texture2D effectTexture, Texture2D maskTexture, ImageObject parentObject, int drawOrder, float speed, float scale)
            : base(renderEffect, drawOrder, true, true)
        {
            mParentObject = parentObject;

            Random r = new Random();
            // Starts the clock at a random point in [0, 60) seconds, so separately created glows
            // need not pulse in step.
            mTime = (float)r.NextDouble()*60f;

            m_renderEffect.Parameters["Speed"].SetValue(speed);
            m_renderEffect.Parameters["GlowTexture"].SetValue(effectTexture);
            m_renderEffect.Parameters["GlowMask"].SetValue(maskTexture);
            // Colours are RGBA arrays with components from 0 to 1.
            float[] minColor = new float[4];
            float[] maxColor = new float[4];
            minColor[0] = 1;
            minColor[1] = 0.21f;
            minColor[2] = 0.09f;
            minColor[3] = 1;
            maxColor[0] = 1;
            maxColor[1] = 1;
            maxColor[2] = 0.16f;
            maxColor[3] = 1;
            m_renderEffect.Parameters["GlowThreshold"].SetValue(0.55f);
            m_renderEffect.Parameters["SmoothThreshold"].SetValue(0.14f);
            m_renderEffect.Parameters["Scale"].SetValue(scale);
            m_renderEffect.Parameters["MinColor"].SetValue(minColor);
            m_renderEffect.Parameters["MaxColor"].SetValue(maxColor);

            mTimeParameter = m_renderEffect.Parameters["Time"];

            mVertexBuffer = new VertexBuffer(renderEffect.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
            UpdateVertexBuffer();
        }

        private void UpdateVertexBuffer()
        {
            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[4];

            // The quad covers the parent's drawn rectangle: position minus origin is the top-left
            // corner, so position (100, 50), origin (20, 10) and size 40 by 20 span (80, 40) to
            // (120, 60).
            Vector2 topLeft = mParentObject.Position - mParentObject.Origin;
            Vector2 botRight = topLeft + new Vector2(mParentObject.Width, mParentObject.Height);

            // Corner order top-left, bottom-left, top-right, bottom-right forms a two-triangle
            // strip, with texture coordinates running 0 to 1 across the quad.
            vertices[0] = new VertexPositionColorTexture(new Vector3(topLeft.X, topLeft.Y, 0), Color.White, new Vector2(0, 0));
            vertices[1] = new VertexPositionColorTexture(new Vector3(topLeft.X, botRight.Y, 0), Color.White, new Vector2(0, 1));
            vertices[2] = new VertexPositionColorTexture(new Vector3(botRight.X, topLeft.Y, 0), Color.White, new Vector2(1, 0));
            vertices[3] = new VertexPositionColorTexture(new Vector3(botRight.X, botRight.Y, 0), Color.White, new Vector2(1, 1));

            mVertexBuffer.SetData<VertexPositionColorTexture>(vertices);
        }

        public override void Update(float deltaTime)
        {
            mTime += deltaTime;
        }

        protected override void Draw()
        {
            UpdateVertexBuffer();

            m_renderEffect.GraphicsDevice.SetVertexBuffer(mVertexBuffer);

            mTimeParameter.SetValue(mTime);

            foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                m_renderEffect.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }

            m_renderEffect.GraphicsDevice.SetVertexBuffer(null);
        }
    }
}
