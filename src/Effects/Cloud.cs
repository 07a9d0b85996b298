/*
 * Draws a full-screen cloud layer by running a shader over a single textured quad, feeding it a
 * running time so the shader can animate the clouds. The quad and the fixed shader inputs are set
 * up once in the constructor; Update only advances the clock, and Draw uploads it before
 * rendering.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Piratfisk.Effects
{
    class Cloud : EffectObject
    {
        VertexBuffer m_vertexBuffer;
        protected Texture2D m_texture;
        protected float m_time;

        public Cloud(Effect renderEffect, int drawOrder, Texture2D texture)
            :base(renderEffect, drawOrder, true, true)
        {
            m_texture = texture;
            Random rnd = new Random();
            // A random start of up to 60 seconds puts each cloud layer at a different point in its
            // animation.
            m_time = (float)(rnd.NextDouble() * 60.0);
            
            // Four corners in strip order, covering 1280 by 720 pixels, make up the two triangles
            // drawn below, with texture coordinates spanning 0..1 across the quad.
            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[4];
            vertices[0] = new VertexPositionColorTexture(new Vector3(0.0f, 0.0f, 0.0f), Color.White, new Vector2(0.0f, 0.0f));
            vertices[1] = new VertexPositionColorTexture(new Vector3(0.0f, 720.0f, 0.0f), Color.White, new Vector2(0.0f, 1.0f));
            vertices[2] = new VertexPositionColorTexture(new Vector3(1280.0f, 0.0f, 0.0f), Color.White, new Vector2(1.0f, 0.0f));
            vertices[3] = new VertexPositionColorTexture(new Vector3(1280.0f, 720.0f, 0.0f), Color.White, new Vector2(1.0f, 1.0f));

            m_vertexBuffer = new VertexBuffer(renderEffect.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            m_vertexBuffer.SetData<VertexPositionColorTexture>(vertices);
            m_renderEffect.Parameters["Speed"].SetValue(-0.06f);
            m_renderEffect.Parameters["CloudShade"].SetValue(m_texture);
        }

        public override void Update(float deltaTime)
        {
            m_time += deltaTime;
        }

        protected override void Draw()
        {
            // Time is set before the passes are applied so that this frame's value reaches the
            // shader.
            m_renderEffect.Parameters["Time"].SetValue(m_time);
            
            m_renderEffect.GraphicsDevice.SetVertexBuffer(m_vertexBuffer);

            foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                m_renderEffect.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }
        }
    }
}
