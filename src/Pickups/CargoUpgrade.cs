/*
 * A cargo-upgrade pickup in the sea. It registers a non-solid POWERUP collider in the shared quad
 * tree, plays a spawn animation that then switches to an idle loop, and draws two particle systems
 * around it. When a ship's collider touches it, PickFromSea gives the ship the upgrade, hides and
 * disables the pickup, removes its collider and the object itself, and plays text, sound and
 * particle effects. LoadContent must run before Update or Draw, because the animations and
 * particle systems are only obtained there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Pickups
{
    class CargoUpgrade : GameObject
    {
        private int m_size;
        private Animation m_spawnAnimation;
        private Animation m_idleAnimation;
        private ParticleSystem m_waves;
        private ParticleSystem m_cargoParticle;
        private Vector2 m_position;
        /// <summary>
        /// The top-left draw position is the centre minus half the current animation's size. For
        /// example, a centre of (400,300) with a 64x48 frame gives (368,276).
        /// </summary>
        private Vector2 m_positionAdjusted;
        private CollisionObject m_collidable;

        /// <summary>
        /// False while the spawn animation plays; it switches to true once and stays true.
        /// </summary>
        private bool m_isIdle;

        public CargoUpgrade(Vector2 position, float radius, int size)
        {
            m_isIdle = false;
            m_position = position;
            m_positionAdjusted = m_position;
            m_size = size;
            m_collidable = new CollisionObject(m_position, radius,
                                               CollisionObject.CollisionGroup.POWERUP);
            // Not solid, so ships pass through it and only the trigger reacts.
            m_collidable.Solid = false;

            Trigger spawned = new Trigger();
            spawned.OnTrigger += OnCollision;

            GameSettings.QuadTree.AddObject(m_collidable, spawned);
        }

        public void PickFromSea(Ship ship)
        {
            // Hiding the pickup first makes OnCollision's Visible check ignore any later contacts
            // while it is being removed.
            Enabled = false;
            Visible = false;
            ship.UpgradeCargo(m_size);
            // Zeroed after the size is handed to the ship.
            m_size = 0;
            FloatingText.Spawn("PickupCargo", ship.Position);
            GameSettings.QuadTree.RemoveObject(m_collidable);
            PiratefishGame.CurrentState.RemoveObject(this);
            AudioManager.Instance().PlaySound(@"Pickup_Expand");
            ship.PickupParticle(m_position);
            GameStats.TakePickup(ship);
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, 
                                         Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation("increaseCargo_spawn");
            m_positionAdjusted.X -= (m_spawnAnimation.Width / 2);
            m_positionAdjusted.Y -= (m_spawnAnimation.Height / 2);

            m_idleAnimation = AnimationFactory.GetInstance().GetAnimation("increaseCargo_idle");

            base.LoadContent(graphicsDevice, contentManager);

            m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
            m_waves.Position = m_position;

            m_cargoParticle = ParticleFactory.Instance().CreateParticleSystem("PickupCargo");
            m_cargoParticle.Position = m_position;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Update Animation
            if (false == m_isIdle)
            {
                m_spawnAnimation.Update(deltaTime);

                // A next frame of 0 means the spawn animation has wrapped back to its start. The
                // pickup switches to idle and recentres for the idle animation's size.
                if (0 == m_spawnAnimation.NextFrame)
                {
                    m_isIdle = true;

                    m_positionAdjusted = m_position;
                    m_positionAdjusted.X -= (m_idleAnimation.Width / 2);
                    m_positionAdjusted.Y -= (m_idleAnimation.Height / 2);
                }
            }
            else
            {
                m_idleAnimation.Update(deltaTime);
            }

            m_waves.Update(deltaTime);
            m_cargoParticle.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);

            // DrawParticls
            m_waves.Draw(ref spriteBatch);

            // Draw Animation
            if (m_isIdle)
            {
                m_idleAnimation.Draw(spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1.0f);
            }
            else
            {
                m_spawnAnimation.Draw(spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1.0f);
            }

            // Waves are drawn before the animation and cargo particles after it, so the animation
            // sits between the two particle layers.
            m_cargoParticle.Draw(ref spriteBatch);
        }

        private void OnCollision(Trigger trigger, CollisionObject collisionObject)
        {
            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                // The Tag is null for anything that is not a Ship. The Visible check below then
                // stops a pickup that has already been taken from firing again.
                Ship ship = collisionObject.Tag as Ship;

                if (ship != null && Visible) // hidden once taken
                {
                    PickFromSea(ship);
                }
            }
        }

    }
}
