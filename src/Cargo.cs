/*
 * A floating treasure pickup. It registers a collision circle with the quad tree, plays a spawn
 * animation and then a looping idle animation with wave and glitter particles, and hands its value
 * to the first ship that touches it. The trigger created in the constructor calls OnCollision,
 * which passes ship contacts to PickFromSea. That method hides the cargo, empties its treasure
 * into the ship, and removes it from the quad tree and the current state. LoadContent must run
 * before Update or Draw, because it creates the animations and particle systems.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class Cargo : GameObject
    {

        private Treasure m_treasure;

        private Animation m_spawnAnimation;
        private Animation m_idleAnimation;
        private ParticleSystem m_waves;
        private ParticleSystem m_glitter;

        /// <summary>
        /// m_position is the centre of the pickup. m_positionAdjusted is the top-left corner used
        /// for drawing, because the animations are drawn with a zero origin.
        /// </summary>
        private Vector2 m_position;
        private Vector2 m_positionAdjusted;

        private CollisionObject m_collidable;

        private bool m_isIdle;

        public Cargo(Vector2 position, float radius, int treasureValue)
        {
            m_isIdle = false;
            m_position = position;
            m_positionAdjusted = m_position;
            m_treasure = new Treasure(treasureValue, -1);
            // == Create the collidable object ==
            m_collidable = new CollisionObject(m_position, radius, CollisionObject.CollisionGroup.CARGO);
            // The circle is marked non-solid, and contact is handled through the trigger below.
            m_collidable.Solid = false;

            // == Create the trigger ==
            Trigger t = new Trigger();
            t.OnTrigger += OnCollision;

            // == Add the item to quad tree ==
            GameSettings.QuadTree.AddObject(m_collidable, t);
        }



        /// <summary>
        /// Hiding comes first because OnCollision ignores contacts while Visible is false, so a
        /// second trigger before removal does not pay out again. The amount returned by Empty() is
        /// added to the ship's treasure.
        /// </summary>
        public void PickFromSea(Ship ship)
        {
            // == Disable itself ==
            this.Enabled = false;
            this.Visible = false;

            // == Add treasure to ship ==
            ship.Treasure.Value += m_treasure.Empty();

            // == Remove from quad tree ==
            GameSettings.QuadTree.RemoveObject(m_collidable);

            // == Remove object from the level ==
            PiratefishGame.CurrentState.RemoveObject(this);

            // == Play a sound ==
            AudioManager.Instance().PlaySound("Pickup_Loot");
            FloatingText.Spawn("PickupLoot", ship.Position);
            ship.PickupParticle(m_position);
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation("treasure_spawn");

            // == Adjust the position so that it's centered ==
            m_positionAdjusted.X -= ( m_spawnAnimation.Width / 2);
            m_positionAdjusted.Y -= ( m_spawnAnimation.Height / 2);

            m_idleAnimation = AnimationFactory.GetInstance().GetAnimation("treasure_idle");

            // == Load child objects ==
            base.LoadContent(graphicsDevice, contentManager);

            m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
            m_waves.Position = m_position;
            m_glitter = ParticleFactory.Instance().CreateParticleSystem("PickupGlitter");
            m_glitter.Position = m_position;
        }

        public override void Update(float deltaTime)
        {

            // == Update animation ==
            base.Update(deltaTime);
            if (m_isIdle == false)
            {
                // == Update spawning animation ==
                m_spawnAnimation.Update(deltaTime);

                // Once the spawn animation's next frame is back to 0, it has reached its end. The
                // cargo then switches to the idle loop and re-centres for the idle frame size.
                if (m_spawnAnimation.NextFrame == 0)
                {
                    m_isIdle = true;
                    m_positionAdjusted = m_position;
                    m_positionAdjusted.X -= ( m_idleAnimation.Width / 2);
                    m_positionAdjusted.Y -= ( m_idleAnimation.Height / 2);
                }
            }
            else
            {
                m_idleAnimation.Update(deltaTime);
            }

            m_waves.Update(deltaTime);
            m_glitter.Update(deltaTime);
        }

        /// <summary>
        /// Waves are drawn before the treasure and glitter after it.
        /// </summary>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // == Make sure to show children ==
            base.Draw(ref spriteBatch);

            m_waves.Draw(ref spriteBatch);

            if (m_isIdle == true)
            {
                // == Idle animation ==
                m_idleAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f, Vector2.Zero, 1);
            }
            else
            {
                // == Spawn animation ==
                m_spawnAnimation.Draw(spriteBatch, m_positionAdjusted, 0.0f,  Vector2.Zero, 1);
            }

            m_glitter.Draw(ref spriteBatch);
        }

        private void OnCollision(Trigger trigger, CollisionObject collisionObject)
        {
            // Only contacts whose Tag holds a Ship are collected; other groups and ship objects
            // without a Ship tag are ignored.
            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                Ship ship = (collisionObject.Tag as Ship);
                if (ship != null && this.Visible) // hidden once taken
                {
                    this.PickFromSea(ship);
                }
            }
        }
    }
}
