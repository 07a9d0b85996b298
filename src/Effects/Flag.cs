/*
 * Animates a DistortionMesh as a waving flag. Each Update moves the clock forward or back,
 * recomputes every vertex from its rest grid position plus sine and cosine offsets, and reuploads
 * the whole vertex buffer. One edge can be held still so the flag looks attached there. Changing
 * Position takes effect at the next Update, since every vertex is rebuilt from m_position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Effects
{
    class Flag : DistortionMesh
    {
        public enum SolidEdge
        {
            None,
            Right,
            Top,
            Left,
            Bottom
        }

        public new Vector2 Position { get { return m_position; } set { m_position = value; } }
        public float ElapsedTime { get { return m_elapsedTime; } set { m_elapsedTime = value; } }
        public float Speed { get { return m_speed; } set { m_speed = value; } }
        public float XAmplitude { get { return m_xAmplitude; } set { m_xAmplitude = value; } }
        public float YAmplitude { get { return m_yAmplitude; } set { m_yAmplitude = value; } }
        public float CycleScaleX { get { return m_cycleScaleX; } set { m_cycleScaleX = value; } }
        public float CycleScaleY { get { return m_cycleScaleY; } set { m_cycleScaleY = value; } }
        public bool ReverseTime { get { return m_reverseTime; } set { m_reverseTime = value; } }

        private float m_elapsedTime;
        private float m_speed;
        private float m_xAmplitude;
        private float m_yAmplitude;
        private float m_cycleScaleX;
        private float m_cycleScaleY;
        private bool m_reverseTime;
        private SolidEdge m_solidEdge;

        public Flag(Vector2 position, short rows, short columns, SolidEdge solidEdge, Texture2D texture)
            : base(position, rows, columns, texture)
        {
            m_elapsedTime = 0f;
            // Defaults: the phase advances 10 radians per second, offsets reach up to 1 pixel, and
            // each step in column plus row shifts the phase by 0.5 radians.
            m_speed = 10f;
            m_xAmplitude = 1f;
            m_yAmplitude = 1f;
            m_cycleScaleX = 0.5f;
            m_cycleScaleY = 0.5f;
            m_solidEdge = solidEdge;
            m_reverseTime = false;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (m_reverseTime)
                m_elapsedTime -= deltaTime;
            else
                m_elapsedTime += deltaTime;

            for (int row = 0; row < m_rows; row++)
            {
                // Top and Bottom pin a whole row, while Left and Right are checked per vertex
                // below; with None every vertex waves.
                if ((row == 0 && m_solidEdge == SolidEdge.Top) || (row == m_rows - 1 && m_solidEdge == SolidEdge.Bottom))
                    // The solid top/bottom row keeps all its vertices in place
                {
                    for (int column = 0; column < m_columns; column++)
                    {
                        // Rest position, computed the same way as in the DistortionMesh
                        // constructor.
                        m_vertexList[row * m_columns + column].Position = new Vector3(
                                m_position.X + (column * m_cellWidth),
                                720f - (m_position.Y + (row * m_cellHeight)),
                                0f);
                    }
                }
                else
                    // Do the vertex rows not marked as solid
                {
                    for (int column = 0; column < m_columns; column++)
                    {
                        if ((column == 0 && m_solidEdge == SolidEdge.Left) || (column == m_columns - 1 && m_solidEdge == SolidEdge.Right))
                            // Do not distort the vertex
                        {
                            m_vertexList[row * m_columns + column].Position = new Vector3(
                                    m_position.X + (column * m_cellWidth),
                                    720f - (m_position.Y + (row * m_cellHeight)),
                                    0f);
                        }
                        else
                            // Update the height/width on all other vertexes
                        {
                            // Phase depends on column plus row, so the wave runs diagonally. With
                            // speed 10, time 0.1 and cycle scale 0.5, the vertex at column 2, row
                            // 1 has phase 1 + 1.5 = 2.5 and an X offset of cos(2.5)·amplitude,
                            // about -0.80.
                            float newXPosition = (float)Math.Cos((m_elapsedTime * m_speed) + ((column + row) * m_cycleScaleX)) * m_xAmplitude;
                            float newYPosition = (float)Math.Sin((m_elapsedTime * m_speed) + ((column + row) * m_cycleScaleY)) * m_yAmplitude;
                            // The Y offset is added before mirroring, so a positive offset moves
                            // the vertex down on screen, just as a larger screen Y would.
                            m_vertexList[row * m_columns + column].Position = new Vector3(
                                    m_position.X + (column * m_cellWidth) + newXPosition,
                                    720f - ((m_position.Y + (row * m_cellHeight)) + newYPosition),
                                    0f);
                             
                        }
                    }
                }
            }

            // The full list is uploaded every frame, pinned vertices included.
            m_vertexBuffer.SetData(m_vertexList, 0, m_vertexList.Length, SetDataOptions.None);
        }
    }
}
