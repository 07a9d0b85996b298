/*
 * Stores a circle as a centre and radius and answers whether two such circles touch or intersect;
 * constructors given no position or radius fall back to the origin and a radius of 1.
 */
using Microsoft.Xna.Framework;

namespace Piratfisk
{
    class BoundingCircle
    {
        // A bounding circle.
        public BoundingCircle() : this(Vector2.Zero, 1.0f) { }
        public BoundingCircle(Vector2 position) : this(position, 1.0f) { }
        public BoundingCircle(float radius) : this(Vector2.Zero, radius) { }
        public BoundingCircle(Vector2 position, float radius)
        {
            m_position = position;
            m_radius = radius;
        }

        Vector2 m_position;
        public Vector2 Position { get { return m_position; } set { m_position = value; } }

        float m_radius;
        public float Radius { get { return m_radius; } set { m_radius = value; } }

        // Check if this bounding circle overlaps another bounding circle.
        public bool Overlaps(BoundingCircle circle)
        {
            Vector2 distance = Position - circle.Position;
            float length = distance.Length();
            // Overlap is judged against the sum of the radii, and touching counts: centres 3 apart
            // with radii 1 and 2 give 3 <= 3, so the result is true.
            float minDist = Radius + circle.Radius;

            if (length <= minDist)
                return true;

            return false;
        }
    }
}
