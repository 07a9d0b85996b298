/*
 * Builds a grid of textured vertices covering a texture and draws it as triangle strips, one per
 * pair of rows, so subclasses can move vertices to warp the image. The constructor fills
 * m_vertexList and m_indexList and uploads both to dynamic GPU buffers. Subclasses then change
 * m_vertexList and reupload m_vertexBuffer. Draw suspends the caller's sprite batch while it
 * renders the mesh with GameSettings.RenderEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Effects
{
    abstract class DistortionMesh : GameObject
    {
        /// <summary>
        /// distance between each vertex horizontally
        /// </summary>
        protected float m_cellWidth;

        /// <summary>
        /// distance between each vertex vertically
        /// </summary>
        protected float m_cellHeight;

        protected short m_rows;
        protected short m_columns;

        /// <summary>
        /// upper left corner of the whole mesh
        /// </summary>
        protected Vector2 m_position;

        protected VertexPositionColorTexture[] m_vertexList;
        protected short[] m_indexList;
        protected DynamicVertexBuffer m_vertexBuffer;
        private DynamicIndexBuffer m_indexBuffer;
        protected Texture2D m_texture;

        public DistortionMesh(Vector2 position, short rows, short columns, Texture2D texture)
        {
            m_position = position;
            m_rows = rows;
            m_columns = columns;
            m_texture = texture;

            // Rows and columns count vertices, so there is one fewer cell than vertices in each
            // direction. A 256-pixel-wide texture with 5 columns gives cells 64 wide, and fewer
            // than 2 rows or columns divides by zero.
            m_cellWidth = m_texture.Width / ((float)m_columns - 1);
            m_cellHeight = m_texture.Height / ((float)m_rows - 1);
            

            m_vertexList = new VertexPositionColorTexture[m_rows * m_columns];
            m_indexList = new short[(m_rows - 1) * (m_columns * 2)];

            // Generate the vertices
            for (short row = 0; row < m_rows; row++)
            {
                for (short column = 0; column < m_columns; column++)
                {
                    // Y is mirrored as 720 minus the screen position, so vertices lower on screen
                    // get smaller Y values. Texture coordinates run from 0 at the first row or
                    // column to 1 at the last.
                    m_vertexList[row * m_columns + column] = new VertexPositionColorTexture
                        (
                            new Vector3(
                                m_position.X + (column * m_cellWidth),
                                720f - (m_position.Y + (row * m_cellHeight)),
                                0f),
                            Color.White,
                            new Vector2(column / ((float)m_columns - 1), row / ((float)m_rows - 1))
                        );
                }
            }

            // Generate the indices
            for (short row = 0; row < m_rows - 1; row++)
            {
                for (short column = 0; column < m_columns; column++ )
                {
                    // Each strip interleaves the vertex below with the one above, column by
                    // column. With 3 columns, row 0 gives 3,0,4,1,5,2, so 2·columns indices yield
                    // (columns−1)·2 triangles.
                    m_indexList[(row * m_columns * 2) + (column * 2)] = (short)((row + 1 )* m_columns + column);
                    m_indexList[(row * m_columns * 2) + (column * 2) + 1] = (short)(row * m_columns + column);
                }
            }

            m_vertexBuffer = new DynamicVertexBuffer(GameSettings.GraphicsDevice,
                                    VertexPositionColorTexture.VertexDeclaration, m_vertexList.Length, BufferUsage.WriteOnly);
            // Indices are 16-bit shorts, so the grid can address at most 32768 vertices.
            m_indexBuffer = new DynamicIndexBuffer(GameSettings.GraphicsDevice, IndexElementSize.SixteenBits,
                                                   m_indexList.Length, BufferUsage.WriteOnly);
            m_vertexBuffer.SetData(m_vertexList);
            m_indexBuffer.SetData(m_indexList);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // The sprite batch is ended so the mesh can set its own device state. Afterwards it is
            // restarted with deferred sorting and non-premultiplied blending, whatever settings
            // the caller had used.
            spriteBatch.End();
            GraphicsDevice device = GameSettings.GraphicsDevice;
            device.RasterizerState = RasterizerState.CullNone;
            device.SetVertexBuffer(m_vertexBuffer);
            device.Indices = m_indexBuffer;


            GameSettings.RenderEffect.Texture = m_texture;

            foreach (EffectPass renderPass in GameSettings.RenderEffect.CurrentTechnique.Passes)
            {
                renderPass.Apply();
                for (int i = 0; i < m_rows - 1; i++)
                {
                    // Each pass draws one strip per row pair, with (columns−1)·2 triangles per
                    // strip.
                    GameSettings.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleStrip,
                        m_columns * i, 0, (m_columns - 1) * 2);
                }
            }

            device.SetVertexBuffer(null);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }
    }
}
