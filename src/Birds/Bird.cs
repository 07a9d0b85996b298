using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Birds
{
    /// <summary>
    /// Represents a bird that will fly at a specific target until he arrives there and then idle animate.
    /// </summary>
    class Bird : GameObject
    {
        private Vector2 m_velocity;

        /// <summary>
        /// The predicted future position used as description in the steering behaviour.
        /// </summary>
        private Vector2 m_seekPoint;
        /// <summary>
        /// The radius of which the seek point will be distributed from the center of the bird.
        /// </summary>
        private float m_seekPointRadius;
        private float m_seekPointDelay;
        /// <summary>
        /// The time in seconds the velocity of the seekPoint will be calculated. Recommended around 1 second.
        /// </summary>
        private float m_seekPointSpeed; 
        /// <summary>
        /// The heading of the bird according to the steering behaviour.
        /// </summary>
        private float m_orientationRotation;
        private float m_idleTime;
        private float m_maxSpeed;

        private Animation m_currentAnimation;
        private Animation m_flapAnimation;
        private Animation m_idleAnimation;
        private Animation m_bodyAnimation;
        private Animation m_leftWingAnimation;
        private Animation m_rightWingAnimation;

        private bool m_pendingFlap;
        private float m_minFlapDelay;
        private float m_maxFlapDelay;
        
        protected Vector2 m_targetPosition;
        public Vector2 Target
        {
            get { return m_targetPosition; }
            set { m_targetPosition = value; }
        }
        
        /// <summary>
        /// The maximum speed a bird can move at.
        /// </summary>
        public float MaxSpeed { get { return m_maxSpeed; } set { m_maxSpeed = value; } }

        public Bird(float maxSpeed, float seekPointRadius, float seekPointSpeed, Animation flapAnimation, Animation idleAnimation, float minFlapDelay, float maxFlapDelay)
        {
            m_velocity = new Vector2(0,0);
            m_seekPoint = new Vector2(0, 0);
            m_maxSpeed = maxSpeed;
            m_seekPointRadius = seekPointRadius;
            m_seekPointSpeed = seekPointSpeed;
            m_orientationRotation = 0;

            //Animation
            m_flapAnimation = flapAnimation;
            m_idleAnimation = idleAnimation;
            SetStateToFlap();

            m_bodyAnimation = GameSettings.AnimationFactory.GetAnimation("bird_body");
            m_leftWingAnimation = GameSettings.AnimationFactory.GetAnimation("small_bird_wingm");
            m_rightWingAnimation = GameSettings.AnimationFactory.GetAnimation("small_bird_wingm");

            m_minFlapDelay = minFlapDelay;
            m_maxFlapDelay = maxFlapDelay;

            SetPendingFlap();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (!IsRunning)
                return;

            //The old SeekPoint velocity is mixed with the new
            Vector2 futureVelocity = m_targetPosition - m_position;
            m_seekPoint = m_position + m_seekPoint * (1-m_seekPointSpeed) + futureVelocity * (m_seekPointSpeed);

            //A new random position is being made inside the seekPointRadius
            Vector2 seekPointPosition = m_seekPoint + (new Vector2(GameSettings.Random.Next(-100, 100), GameSettings.Random.Next(-100, 100)));
            seekPointPosition.Normalize();
            seekPointPosition = seekPointPosition * GameSettings.Random.Next((int)(m_seekPointRadius * m_targetDistance));
            Vector2 velocity = m_targetPosition + seekPointPosition - m_position;

            float rotation;
            if (velocity.X == 0 && velocity.Y == 1)
                rotation = (float)Math.PI;
            else
                rotation = (float)Math.Atan2(velocity.Y, velocity.X);

            
            bool pendingFlap = m_pendingFlap;

            m_velocity = new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation));
            if (Math.Sqrt(velocity.X * velocity.X + velocity.Y * velocity.Y) > m_maxSpeed)
            {
                m_velocity = m_velocity * m_maxSpeed;
            }
            m_velocity = m_velocity * deltaTime;
            
            m_position += m_velocity;

            if (m_minTargetDistance < m_targetDistance)
                m_orientationRotation = rotation - (float)(Math.PI * 0.5f);

            if (m_currentAnimation == m_flapAnimation)
            {
                if (pendingFlap && m_currentAnimation.IsComplete)
                {
                    SetPendingFlap();
                    SetStateToIdle();
                    m_idleTime = 3.0f;
                    m_velocity = Vector2.Zero;
                }
                
                
            }
            else // Bird is idle
            {
                m_idleTime -= deltaTime;
                if (m_idleTime <= 0)
                    SetStateToFlap();
            }


            m_currentAnimation.Update(deltaTime);

            if (m_currentAnimation == m_flapAnimation)
            {
                m_leftWingAnimation.Update(deltaTime);
                m_rightWingAnimation.Update(deltaTime);
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            if (!IsRunning)
                return;

            m_currentAnimation.Draw(spriteBatch, m_position, MathHelper.ToDegrees(m_orientationRotation), new Vector2(m_currentAnimation.FrameWidth / 2, m_currentAnimation.FrameHeight / 2), 1.0f);
            if (m_currentAnimation == m_flapAnimation)
            {
                m_leftWingAnimation.Draw(spriteBatch, m_position + new Vector2(0, -10), MathHelper.ToDegrees(m_orientationRotation), new Vector2(0, 10), 1.0f);
                m_rightWingAnimation.Draw(spriteBatch, m_position + new Vector2(0, -10), MathHelper.ToDegrees(m_orientationRotation), new Vector2(64,10), 1.0f);
            }

            if(GameSettings.Instance().DebugInfoVisible)
            {
                // Update debug draw
                GameSettings.DebugSprite.Draw(spriteBatch, m_texture, new Vector2(m_seekPoint.X - 5, m_seekPoint.Y - 5), new Vector2(10,10), Color.Gold);
            }

            base.Draw(ref spriteBatch);
        }

        private void SetStateToIdle()
        {
            m_currentAnimation = m_idleAnimation;
            m_currentAnimation.IsPauseAtEnd = false;
            m_currentAnimation.IsLooping = true;
        }
        private void SetStateToFlap()
        {
            m_currentAnimation = m_flapAnimation;
            m_currentAnimation.Reset();
            m_currentAnimation.IsPauseAtEnd = true;
            m_currentAnimation.IsLooping = false;
        }
        private void SetPendingFlap()
        {
            m_pendingFlap = GameSettings.Random.Next(100) > 50;
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_idleAnimation.LoadContent(graphicsDevice, contentManager);
            m_flapAnimation.LoadContent(graphicsDevice, contentManager);
            m_bodyAnimation.LoadContent(graphicsDevice, contentManager);
            m_leftWingAnimation.LoadContent(graphicsDevice, contentManager);
            m_rightWingAnimation.LoadContent(graphicsDevice, contentManager);

            base.LoadContent(graphicsDevice, contentManager);
        }
    }
}
