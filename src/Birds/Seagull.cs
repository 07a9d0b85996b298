using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Birds
{
    /// <summary>
    /// <para>Class for the seagull</para>
    /// </summary>
    class Seagull : Bird
    {
        /// <summary>
        /// When set, the seagull follows this bird's position instead of wandering around its own
        /// centre.
        /// </summary>
        private Bird m_packLeader;

        private Vector2 m_centerPosition;

        private Vector2 m_targetVelocity;
        private float m_targetMaxDistance;

        /// <summary>
        /// <para>Create a new seagull</para>
        /// </summary>
        /// <param name="startPosition">Start position</param>
        /// <param name="maxSpeed">Max speed</param>
        /// <param name="seekPointRadius">Seek point radius</param>
        /// <param name="seekPointSpeed">Seek point speed</param>
        /// <param name="flapAnimation">Animation that is played when flapping</param>
        /// <param name="idleAnimation">Animation that is played when idling</param>
        /// <param name="minFlapDelay">Min flap delay</param>
        /// <param name="maxFlapDelay">Max flap delay</param>
        public Seagull(Vector2 startPosition, float maxSpeed, float seekPointRadius, float seekPointSpeed, 
            Animation flapAnimation, Animation idleAnimation, float minFlapDelay, float maxFlapDelay) 
            : base(maxSpeed, seekPointRadius, seekPointSpeed, flapAnimation, idleAnimation, minFlapDelay, maxFlapDelay)
        {
            m_position = startPosition;
            m_targetPosition = startPosition;
            // The wander target may drift at most 25 units from the centre before it is turned
            // back.
            m_targetMaxDistance = 25f;
            // The centre is fixed at the start position and only the wandering mode uses it.
            m_centerPosition = m_targetPosition;

            // Each axis gets a random value in [-1, 1), and the result is normalised and scaled so
            // the target always moves at 15 units per second.
            m_targetVelocity.X += ((float)m_random.NextDouble() - 0.5f) * 2;
            m_targetVelocity.Y += ((float)m_random.NextDouble() - 0.5f) * 2;
            m_targetVelocity.Normalize();
            m_targetVelocity *= 15f;
        }

        /// <summary>
        /// <para>Sets the pack leader for the seagull</para>
        /// </summary>
        /// <param name="leader">Pack leader</param>
        public void SetPackLeader(Bird leader)
        {
            m_packLeader = leader;
        }

        /// <summary>
        /// <para>Updates the seagull</para>
        /// </summary>
        /// <param name="deltaTime">Frame time</param>
        public override void Update(float deltaTime)
        {
            if (m_packLeader == null)
            {
                m_targetPosition += m_targetVelocity * deltaTime;

                // This vector points from the target back to the centre.
                Vector2 middle = m_centerPosition - m_targetPosition;
                float middleDist = middle.Length();
                if (middleDist > m_targetMaxDistance)
                {
                    // Once the target is outside the radius, it heads back toward the centre. Each
                    // axis is jittered by up to a quarter of the distance either way: at a
                    // distance of 30, that is ±7.5 before normalising.
                    m_targetVelocity = middle;
                    m_targetVelocity.X += (((float)m_random.NextDouble()) - 0.5f) * middleDist / 2;
                    m_targetVelocity.Y += (((float)m_random.NextDouble()) - 0.5f) * middleDist / 2;
                    m_targetVelocity.Normalize();
                    m_targetVelocity *= 15f;
                }
            }
            else
            {
                // The leader's current position becomes the target, so the whole pack steers
                // toward it.
                m_targetPosition = m_packLeader.Position;
            }

            // The target is set first, so the base steering uses this frame's target.
            base.Update(deltaTime);
        }
    }
}
