using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Piratfisk.QuadTree;

namespace Piratfisk.Pickups
{
    /// <summary>
    /// Handles the pickup of health in the game. 
    /// </summary>
    class Health : GameObject
    {
        #region Private Members

        /// <summary>
        /// Hold the health this pickup has.
        /// </summary>
        private int m_health;

        /// <summary>
        /// Holds the spawn animation for the pickup.
        /// </summary>
        private Animation m_spawnAnimation;

        /// <summary>
        /// Holds the idle animation for the pickup.
        /// </summary>
        private Animation m_idleAnimation;

        /// <summary>
        /// Holds the water waves around the pickup.
        /// </summary>
        private ParticleSystem m_waves;

        /// <summary>
        /// Holds the stars and hearts after pickup.
        /// </summary>
        private ParticleSystem m_healthParticle;

        /// <summary>
        /// The position of where the origin of the animation should be.
        /// </summary>
        private Vector2 m_position;

        /// <summary>
        /// The position where the animation should be drawn to.
        /// </summary>
        private Vector2 m_positionAdjusted;

        /// <summary>
        /// Holds the collision of the health pickup.
        /// </summary>
        private CollisionObject m_collidable;

        /// <summary>
        /// Indicates wether the pickup is idle or is spawning.
        /// </summary>
        private bool m_isIdle;

        #endregion

        /// <summary>
        /// CONSTRUCTOR
        /// Initialize a health instance of the pickup.
        /// </summary>
        /// <param name="position">The position of the origin of the animations.</param>
        /// <param name="radius">The radius of it's collision object.</param>
        /// <param name="healthValue">The amount of health this pickup will give.</param>
        public Health(Vector2 position, float radius, int healthValue)
        {
            // Starts in the spawn animation; Update switches to idle when it finishes.
            m_isIdle = false;

            m_position = position;
            m_positionAdjusted = m_position;
            m_health = healthValue;

            // Added to the quad tree here, before LoadContent. A trigger can therefore reach
            // PickFromSea early, which is fine because it touches no animation.
            m_collidable = new CollisionObject(
                                            m_position,
                                            radius,
                                            CollisionObject.CollisionGroup.POWERUP);
            m_collidable.Solid = false;
            Trigger trigger = new Trigger();
            trigger.OnTrigger += new Trigger.TriggerEvent(OnCollision);
            GameSettings.QuadTree.AddObject(m_collidable, trigger);
        }

        /// <summary>
        /// Handles the pickup on a ship from they sea, this removes the pickup from the game.
        /// </summary>
        public void PickFromSea(Ship ship)
        {
            //Set member variables.
            Enabled = false;
            // Must be cleared before healing; OnCollision checks Visible, so repeated overlaps in
            // later triggers do nothing.
            Visible = false;
            ship.Heal(m_health);
            // Zeroed so this pickup can never heal twice.
            m_health = 0;

            //Create floating text.
            FloatingText.Spawn("PickupHealth", ship.Position);

            //Remove collision. And remove the pickup from the game. 
            GameSettings.QuadTree.RemoveObject(m_collidable);
            PiratefishGame.CurrentState.RemoveObject(this);

            //Play sound.
            AudioManager.Instance().PlaySound("Pickup_Repairs");

            //Spawn particle effect.
            ship.PickupParticle(m_position);

            //Increase ships statistics.
            GameStats.TakePickup(ship);
        }

        #region GameObject Inherited

        /// <summary>
        /// Load all graphics and sound effects.
        /// </summary>
        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            // Update and Draw dereference these members, so they fail if called before this
            // method.
            m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation("health_spawn");
            //Align the animations origin after the m_position specified. Center. 
            m_positionAdjusted.X -= m_spawnAnimation.Width / 2;
            // Example: a 48x40 frame at (200,120) is drawn from (176,100).
            m_positionAdjusted.Y -= m_spawnAnimation.Height / 2;
            m_idleAnimation = AnimationFactory.GetInstance().GetAnimation("health_idle");
            base.LoadContent(graphicsDevice, contentManager);

            m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
            m_waves.Position = m_position;

            m_healthParticle = ParticleFactory.Instance().CreateParticleSystem("PickupHearts");
            m_healthParticle.Position = m_position;
        }

        /// <summary>
        /// Update game logic and process input.
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (!m_isIdle)
            {
                // Once the spawn animation ends it is never updated or drawn again.
                m_spawnAnimation.Update(deltaTime);
                //When the spawn animation is in the last frame, 
                //change to the idle animation.
                if (m_spawnAnimation.NextFrame == 0)
                {
                    //Change mode. 
                    m_isIdle = true;
                    //Move the animation slighty. Spawn animation is larger then idle. 
                    m_positionAdjusted = m_position;
                    // Centred on the idle frame's own size, starting over from m_position.
                    m_positionAdjusted.X -= m_idleAnimation.Width / 2;
                    m_positionAdjusted.Y -= m_idleAnimation.Height / 2;
                }
            }
            //The pickup is now idle. 
            else
            {
                m_idleAnimation.Update(deltaTime);
            }

            m_waves.Update(deltaTime);
            m_healthParticle.Update(deltaTime);
        }

        /// <summary>
        /// Draw the graphics after the update function.
        /// </summary>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);

            // Layer order: the waves under the animation, the hearts over it.
            m_waves.Draw(ref spriteBatch);
            if (m_isIdle)
            {
                m_idleAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f, Vector2.Zero, 1.0f);
            }
            else
            {
                m_spawnAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f, Vector2.Zero, 1.0f);
            }
           
            m_healthParticle.Draw(ref spriteBatch);
        }
        #endregion
        
        #region Inheritance and event handling
        void OnCollision(Trigger trigger, CollisionObject collisionObject)
        {
            // Callback
            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                Ship ship = collisionObject.Tag as Ship; //Retrieves CollisionObject's tag
                // Only ship collisions whose Tag is a Ship count; the Visible check drops overlaps
                // after the first pickup.
                if (ship != null && Visible) // hidden once taken
                { 
                    PickFromSea(ship); 
                }
            }
        }
        #endregion
    }
}
