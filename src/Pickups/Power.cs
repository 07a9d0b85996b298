/*
 * A sea pickup that animates and emits particles until a ship touches it. The quad tree trigger
 * then calls PickFromSea, which powers up the ship, hides the pickup and takes it out of the quad
 * tree. A zero m_speedValue marks it as taken and starts a countdown in Update; when the countdown
 * ends, the ship is powered down and the object is removed from the current state. The spawn
 * animation plays once and the idle animation follows, each drawn centred on the pickup.
 */
namespace Piratfisk.Pickups
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    class Power : GameObject
    {
        #region Private fields
        /// <summary>
        /// Nonzero while floating; PickFromSea sets it to zero, and Update treats that as taken.
        /// </summary>
        float m_speedValue;
        private Ship m_ship;
        private Animation m_spawnAnimation;
        private Animation m_idleAnimation;
        private ParticleSystem m_fireParticle;
        private ParticleSystem m_waves;
        /// <summary>
        /// m_position is the pickup centre and m_positionAdjusted the top-left corner used for
        /// drawing.
        /// </summary>
        private Vector2 m_position,
                        m_positionAdjusted;
        /// <summary>
        /// Seconds the power-up lasts after pickup; only counted down while m_speedValue is zero.
        /// </summary>
        private float m_counter = 15.0f;
        CollisionObject m_collidable;
        private bool m_isIdle;
        #endregion

        #region Constructor
        public Power(Vector2 position, float radius, float speedValue)
        {
            m_isIdle = false;
            m_position = position;
            m_positionAdjusted = m_position;
            m_speedValue = speedValue;
            m_collidable = new CollisionObject(m_position, radius, CollisionObject.CollisionGroup.POWERUP);
            m_collidable.Solid = false;
            Trigger trig = new Trigger();
            trig.OnTrigger += OnCollision;
            // Registers a non-solid circle with a trigger, so contact in the shared quad tree
            // calls OnCollision.
            GameSettings.QuadTree.AddObject(m_collidable, trig);
        }
        #endregion

        #region Functions
        public void PickFromSea(Ship ship)
        {
            this.Enabled = true;
            // Stays enabled so Update keeps running the countdown; hiding it also makes
            // OnCollision ignore later contacts.
            this.Visible = false;
            m_ship = ship;
            m_ship.PowerUp();
            m_speedValue = 0.0f;
            FloatingText.Spawn("PowerUp", m_ship.Position);
            GameSettings.QuadTree.RemoveObject(m_collidable);

            AudioManager.Instance().PlaySound("Pickup_Power");
            m_ship.PickupParticle(m_position);
            GameStats.TakePickup(ship);
        }
        #endregion

        #region Public methods
        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation("damage_spawn");
            // Centres the sprite on the pickup. For example, a 64x64 frame at (200,100) draws from
            // (168,68).
            m_positionAdjusted.X = m_positionAdjusted.X - m_spawnAnimation.Width / 2;
            m_positionAdjusted.Y = m_positionAdjusted.Y - m_spawnAnimation.Height / 2;
            m_idleAnimation = AnimationFactory.GetInstance().GetAnimation("damage_idle");
            
            base.LoadContent(graphicsDevice, contentManager);
             
            m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
            m_waves.Position = m_position;

            m_fireParticle = ParticleFactory.Instance().CreateParticleSystem("PickupDamage");
            m_fireParticle.Position = m_position;
            m_fireParticle.GetEmitter(0).Continuous = true;
        }

        public override void Update(float deltaTime)
        {
            if (m_speedValue == 0.0f)
            {
                // Counts down only after pickup. At 60 fps that is about 900 frames before the
                // ship is powered down and the pickup removed.
                m_counter -= deltaTime;
                if (m_counter <= 0.0f)
                {
                    this.Enabled = false;
                    m_ship.PowerDown();
                    PiratefishGame.CurrentState.RemoveObject(this);
                }
            }
            
            base.Update(deltaTime);
            
            if (!m_isIdle)
            {
                m_spawnAnimation.Update(deltaTime);
                // NextFrame returning to 0 is taken to mean the spawn animation has played through
                // once.
                if (m_spawnAnimation.NextFrame == 0)
                {
                    m_isIdle = true;
                    m_positionAdjusted = m_position;
                    // Recentres for the idle animation, whose size may differ from the spawn
                    // animation.
                    m_positionAdjusted.X = m_positionAdjusted.X - m_idleAnimation.Width / 2;
                    m_positionAdjusted.Y = m_positionAdjusted.Y - m_idleAnimation.Height / 2;
                }
            }
            else
                m_idleAnimation.Update(deltaTime);

            m_waves.Update(deltaTime);
            m_fireParticle.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            
            m_waves.Draw(ref spriteBatch);

            // The active animation is drawn above the wave rings and below the fire particles.
            if (m_isIdle)
                m_idleAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f, Vector2.Zero, 1.0f);
            else
                m_spawnAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f, Vector2.Zero, 1.0f);

            m_fireParticle.Draw(ref spriteBatch);
        }

        private void OnCollision(Trigger trigger, CollisionObject collisionObject)
        {
            // Only ship contacts count, and the collision object's Tag must hold the Ship.
            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                Ship ship = collisionObject.Tag as Ship;
                if (ship != null && this.Visible) // hidden once taken
                    this.PickFromSea(ship);
            }
        }
        #endregion
    }
}
