/*
 * Simulates one cannon ball from launch to landing. The first constructor builds a prototype
 * holding its own copies of the given particle systems. The second constructor copies a prototype
 * for a single shot: it starts the fire and trail effects, computes a constant deceleration and
 * registers a non-solid collision circle in the quad tree whose trigger calls OnCollision. Update
 * slows and moves the ball and grows then shrinks its drawn and collision size along an arc; when
 * the range is used up it leaves a ground puff or a water ring, depending on whether it overlaps a
 * solid neighbour. RemoveMe takes the ball out of the quad tree and the game state and hands the
 * still-running fire and trail effects to the state on their own.
 */
namespace Piratfisk
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Handles the movement and projectile characteristics of a cannon ball.
    /// </summary>
    class CannonBall : GameObject
    {
        private ImageObject m_image;
        /// <summary>
        /// Base collision radius; Update multiplies it by m_scale each frame.
        /// </summary>
        private float m_radius;

        /// <summary>
        /// Each effect is a private copy made in the first constructor, or null when none was
        /// supplied; every use checks for null first.
        /// </summary>
        private ParticleSystem m_fireEffect;
        private ParticleSystem m_hitEffect;
        private ParticleSystem m_waterSplashEffect;
        private ParticleSystem m_groundSplashEffect;
        private ParticleSystem m_trailEffect;

        /// <summary>
        /// Only the per-shot constructor creates this, so a prototype has none and the Position
        /// setter is only usable on fired balls.
        /// </summary>
        private CollisionObject m_collisionObject;

        Vector2 m_position;
        Vector2 m_direction;
        float m_speed;
        /// <summary>
        /// Draw and collision scale: 0.5 at launch, 1 at half the range and back to 0.5 at full
        /// range (see Update).
        /// </summary>
        float m_scale;

        Ship m_owner;
        int m_damage;
        float m_range;
        float m_distanceTraveled;
        /// <summary>
        /// Set to 2 / range, so the scaled distance runs from 0 at launch to 2 at full range.
        /// </summary>
        float m_distanceMultiplier;

        /// <summary>
        /// Negative, and added to the speed times deltaTime in Update.
        /// </summary>
        float m_acceleration;

        /// <summary>
        /// Angle of the direction in radians, measured from the positive X axis; set once at
        /// launch.
        /// </summary>
        float m_angle;

        public float Radius { get { return m_radius; } }

        /// <summary>
        /// The setter moves the image and the collision circle together with the ball; Update's +=
        /// goes through it, so all three stay in step.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return this.m_position;
            }
            set
            {
                m_position = value;
                m_image.Position = value;
                m_collisionObject.Position = value;
            }
        }

        /// <summary>
        /// Prototype constructor: it sets no position, owner or collision circle, and it copies
        /// each non-null effect through ParticleSystem's copy constructor rather than storing the
        /// caller's instance.
        /// </summary>
        public CannonBall(ImageObject image, float radius, ParticleSystem fireEffect,
            ParticleSystem hitEffect, ParticleSystem waterSplashEffect,
            ParticleSystem groundSplashEffect, ParticleSystem trailEffect)
        {
            this.m_image = image;
            this.m_radius = radius;
            if (fireEffect != null) this.m_fireEffect = new ParticleSystem(fireEffect); 
            if (hitEffect != null) this.m_hitEffect = new ParticleSystem(hitEffect);
            if (waterSplashEffect != null) this.m_waterSplashEffect = new ParticleSystem(waterSplashEffect);
            if (groundSplashEffect != null) this.m_groundSplashEffect = new ParticleSystem(groundSplashEffect);
            if (trailEffect != null) this.m_trailEffect = new ParticleSystem(trailEffect);
        }

        /// <summary>
        /// Per-shot constructor: it chains to the prototype constructor with the image's Clone()
        /// and the prototype's effects, which that constructor copies again, so every ball gets its
        /// own effect instances.
        /// </summary>
        public CannonBall(CannonBall sourceObject, Vector2 position, Vector2 direction,
            Ship owner, int damage, float range, float speed)
            : this(sourceObject.m_image.Clone(), sourceObject.m_radius,
            sourceObject.m_fireEffect, sourceObject.m_hitEffect,
            sourceObject.m_waterSplashEffect, sourceObject.m_groundSplashEffect, sourceObject.m_trailEffect)
        {
            this.m_position = position;
            this.m_direction = direction;
            this.m_owner = owner;
            this.m_damage = damage;
            this.m_range = range;
            this.m_speed = speed;

            // The angle has to exist before the fire and trail effects below are oriented with it.
            CalculateAngle();

            if (m_fireEffect != null)
            {
                m_fireEffect.Position = this.m_position;
                m_fireEffect.Angle = m_angle;
                m_fireEffect.Start();
            }

            if (m_trailEffect != null)
            {
                m_trailEffect.Position = this.m_position;
                m_trailEffect.Angle = m_angle;
                m_trailEffect.Start();
            }

            // Hit and splash effects are reset and stopped here so they play only when OnCollision
            // or a landing starts them.
            if (m_hitEffect != null)
            {
                m_hitEffect.Reset();
                m_hitEffect.Stop();
            }
            if (m_waterSplashEffect != null)
            {
                m_waterSplashEffect.Reset();
                m_waterSplashEffect.Stop();
            }
            if (m_groundSplashEffect != null)
            {
                m_groundSplashEffect.Reset();
                m_groundSplashEffect.Stop();
            }

            // calculate acceleration as a = (Vf^2 - Vi^2) / 2d
            // Presuming the ball is 15% of its original speed after travelling
            // through the entire range

            float endSpeed = speed * 0.15f;
            // Example: speed 100 gives endSpeed 15, and with range 300 the deceleration is (225 -
            // 10000) / 600, about -16.3. Range has to be non-zero, both here and in
            // m_distanceMultiplier.
            this.m_acceleration = (endSpeed * endSpeed - speed * speed) / (2 * range);

            this.m_distanceTraveled = 0;
            this.m_distanceMultiplier = 2f / range;
            // Matches the scale formula in Update at distance 0.
            this.m_scale = 0.5f;

            // add a collision circle to the quad tree

            this.m_collisionObject = new CollisionObject(this.m_position, this.m_radius,
                CollisionObject.CollisionGroup.CANNON_BALL);
            // The tag lets collision code get back from the circle to this ball.
            this.m_collisionObject.Tag = this;

            Trigger trigger = new Trigger();
            trigger.OnTrigger += new Trigger.TriggerEvent(this.OnCollision);
            this.m_collisionObject.Solid = false;
            // From here on the quad tree reports overlaps to OnCollision through the trigger;
            // RemoveMe undoes this registration.
            GameSettings.QuadTree.AddObject(m_collisionObject, trigger);
        }

        private void CalculateAngle()
        {
            // Acos of the dot product with unit X gives the unsigned angle when the direction has
            // unit length, and the sign then comes from Y. Example: (0,-1) gives acos(0) = π/2,
            // and since Y < 0 the result is -π/2.
            m_angle = (float)(Math.Acos(Vector2.Dot(Vector2.UnitX, m_direction)));
            if (Vector2.Dot(Vector2.UnitY, m_direction) < 0)
            {
                m_angle = -m_angle;
            }
        }

        private void OnCollision(Trigger trigger, CollisionObject collisionObject)
        {            
            Ship collisionShip = collisionObject.Tag as Ship;
            // Overlaps with the firing ship are ignored; a ball with no owner never skips here.
            if (collisionShip == m_owner && m_owner != null) return;

            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                if (m_owner != null) { GameStats.ShootHit(m_owner); }

                // Damage is dealt one point per call, so the flaming ball calls Damage three times
                // and the standard ball once.
                for (int i = 0; i < m_damage; i++)
                {
                    collisionShip.Damage(m_owner);
                }

                if (m_hitEffect != null)
                {
                    m_hitEffect.Position = this.m_position;
                    m_hitEffect.Angle = this.m_angle;
                    m_hitEffect.Start();
                    // The hit effect is handed to the state wrapped in a TimedParticleObject, with
                    // 1 as its time argument, so it outlives the ball.
                    TimedParticleObject obj = new TimedParticleObject(m_hitEffect, 1);
                    PiratefishGame.CurrentState.AddObject(obj);
                }

                RemoveMe();

                // Next(2) returns 0 or 1, which picks one of two impact sounds with about even
                // odds.
                if (new Random().Next(2) == 1)
                {
                    AudioManager.Instance().PlaySound("Damage_Impact_1");
                }
                else
                {
                    // send PlaySound in case its the second alternative
                    AudioManager.Instance().PlaySound("Damage_Impact_2");
                }
            }
            else if (collisionObject.Solid)
            {
                // A solid non-ship object removes the ball only when it has no ground splash;
                // otherwise the ball flies on and the range check in Update picks the effect.
                if (m_groundSplashEffect == null)
                {
                    RemoveMe();
                }
            }
        }

        private void RemoveMe()
        {
            // The collision circle is taken out first, then the ball itself leaves the state.
            GameSettings.QuadTree.RemoveObject(this.m_collisionObject);

            PiratefishGame.CurrentState.RemoveObject(this);

            if (m_fireEffect != null)
            {
                // The fire and trail systems are finished up and added to the state as objects of
                // their own, so their particles stay on screen; the fields are then nulled so
                // Update, Draw and any later RemoveMe skip them.
                m_fireEffect.Finishup();
                PiratefishGame.CurrentState.AddObject(m_fireEffect);
                m_fireEffect = null;
            }
            if (m_trailEffect != null)
            {
                m_trailEffect.Finishup();
                PiratefishGame.CurrentState.AddObject(m_trailEffect);
                m_trailEffect = null;
            }
        }

        private void MakeRingOnWater()
        {
            if (m_waterSplashEffect != null)
            {
                TimedParticleObject waterRing = new TimedParticleObject(this.m_waterSplashEffect, 1f);
                this.m_waterSplashEffect.Position = this.m_position;
                this.m_waterSplashEffect.Start();
                PiratefishGame.CurrentState.AddObject(waterRing);
                // Nulling the field makes a second call do nothing.
                m_waterSplashEffect = null; // don't use it anymore...
            }
        }

        private void MakeGroundPoff()
        {
            if (m_groundSplashEffect != null)
            {
                TimedParticleObject groundSplash = new TimedParticleObject(this.m_groundSplashEffect, 1f);
                this.m_groundSplashEffect.Position = this.m_position;
                this.m_groundSplashEffect.Start();
                PiratefishGame.CurrentState.AddObject(groundSplash);
                // Nulling the field makes a second call do nothing.
                m_groundSplashEffect = null; // don't use it anymore...
            }
        }

        #region GameObject (overrides)

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            base.LoadContent(graphicsDevice, contentManager);
            this.m_image.LoadContent(graphicsDevice, contentManager);
        }

        public override void UnloadContent(ContentManager contentManager)
        {
            base.UnloadContent(contentManager);
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            m_speed += this.m_acceleration * deltaTime; // recalculate speed
            // Keeps the speed non-negative in case the deceleration carries it past zero, so the
            // ball never moves backward.
            m_speed = Math.Abs(m_speed);

            // Accumulated path length, compared against m_range below.
            m_distanceTraveled += m_speed * deltaTime;

            this.Position += m_direction * m_speed * deltaTime; // recalculate position

            float distanceMod = m_distanceTraveled * m_distanceMultiplier;
            // Example: range 300 and 150 travelled give distanceMod 1, so the scale is 0.5 - (1 -
            // 2) / 2 = 1 and the collision radius is the full 8.
            m_scale = 0.5f - (distanceMod * distanceMod - 2 * distanceMod) / 2f;
            m_collisionObject.Radius = m_radius * m_scale;

             // has it reached max range?
            if (m_distanceTraveled >= m_range)
            {
                // At the end of its range, a ball that overlaps a neighbour in the SOLID group
                // leaves a ground puff; any other ball leaves a water ring. Either way it is
                // removed.
                if (m_collisionObject.CollidesWithNeighbor((uint)CollisionObject.CollisionGroup.SOLID))
                {
                    MakeGroundPoff();
                    RemoveMe();
                }
                else
                {
                    MakeRingOnWater();
                    RemoveMe();
                }
            }
            // is it too far away from the screen?
            if(m_position.X < -m_collisionObject.Radius || m_position.X > 1280 + m_collisionObject.Radius ||
                m_position.Y < -m_collisionObject.Radius || m_position.Y > 720 + m_collisionObject.Radius)
            {
                RemoveMe();
            }

            if (m_trailEffect != null)
            {
                // The trail follows the ball, while the fire effect stays where it was started.
                m_trailEffect.Position = this.m_position;
                m_trailEffect.Angle = this.m_angle;
                m_trailEffect.Update(deltaTime);
            }
            if (m_fireEffect != null)
            {
                m_fireEffect.Update(deltaTime);
            }
            if (m_hitEffect != null)
            {
                m_hitEffect.Update(deltaTime);
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);

            // Draw order: the trail goes under the ball image, and the fire and hit effects go
            // over it.
            if (m_trailEffect != null)
                m_trailEffect.Draw(ref spriteBatch);

            this.m_image.Draw(ref spriteBatch, m_angle, m_scale);

            if (m_fireEffect != null)
            {
                m_fireEffect.Draw(ref spriteBatch);
            }
            if (m_hitEffect != null)
            {
                m_hitEffect.Draw(ref spriteBatch);
            }

        }


        #endregion
    }
}
