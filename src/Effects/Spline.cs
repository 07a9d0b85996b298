using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Piratfisk.Effects
{
    /// <summary>
    /// Class that maintains a list of control points for a parametrized spline.
    /// </summary>
    class Spline
    {
        public int Count 
        { 
            get { return m_points.Count; } 
        }

        /// <summary>
        /// Any edit clears this until CalculateTangents runs again.
        /// </summary>
        public bool Initialized
        {
            get { return m_initialized; }
        }

        /// <summary>
        /// A flag that is set as soon as spline tangents have been calculated
        /// </summary>
        private bool m_initialized = false;

        /// <summary>
        /// Our collection of control points
        /// </summary>
        private List<Vector2> m_points = new List<Vector2>();

        /// <summary>
        /// Our calculated collection of tangents per control point.
        /// </summary>
        private List<Vector2> m_tangents = new List<Vector2>();

        public Spline()
        { }

        /// <summary>
        /// Adds a point to the collectio of control points and resets initialization flag.
        /// </summary>
        /// <param name="p">A control point for the spline.</param>
        public void AddPoint(Vector2 p)
        {
            m_initialized = false;
            m_points.Add(p);
        }

        /// <summary>
        /// Returns a spline control point for a certain index
        /// </summary>
        /// <param name="index">Index to retrieve from</param>
        public Vector2 GetPoint(int index)
        {
            return m_points[index];
        }

        /// <summary>
        /// Changes a spline control point for a certain index and resets initialization flag.
        /// </summary>
        /// <param name="index">Index to change control point for</param>
        /// <param name="newPosition">Point value to assign</param>
        public void ChangePoint(int index, Vector2 newPosition)
        {
            m_initialized = false;
            m_points[index] = newPosition;
        }

        /// <summary>
        /// Removes a spline control point for a certain index and resets initialization flag.
        /// </summary>
        /// <param name="index">Index to remove control point from</param>
        public void RemovePoint(int index)
        {
            m_initialized = false;
            m_points.RemoveAt(index);
        }

        /// <summary>
        /// Returns a tangent for a spline control point for a certain index
        /// </summary>
        /// <param name="index">Index to retrieve tangent for</param>
        public Vector2 GetTangent(int index)
        {
            return m_tangents[index];
        }

        /// <summary>
        /// Returns a the index of the closest control point to a position
        /// </summary>
        /// <param name="point"></param>
        /// <param name="maxDistance">The maximum distance to look for</param>
        /// <returns>The index of the control point within range, or -1 if none is close enough</returns>
        public int GetClosestPointIndex(Vector2 point, float maxDistance)
        {
            // maxDistance shrinks with each hit, so the nearest point wins. Because of <=, ties go
            // to the later index.
            int closest = -1;
            for (int i = 0; i < m_points.Count; i++)
            {
                float dist = Vector2.Distance(point, m_points[i]);
                if (dist <= maxDistance)
                {
                    maxDistance = dist;
                    closest = i;
                }
            }
            return closest;
        }

        /// <summary>
        /// Interpolates two control points based on a value
        /// </summary>
        /// <param name="t">The point of interest, between 0 and 1</param>
        /// <returns>A Vector2 representing an interpolated spline position</returns>
        public Vector2 Interpolate(float t)
        {
            // Calculate index in the collection of control points
            float v = t * (m_points.Count - 1);

            // For example, 5 points with t = 0.6 give v = 2.4, which is segment 2 with local t
            // 0.4. With t = 1 the index is the last point, which is returned as is.
            int fromIndex = (int)v;
            // Assign new t value
            t = v - fromIndex;
            return Interpolate(fromIndex, t);
        }

        /// <summary>
        /// Interpolates two control points based on a value
        /// </summary>
        /// <param name="fromIndex">Index of the first control point</param>
        /// <param name="t">The point of interest, between 0 and 1</param>
        /// <returns>A Vector2 representing an interpolated spline position</returns>
        public Vector2 Interpolate(int fromIndex, float t)
        {
            // If called on last index
            if (fromIndex + 1 == m_points.Count)
                return m_points[fromIndex];

            // If it's either of the control points themselves, we don't need to do the math
            if (t == 0)
                return m_points[fromIndex];

            if (t == 1)
                return m_points[fromIndex + 1];

            float tSquared = t * t;
            float tCubed = tSquared * t;

            // Interpolation of start and end values
            Vector2 start = m_points[fromIndex];
            Vector2 end = m_points[fromIndex + 1];

            // Interpolation of tangents
            Vector2 tanFrom = m_tangents[fromIndex];
            Vector2 tanTo = m_tangents[fromIndex + 1];

            // Calculate coefficients
            float coefficient1 = (tCubed * 2) - (tSquared * 3) + 1;
            float coefficient2 = (tCubed * -2) + (tSquared * 3);
            float coefficient3 = tCubed - (tSquared * 2) + t;
            float coefficient4 = tCubed - tSquared;

            // Apply coefficients and return interpolated position
            return new Vector2(coefficient1 * start.X + coefficient2 * end.X + coefficient3 * tanFrom.X + coefficient4 * tanTo.X,
                               coefficient1 * start.Y + coefficient2 * end.Y + coefficient3 * tanFrom.Y + coefficient4 * tanTo.Y);
        }

        /// <summary>
        /// Precalculates tangents for all spline control points
        /// </summary>
        public void CalculateTangents()
        {
            int pointCount = m_points.Count;

            // Find out if spline is cyclic or not
            bool cyclic;

            // Exact equality only. A closing point that is merely close counts as open.
            if (m_points[0].Equals(m_points[pointCount - 1]))
                cyclic = true;
            else
                cyclic = false;

            m_tangents.Clear();

            // Loop through all control points
            for (int i = 0; i < pointCount; i++)
            {
                //The remaining tangents are calculated by subtracting the
                //control point at index (controlPoint - 1) from the control
                //point at (controlPoint + 1) and then scaling the result by 0.5f.                
                if (i == 0)
                {
                    if (cyclic)
                    {
                        // First and last tangent are the same if spline is cyclic.
                        m_tangents.Add(0.5f * (m_points[1] - m_points[pointCount - 2]));
                    }
                    else
                    {
                        // Otherwise, use the difference to the neighbouring point.
                        m_tangents.Add(0.5f * (m_points[1] - m_points[0]));
                    }

                    continue;
                }

                if (i == pointCount - 1)
                {
                    if (cyclic)
                    {
                        // First and last tangent are the same if spline is cyclic.
                        m_tangents.Add(m_tangents[0]);
                    }
                    else
                    {
                        // Otherwise, use the difference to the neighbouring point.
                        m_tangents.Add(0.5f * (m_points[i] - m_points[i - 1]));
                    }

                    continue;
                }

                //Calculate main tangent as suggested above
                m_tangents.Add(0.5f * (m_points[i + 1] - m_points[i - 1]));
            }

            // Loop complete: All tangents calculated. Set initialization flag
            m_initialized = true;
        }
    }
}
