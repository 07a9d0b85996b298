/*
 * A loot pickup floating in the sea that registers a non-solid trigger circle in the shared quad
 * tree, plays a spawn animation and then loops an idle one, and gives a touching ship a quarter of
 * its treasure capacity. The constructor needs GameSettings.QuadTree to be set already.
 * LoadContent must run before Update or Draw, because both use the animations and particle systems
 * it creates. On pickup the object unregisters itself from both the quad tree and the current
 * state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Pickups
{
    internal class Money : GameObject
    {
		#region Variables
		private Animation m_spawnAnimation;
		private Animation m_idleAnimation;
		private ParticleSystem m_waves, m_glitter;
		private bool m_isIdle;

		private Vector2 m_position;
		private Vector2 m_positionAdjusted;

		private CollisionObject m_collidable;
        #endregion

        #region Constructor(s)

        public Money( Vector2 position, float radius )
        {
			m_isIdle = false;
            m_position = position;
			m_positionAdjusted = m_position;
            // Marked non-solid; the trigger routes overlaps to OnCollision.
            m_collidable = new CollisionObject(m_position, radius , CollisionObject.CollisionGroup.POWERUP);
			m_collidable.Solid = false;
			Trigger t = new Trigger();
			t.OnTrigger += OnCollision;
			GameSettings.QuadTree.AddObject(m_collidable, t);
        }

        #endregion


        #region Methods

        public void PickFromSea(Ship ship)
        {
			Enabled = false;
			Visible = false;
			// Adds a quarter of the capacity, e.g. a capacity of 100 adds 25.
			ship.Treasure.Value += ship.Treasure.Capacity/4;
            FloatingText.Spawn("PickupLoot", ship.Position);
			GameSettings.QuadTree.RemoveObject(m_collidable);
            PiratefishGame.CurrentState.RemoveObject(this);
            AudioManager.Instance().PlaySound("Pickup_Loot");
            ship.PickupParticle(this.m_position);
            GameStats.TakePickup(ship);
        }

		public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
		{
			m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation( "loot_spawn" );
			// The animation is drawn from its top-left corner, so shifting by half its size
			// centres it on the spawn point.
			m_positionAdjusted.X -= m_spawnAnimation.Width / 2; 
			m_positionAdjusted.Y -= m_spawnAnimation.Height / 2;

			m_idleAnimation = AnimationFactory.GetInstance().GetAnimation( "loot_idle" );
			base.LoadContent( graphicsDevice, contentManager );

			m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
            m_waves.Position = m_position;

			m_glitter = ParticleFactory.Instance().CreateParticleSystem("PickupGlitter");
			m_glitter.Position = m_position;
		}

		#endregion
		#region Update and Draw
		public override void Update(float deltaTime)
		{
			base.Update( deltaTime );

			if (!m_isIdle)
			{
				m_spawnAnimation.Update( deltaTime );
				// NextFrame returning to 0 means the spawn animation has wrapped, so it switches
				// to idle once and re-centres using the idle animation's size, which may differ.
				if (m_spawnAnimation.NextFrame == 0)
				{
					m_isIdle = true;
					m_positionAdjusted  = m_position;
					m_positionAdjusted.X -= m_idleAnimation.Width / 2; 
					m_positionAdjusted.Y -= m_idleAnimation.Height / 2;
				}
			}
			else
			{
				m_idleAnimation.Update( deltaTime );
			}
			m_waves.Update( deltaTime );
			m_glitter.Update( deltaTime );
		}

		public override void Draw(ref SpriteBatch spriteBatch)
		{
			base.Draw( ref spriteBatch );

			// Draw order puts the rings beneath the sprite and the glitter above it.
			m_waves.Draw( ref spriteBatch );
			
			if (m_isIdle) m_idleAnimation.Draw( spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1 ); 
			else m_spawnAnimation.Draw( spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1 );

			m_glitter.Draw( ref spriteBatch );
		}

		#endregion
		#region Events
		private void OnCollision( Trigger trigger, CollisionObject collisionObject)
        {
            if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
            {
                Ship ship = collisionObject.Tag as Ship;
                if (ship != null && Visible) PickFromSea(ship); // hidden once taken
            }
        }
		#endregion
	}
}
