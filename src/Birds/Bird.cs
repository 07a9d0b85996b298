/*
 * Steers a bird toward a point that circles its target position, turns the sprite to face its
 * flight direction, and alternates between an idle animation and bursts of wing flapping. Update
 * moves the seek point, accelerates toward it with damping, derives the angle, then advances
 * whichever animation Draw will show. Both methods choose the animation from m_flapDelay alone.
 * Subclasses set m_targetPosition and the starting position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Birds
{
    partial class Bird : GameObject
    {
        protected static Random m_random = new Random();

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }
        public float MaxSpeed
        {
            get { return m_maxSpeed; }
            set { m_maxSpeed = value; }
        }
        public float SeekPointRadius
        {
            get { return m_seekPointRadius; }
            set { m_seekPointRadius = value; }
        }
        public float SeekPointSpeed
        {
            get { return m_seekPointSpeed; }
            set { m_seekPointSpeed = value; }
        }
        public float Angle
        {
            get { return m_angle; }
        }

        protected Animation m_flapAnimation;
        protected Animation m_idleAnimation;

        protected Vector2 m_position;
        protected float m_angle;
        protected Vector2 m_animationOrigin;
        
        protected float m_maxSpeed;
        protected Vector2 m_velocity;
        protected Vector2 m_targetPosition;
        protected float m_seekPointAngle;
        protected float m_seekPointRadius;
        protected float m_seekPointSpeed;

        private float m_minFlapDelay;
        private float m_maxFlapDelay;
        private float m_flapDelay;

        private bool m_animationLooped;

        private float RandomDiff(float baseValue)
        {
            // Returns a jitter within ±5% of baseValue: NextDouble in [0,1) minus 0.5 gives
            // [-0.5,0.5), which is then multiplied by 0.1. For a base of 200 the result lies
            // between -10 and 10, so each bird gets slightly different parameters.
            return ((float)m_random.NextDouble() - 0.5f) * 0.1f * baseValue;
        }

        public Bird(float maxSpeed, float seekPointRadius, float seekPointSpeed, 
                    Animation flapAnimation, Animation idleAnimation, float minFlapDelay, float maxFlapDelay)
        {
            m_maxSpeed = maxSpeed + RandomDiff(maxSpeed);
            m_velocity = Vector2.Zero;
            m_seekPointRadius = seekPointRadius + RandomDiff(seekPointRadius);
            m_seekPointSpeed = seekPointSpeed + RandomDiff(seekPointSpeed);
            m_flapAnimation = flapAnimation;
            m_idleAnimation = idleAnimation;
            m_minFlapDelay = minFlapDelay + RandomDiff(minFlapDelay); 
            m_maxFlapDelay = maxFlapDelay + RandomDiff(maxFlapDelay);
            m_flapDelay = NewFlapDelay();
            m_animationLooped = false;
            // The origin is the centre of the flap animation's frame, and it is used for the idle
            // animation too.
            m_animationOrigin.X = flapAnimation.Width / 2f;
            m_animationOrigin.Y = flapAnimation.Height / 2f;
        }

        public override void Update(float deltaTime)
        {
            // The seek point circles the target at m_seekPointRadius, and its angle advances
            // m_seekPointSpeed radians per second.
            m_seekPointAngle += m_seekPointSpeed * deltaTime;
            Vector2 seekPoint = new Vector2();
            seekPoint.X = (float)Math.Cos(m_seekPointAngle);
            seekPoint.Y = (float)Math.Sin(m_seekPointAngle);
            seekPoint.Normalize();

            // Seek the target vec
            Vector2 pos = m_targetPosition + seekPoint * m_seekPointRadius - m_position;
            float dist = pos.Length();
            pos.Normalize();
            // Speed scales with how far the bird is beyond half the radius and is clamped to
            // ±m_maxSpeed. With radius 100 and max speed 50, a distance of 150 gives 50, a
            // distance of 50 gives 0, and a distance of 0 gives -25, which pushes the bird away.
            float speed = ((dist - m_seekPointRadius/2) / m_seekPointRadius) * m_maxSpeed;
            speed = Math.Max(-m_maxSpeed, Math.Min(speed, m_maxSpeed));
            m_velocity += pos * speed;
            m_position += m_velocity * deltaTime;
            // Damping is applied per call, not per second, so the effective drag depends on the
            // frame rate.
            m_velocity *= 0.95f;

            // Calculate the bird angle with the positive x vector
            m_angle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX, Vector2.Normalize(m_velocity)));
            float side = Vector2.Dot(Vector2.UnitY, Vector2.Normalize(m_velocity));
            if (side < 0)
            {
                m_angle = -m_angle;
            }
            m_angle += (float)Math.PI / 2.0f;

            // While the delay is negative the flap animation plays. It must reach its last frame
            // and then return to frame 0 before a new delay is drawn, so at least one full cycle
            // plays.
            m_flapDelay -= deltaTime;
            if (m_flapDelay < 0f)
            {
                m_flapAnimation.Update(deltaTime);
                if (m_flapAnimation.CurrentFrame == m_flapAnimation.TotalFrames - 1)
                {
                    m_animationLooped = true;
                }
                if (m_flapAnimation.CurrentFrame == 0 && m_animationLooped)
                {
                    m_flapDelay = NewFlapDelay();
                }
            }
            else
            {
                m_animationLooped = false;
                m_idleAnimation.Update(deltaTime);
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            
            if (m_flapDelay < 0f)
            {
                m_flapAnimation.Draw(spriteBatch, m_position, m_angle, m_animationOrigin, 1f);
            }
            else
            {
                m_idleAnimation.Draw(spriteBatch, m_position, m_angle, m_animationOrigin, 1f);
            }
        }

        private float NewFlapDelay()
        {
            float r = (float)m_random.NextDouble();
            // Linear mix between the jittered minimum and maximum delays, with r in [0,1).
            return (m_minFlapDelay * (1f - r) + m_maxFlapDelay * r);
        }
    }
}
