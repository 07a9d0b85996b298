/*
 * A speed pickup that, like the loot pickup, registers a non-solid trigger in the quad tree and
 * animates from spawn to idle, but its effect is timed. Touching it speeds the ship up, hides the
 * pickup and starts a ten-second countdown. The object stays enabled in the current state so
 * Update keeps ticking, and when the countdown runs out it slows the same ship down and removes
 * itself. LoadContent must run before Update or Draw, and the constructor needs
 * GameSettings.QuadTree set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.Pickups
{
	internal class Speed : GameObject 
	{
		#region Variables

		private float m_speedValue;
		private Ship m_ship;

		private Animation m_spawnAnimation;
		private Animation m_idleAnimation;
		private ParticleSystem m_waves;
		private ParticleSystem m_lightningParticle;
		private bool m_isIdle;

		private Vector2 m_position;
		private Vector2 m_positionAdjusted;

		private CollisionObject m_collidable;

		// Queue-timer
		private float m_counter = 10.0f;
		#endregion

		#region Constructor(s)

		public Speed( Vector2 position, float radius, float speedValue)
		{
			m_isIdle = false;
			m_position = position;
			m_positionAdjusted = m_position;
			m_speedValue = speedValue;
			m_collidable = new CollisionObject( m_position, radius, CollisionObject.CollisionGroup.POWERUP );
			m_collidable.Solid = false;
			Trigger t = new Trigger();
			t.OnTrigger +=OnCollision;
			GameSettings.QuadTree.AddObject(m_collidable, t);
		}

		#endregion


		#region Methods

		public void PickFromSea(Ship ship)
		{
			// Stays enabled after pickup so Update can run the countdown that later reverses the
			// boost.
			Enabled = true;
			Visible = false;
			m_ship = ship;
			ship.SpeedUp( m_speedValue );
			// Zeroing the value marks the pickup as taken; Update counts down only while it is
			// zero.
			m_speedValue = 0;
			FloatingText.Spawn("PickupSpeed", ship.Position);
			GameSettings.QuadTree.RemoveObject(m_collidable);
			Piratfisk.AudioManager.Instance().PlaySound("Pickup_Speed");
			ship.PickupParticle(this.m_position);
            GameStats.TakePickup(ship);
		}

		public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
		{
			m_spawnAnimation = AnimationFactory.GetInstance().GetAnimation("speed_spawn");
			// Shifts by half the spawn animation's size so it draws centred on the spawn point.
			m_positionAdjusted.X -= m_spawnAnimation.Width / 2;
			m_positionAdjusted.Y -= m_spawnAnimation.Height / 2;

			m_idleAnimation = AnimationFactory.GetInstance().GetAnimation("speed_idle");

			base.LoadContent( graphicsDevice, contentManager );


			m_waves = ParticleFactory.Instance().CreateParticleSystem("PickupRings");
			m_waves.Position = m_position;

			m_lightningParticle = ParticleFactory.Instance().CreateParticleSystem("PickupLightning");
			m_lightningParticle.Position = m_position;


		}

		#endregion

		#region Update and Draw
		public override void Update(float deltaTime)
		{
			// Timer
			if (m_speedValue == 0)
			{
				m_counter -= deltaTime;
				// After 10 seconds of accumulated deltaTime, e.g. 600 frames at 1/60 s, the boost
				// is undone on the ship stored at pickup and the object leaves the state.
				if (m_counter <= 0)
				{
					Enabled = false;
					m_ship.SpeedDown();
					PiratefishGame.CurrentState.RemoveObject( this );
				}
			}

			base.Update(deltaTime);

			if (!m_isIdle)
			{
				m_spawnAnimation.Update(deltaTime);
				// Spawn animation wrapped to frame 0: switch to idle once and re-centre for the
				// idle animation's size.
				if (m_spawnAnimation.NextFrame == 0)
				{
					m_isIdle = true;
					m_positionAdjusted = m_position;
					m_positionAdjusted.X -= m_idleAnimation.Width / 2;
					m_positionAdjusted.Y -= m_idleAnimation.Height / 2;
				}
			}
			else
			{
				m_idleAnimation.Update(deltaTime);
			}

			m_waves.Update(deltaTime);
			m_lightningParticle.Update(deltaTime);
		}

		public override void Draw(ref SpriteBatch spriteBatch)
		{
			base.Draw(ref spriteBatch);

			m_waves.Draw( ref spriteBatch );

			if (m_isIdle) m_idleAnimation.Draw( spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1 );
			else m_spawnAnimation.Draw(spriteBatch, m_positionAdjusted, 0, Vector2.Zero, 1);

			m_lightningParticle.Draw(ref spriteBatch);
		}

		#endregion

		#region Events
		private void OnCollision(Trigger trigger, CollisionObject collisionObject)
		{
			if (collisionObject.Group == CollisionObject.CollisionGroup.SHIP)
			{
				Ship ship = collisionObject.Tag as Ship;
				if (ship != null && Visible) PickFromSea( ship ); // hidden once taken
			}
		}
		#endregion
	}
}
