using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Piratfisk.Effects;

namespace Piratfisk
{
	class Ship : GameObject
	{	
		// Variables
		private Vector2 m_origin;
		private Vector2 m_position;
		private Vector2 m_direction;
		private Vector2 m_requestedDirection;
		private float m_angle;
		private float m_requestedAngleDifference;
		private bool m_turning;
		private float m_turnSpeed;
		private float m_maxTurnSpeed;
		private float m_speed;
		private float m_requestedSpeed;

		private int m_health;
		private float m_healthCharge;
		private float m_healSpeed;
		private bool m_respawning;
		private bool m_poweredUp;

		// Speedered
		private bool m_spedUp;
		private bool m_speed_paused;

		// Vibration
		private float m_vibrationTime;

		// Blink
		private BlinkingObject m_spawnIndication;
		private ParticleSystem m_spawnPoff;

		// Particles
		private ParticleSystem m_lightParticles;
		private ParticleSystem m_heavyParticles;
		private ParticleSystem m_insaneParticles;
		private ParticleSystem m_goldGlitter;
		private ParticleSystem m_waves;
		private ParticleSystem m_pickupParticle;
		private ParticleSystem m_hitParticle;
		private ParticleSystem m_fireParticle;
		private ParticleSystem m_healParticle;
		private ParticleSystem m_powerUpParticle;
		private ParticleSystem m_speedUpParticle;

		// Cannons
		private List<Cannon> m_cannons = new List<Cannon>();
		
		// Treasure
		private Treasure m_treasure;
		private float m_startForCargoFullCooldown;
		private float m_cargoFullCooldown;

		// Transaction Speed
		private int m_treasureIslandStealSpeed;
		private int m_harborIslandStealSpeed;
		private int m_unloadSpeed;
		private float m_speedMultiplier = 1f;
		private int m_speedCountRef;
		private int m_powerCountRef;
		
		// Gamestats
		private float m_maxSpeed;
		private float m_reloadTime;
		private float m_lastShot;

		// Cargo
		private float m_cargoRadius;
		
		// General
		private int m_playerID;
		private IslandStrategy m_currentZone;
		private int m_zoneCircles; // trigger circles of the current island that the ship is inside

		private Random m_random = new Random();
		private StatusBar m_statusBar = new StatusBar();

		private CollisionObject m_collidableArea;

		private List<CollisionObject> m_activeCollisions = new List<CollisionObject>();

		private Animation m_animation;
		private Animation m_baseAnimation;

		// TransferLootAnimation settings:
		private List<Spline> m_transferPaths;
		private Animation m_transferAnimation;

		public int GamePadID = -1;
	
		// Properties
		public Vector2 Position
		{
			get
			{
				return m_position;
			}
			set
			{
				m_position = value;
				// Only this setter moves the collision object. Writing m_position directly leaves
				// it behind until the next Position assignment.
				m_collidableArea.Position = m_position;
			}
		}

		public float Angle
		{
			get
			{
				return m_angle;
			}
			set
			{
				m_angle = value;
			}
		}
		
		public int PlayerID
		{
			get
			{
				return m_playerID;
			}
			set
			{
				m_playerID = value;
			}
		}

		public Treasure Treasure
		{
			get
			{
				return m_treasure;
			}
			set
			{
				m_treasure = value;
			}
		}
	
		public CollisionObject Collidable
		{
			get
			{
				return m_collidableArea;
			}
			set
			{
				m_collidableArea = value;
			}
		}

		public int Health
		{
			get
			{
				return m_health;
			}
		}

		public int TreasureIslandStealSpeed
		{
			get
			{
				// The cast truncates, for example 3 × 1.5 = 4.5 becomes 4.
				return (int)(m_treasureIslandStealSpeed * m_speedMultiplier);
			}
		}
		
		public int HarborIslandStealSpeed
		{
			get
			{
				return (int)(m_harborIslandStealSpeed * m_speedMultiplier);
			}
		}

		public int UnloadSpeed
		{
			get
			{
				return (int)(m_unloadSpeed * m_speedMultiplier);
			}
		}

		public float HealSpeed
		{
			get
			{
				return m_healSpeed * m_speedMultiplier;
			}
		}

		public float HealthCharge
		{
			get
			{
				return m_healthCharge;
			}
			set
			{
				m_healthCharge = value;
			}
		}
		
		public Vector2 Velocity
		{
			get
			{
				return m_direction * m_speed * m_speedMultiplier;
			}
		}

		public float CurrentSpeed
		{
			get
			{
				return m_speed * m_speedMultiplier;
			}
		}
		
		public float MaxSpeed
		{
			get
			{
				return m_maxSpeed * m_speedMultiplier;
			}
		}

		/// <summary>
		/// Creates the ship.
		/// </summary>
		public Ship(int playerID, int gamePadID, Animation pAnimation)
		{
			GamePadID = gamePadID;

			// General
			m_health = 12;
			m_playerID = playerID;
			m_reloadTime = 1.0f;
			m_vibrationTime = 0f;

			// Graphics
			m_animation = pAnimation;
			m_baseAnimation = pAnimation;

			// Collision
			m_collidableArea = new CollisionObject(m_position, 1.0f, CollisionObject.CollisionGroup.SHIP);
			m_collidableArea.Tag = this;

			// Add the status bar
			PiratefishGame.CurrentState.AddObject(m_statusBar);
		}
		
		/// <summary>
		/// Load all of the ship data from ship.xml
		/// </summary>
		public override void Initialize()
		{
			m_respawning = false;

			// Find the Xml-Elements
			XmlDocument doc = new XmlDocument();
			// Every attribute read below is required, and a missing one makes Parse throw. Numbers
			// are parsed with FileParsing.Culture so the result does not depend on the machine's
			// locale.
			doc.Load("ship.xml");
			XmlNode docNode = doc.FirstChild;
			XmlNode shipNode = docNode.SelectSingleNode("ship");

			if(shipNode == null)
				throw new Exception("No <ship> node found in ship.xml");

			XmlElement shipElement = (XmlElement)shipNode;

			// Gamestats
			m_reloadTime = float.Parse(shipElement.GetAttribute("reload"), FileParsing.Culture);
			// Fire needs m_lastShot to be greater than m_reloadTime. Starting equal lets the first
			// Update push it past, so the ship can fire almost at once.
			m_lastShot = m_reloadTime;
			m_maxTurnSpeed = float.Parse(shipElement.GetAttribute("turnSpeed"), FileParsing.Culture);
			m_maxSpeed = float.Parse(shipElement.GetAttribute("maxSpeed"), FileParsing.Culture);

			// General
			DrawOrder = int.Parse( shipElement.GetAttribute("layer"), FileParsing.Culture );
			
			// Treasure
			int treasureCapacity = int.Parse(shipElement.GetAttribute("treasureCapacity"), FileParsing.Culture);
			m_treasure = new Treasure(0,treasureCapacity);

			// Cargo
			m_cargoRadius = float.Parse(shipElement.GetAttribute("cargoRadius"), FileParsing.Culture);
			
			// Collision
			float shipSize = float.Parse(shipElement.GetAttribute("size"), FileParsing.Culture);
			m_collidableArea.Radius = shipSize;

			// Cooldown for CARGO_FULL
			m_startForCargoFullCooldown = float.Parse(shipElement.GetAttribute("cargoFullCooldown"), FileParsing.Culture);

			// Transaction Speeds
			m_treasureIslandStealSpeed = int.Parse(shipElement.GetAttribute("treasureIslandStealSpeed"), FileParsing.Culture);
			m_harborIslandStealSpeed = int.Parse(shipElement.GetAttribute("harborIslandStealSpeed"), FileParsing.Culture);
			m_unloadSpeed = int.Parse(shipElement.GetAttribute("unloadSpeed"), FileParsing.Culture);

			// healSpeed
			m_healSpeed = float.Parse(shipElement.GetAttribute("healSpeed"), FileParsing.Culture);

			// Statusbar layer
			m_statusBar.DrawOrder = 48;


			// Cannons
			XmlNodeList cannonNodes = shipNode.SelectNodes("cannon");
			foreach(XmlNode node in cannonNodes)
			{
				if(node.NodeType == XmlNodeType.Element)
				{
					XmlElement cannonElement = (XmlElement)node;

					// Default values
					float x = 0f;
					float y = 0f;
					float distance = 100f;
					float side = Cannon.RIGHT;

					// Get to work
					x = float.Parse(cannonElement.GetAttribute("x"), FileParsing.Culture);
					y = float.Parse(cannonElement.GetAttribute("y"), FileParsing.Culture);
					distance = float.Parse(cannonElement.GetAttribute("distance"), FileParsing.Culture);

					// Any side value other than "left", including none at all, gives a right-side
					// cannon.
					switch(cannonElement.GetAttribute("side"))
					{
						case "left":
							side = Cannon.LEFT;
							break;
						case "right":
						default:
							side = Cannon.RIGHT;
							break;
					}

					Cannon cannon = new Cannon(this, new Vector2(x,y), side, distance);
					m_cannons.Add(cannon);
				}
			}

			// Start
			Respawn();
			// Acos gives only 0..π, and the sign of the Y component extends this to -π..π. For
			// example (0,-1) gives acos(0) = π/2, then -π/2. m_direction must be unit length,
			// otherwise the dot can leave [-1,1] and Acos returns NaN.
			m_angle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX,m_direction));
			
			if(Vector2.Dot(Vector2.UnitY, m_direction) < 0)
				m_angle = -m_angle;

			m_turning = false;
			m_turnSpeed = 1f;

			m_speed = 0f;
			m_requestedSpeed = 0f;

			// Half the sprite size makes the ship rotate about its centre, for example a 64×32
			// sprite gives (32,16).
			m_origin.X = int.Parse(shipElement.GetAttribute("spriteWidth"), FileParsing.Culture) / 2f;
			m_origin.Y = int.Parse(shipElement.GetAttribute("spriteHeight"), FileParsing.Culture) / 2f;
			
			m_lightParticles = ParticleFactory.Instance().CreateParticleSystem("Smoke");
			m_heavyParticles = ParticleFactory.Instance().CreateParticleSystem("HeavySmoke");

			m_insaneParticles = ParticleFactory.Instance().CreateParticleSystem("InsaneSmoke");
			m_goldGlitter = ParticleFactory.Instance().CreateParticleSystem("GoldGlitter");

			m_waves = ParticleFactory.Instance().CreateParticleSystem("Waves");
			m_pickupParticle = ParticleFactory.Instance().CreateParticleSystem("Pickup");
			m_hitParticle = ParticleFactory.Instance().CreateParticleSystem("Hit");
			m_fireParticle = ParticleFactory.Instance().CreateParticleSystem("Fire");
			m_healParticle = ParticleFactory.Instance().CreateParticleSystem("PickupHearts");
			m_powerUpParticle = ParticleFactory.Instance().CreateParticleSystem("PoweredUp");
			m_speedUpParticle = ParticleFactory.Instance().CreateParticleSystem("SpeederederUp");
			m_spawnPoff = ParticleFactory.Instance().CreateParticleSystem("SpawnPoff");

			m_lightParticles.Stop();
			m_heavyParticles.Stop();
			m_insaneParticles.Stop();
			m_goldGlitter.Stop();
			m_pickupParticle.Stop();
			m_hitParticle.Stop();
			m_fireParticle.Stop();
			m_healParticle.Stop();
			m_powerUpParticle.Stop();
			m_spawnPoff.Stop();

			// Statusbar
			m_statusBar.Cargo = 0;
			m_statusBar.Health = this.m_health;
			m_statusBar.SetMaxHealth(this.m_health);
			m_statusBar.SetMaxCargo( this.m_treasure.Capacity );
			// The bar is kept off-screen until the first Update places it under the ship.
			m_statusBar.Position = new Vector2(-1000, -1000);

			m_transferPaths = new List<Spline>();
		}

		public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
		{
			foreach(Cannon cannon in m_cannons)
				cannon.Initialize(graphicsDevice, contentManager);

			string textureName = "Textures\\Player\\Player" + (this.GamePadID + 1) + "_marker_spawn";
			Texture2D spawnTexture = contentManager.Load<Texture2D>(textureName);
			ImageObject spawnObject = new ImageObject(spawnTexture, Vector2.Zero, new Vector2(spawnTexture.Width/2.0f, spawnTexture.Height + (14)));
			m_spawnIndication = new BlinkingObject(spawnObject, 0.6f, 0.1f, 0.02f);

			m_transferAnimation = AnimationFactory.GetInstance().GetAnimation("Rotate_Coin");
		}
		
		/// <summary>
		/// Requests the ship to move in a specific direction.
		/// </summary>
		/// <param name="direction"></param>
		public void Move(Vector2 direction, float scale)
		{
			m_turning = true;
			m_requestedDirection = direction;
			// The argument to Acos assumes both vectors are unit length.
			m_requestedAngleDifference = (float)Math.Acos(Vector2.Dot(m_direction, m_requestedDirection));
			
			// Compute the sign of the angle. Negative if direction is left.
			float sign = Vector2.Dot(new Vector2(-m_direction.Y,m_direction.X), direction);

			if(sign < 0)
				m_turnSpeed = -(m_maxTurnSpeed);
			else if(sign > 0)
				m_turnSpeed = m_maxTurnSpeed;

			// Update clears m_requestedSpeed and m_turning every frame, so Move must be called
			// each frame to keep the ship moving.
			m_requestedSpeed = m_maxSpeed * scale;
		}

		/// <summary>
		/// Request to do an action in the island you are currently in.
		/// </summary>
		public void DoAction()
		{
			// If the player is not inside an island or if it's dead, then return as if nothing happened.
			if (m_currentZone == null || m_health <= 0)
			{
				return;
			}

			int treasureAmount = this.m_treasure.Value;

			this.m_currentZone.DoAction(this);

			// If the player cannot take or give any more treasure, the NotifyCooldown is set in the ship. While the NotifyCooldown > 0 no notification is sent.
			if (this.m_treasure.Value == this.m_treasure.Capacity && m_cargoFullCooldown <= 0)
			{
				m_cargoFullCooldown = m_startForCargoFullCooldown;
				FloatingText.Spawn("CargoFull", m_position);
				SoundMoneyFull();
			}
			// If the player's treasure value has increased.
			else if (this.m_treasure.Value > treasureAmount)
			{
				SoundMoneyTransfer();
				CreateTransferLootEffect( true );
			}
			// If the player's treasure value has decreased.
			else if (this.m_treasure.Value < treasureAmount)
			{
				SoundMoneyUnload();
				CreateTransferLootEffect( false );
			}
		}

		private void CreateTransferLootEffect( bool loading )
		{
			TransferLoot transferLoot;

			if ( loading )
			{
				// Create the 3 point path
				Spline path = new Spline();
				path.AddPoint( m_currentZone.Position );
				path.AddPoint( GetTransferPathMidPoint() );
				path.AddPoint( m_position );
				path.CalculateTangents();

				// Create animation
				transferLoot = new TransferLoot(m_transferAnimation, path, this, 0f, 1f);

				// Only loading paths are tracked, because their last point must follow the moving
				// ship in Update. Unloading paths end at the island. Entries stay until
				// RemoveTransferPath is called.
				m_transferPaths.Add( path );
			}
			else
			{
				// Create the 3 point path
				Spline path = new Spline();
				path.AddPoint( m_position );
				path.AddPoint( GetTransferPathMidPoint() );
				path.AddPoint( m_currentZone.Position );
				path.CalculateTangents();

				// Create animation
				transferLoot = new TransferLoot(m_transferAnimation, path, this, 0f, 1f);
			}
			
			PiratefishGame.CurrentState.AddObject( transferLoot );
		}

		private Vector2 GetTransferPathMidPoint()
		{
			Vector2 directionTempVector = ( m_currentZone.Position - m_position );
			Vector2 midPoint = m_position + ( directionTempVector / 2f); // Half way in the path between ship and island
			// The bend grows with distance up to 150 units and never drops below 5%. For an island
			// 300 units to the right, the scalar is 2, which clamps to 1. The dot is 1, so the
			// midpoint moves 50 units along -Y. A purely vertical path (dot 0) stays straight.
			float distanceScalarInBeginning = directionTempVector.Length() / 150f; // Number choosen by experiment
			distanceScalarInBeginning = Math.Min( 1f , Math.Max ( 0.05f , distanceScalarInBeginning ) );
			directionTempVector.Normalize();
			Vector2 distanceVector = new Vector2( -directionTempVector.Y, directionTempVector.X);
			float dotProdOfXAxisAndDirection = Vector2.Dot( directionTempVector, Vector2.UnitX );
			midPoint = midPoint - distanceVector * ( 50f * (dotProdOfXAxisAndDirection * distanceScalarInBeginning ) ) ; // Number choosen by experiment

			return midPoint;
		}

		public void RemoveTransferPath( Spline path )
		{
			m_transferPaths.Remove( path );
		}

		/// <summary>
		/// Fires all cannons
		/// </summary>
		public void Fire()
		{
			// The strict `>` on reload time means the ship fires only after a full reload, and
			// never while dead or sinking.
			if(m_lastShot <= m_reloadTime || m_health <= 0)
				return;

			Matrix rotation = Matrix.CreateRotationZ(m_angle);
			
			foreach(Cannon cannon in m_cannons)
				cannon.Fire(ref m_direction, ref rotation, m_poweredUp);

			// Send update to gamestats.
			GameStats.Fire(this, m_cannons.Count);

			m_lastShot = 0f;

			if(m_poweredUp)
			{
				AudioManager.Instance().PlaySound("Cannon_Powerblast");
				SetVibration(0.6f);
			}
			else
			{
				AudioManager.Instance().PlaySound("Cannon_Blast");
				SetVibration(0.3f);
			}
		}
		
		public override void Update(float deltaTime)
		{
			if(m_spawnIndication.Enabled)
			{
				m_spawnIndication.Position = m_position;
				m_spawnIndication.Update(deltaTime);
				m_spawnPoff.Update(deltaTime);

				// The marker is switched off only during an invisible blink phase, once the blink
				// interval has shrunk below 0.25.
				if(m_spawnIndication.BlinkTime < 0.25f && !m_spawnIndication.Visible)
				{
					m_spawnIndication.Enabled = false;
					m_spawnIndication.Visible = false;
					m_spawnPoff.Reset();
					m_spawnPoff.Stop();
				}
			}

			if(m_respawning)
			{
				m_animation.Update(deltaTime);

				// The sinking animation plays until it wraps back to frame 0, and only then does
				// the ship respawn.
				if (m_animation.NextFrame == 0)
				{
					m_respawning = false;
					m_animation = m_baseAnimation;
					Respawn();
					MakeSmokes();
				}
			}

			if (!m_respawning)
			{
				// Shooting reload
				if(m_lastShot <= m_reloadTime)
				{
					m_lastShot += deltaTime;
				}

				// Movement
				m_speed = m_requestedSpeed;
				// The heading is copied before the turn below, so this frame moves along the old
				// heading.
				Vector2 velocity = m_direction;
				
				// Check if the players are colliding with the terrain
				Vector2 reactingForce = Vector2.Zero;
				if(m_activeCollisions.Count > 0)
				{
					foreach(CollisionObject col in m_activeCollisions)
					{
						Vector2 distance = col.Position - m_collidableArea.Position;
						float length = distance.Length();

						float mergedRadiuses = col.Radius + m_collidableArea.Radius;
						if(length <= mergedRadiuses)
						{
							distance.Normalize();
							// This adds a unit push away from each overlapping solid. Several
							// overlaps are summed and then normalised into one direction.
							reactingForce = reactingForce - distance;
						}
					}
				}

				// Check that the object isn't out of the map
				if(m_position.X - m_collidableArea.Radius < 0)
				{
					m_position.X = m_collidableArea.Radius;
				}

				if(m_position.X + m_collidableArea.Radius > 1280f)
				{
					m_position.X = 1280f - m_collidableArea.Radius;
				}

				if(m_position.Y - m_collidableArea.Radius < 0)
				{
					m_position.Y = m_collidableArea.Radius;
				}

				if(m_position.Y + m_collidableArea.Radius > 720f)
				{
					m_position.Y = 720f - m_collidableArea.Radius;
				}

				// Move the object from terrain
				if(reactingForce.LengthSquared() > 0f)
				{
					reactingForce.Normalize();
					// The push is 1.1 times max speed, so at full speed it is faster than forward
					// movement and the ship is pushed out of the solid.
					this.Position = this.Position + (reactingForce * m_maxSpeed * deltaTime * m_speedMultiplier * 1.1f);
				}

				// Manage requested turns
				if(m_turning)
				{
					// If one step would overshoot the requested angle, the heading snaps to the
					// requested direction instead. The remaining difference is recomputed by Move
					// each frame.
					if((m_requestedAngleDifference - Math.Abs(m_turnSpeed) * deltaTime) >= 0)
					{
						m_direction = Vector2.Transform(m_direction, Matrix.CreateRotationZ(m_turnSpeed * deltaTime));
						m_direction.Normalize();
					}
					else
					{
						m_direction = m_requestedDirection;
					}

					m_turning = false;
				}

				// Calculate the ship angle
				m_angle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX,m_direction));
			
				if(Vector2.Dot(Vector2.UnitY, m_direction) < 0)
					m_angle = -m_angle;

				// Change position
				this.Position = this.Position + velocity * m_speed * deltaTime * m_speedMultiplier;
				m_requestedSpeed = 0f; // reset speed
				// The sail or hull animation only advances while the ship is moving.
				if(m_speed != 0f) m_animation.Update(deltaTime);
			}

			// Update transferPaths
			foreach ( Spline path in m_transferPaths )
			{
				// Point 2 is the ship end of a loading path.
				path.ChangePoint( 2, m_position );
			}

			// We need effects
			m_lightParticles.Position = m_position;
			m_lightParticles.Update(deltaTime);
			m_heavyParticles.Position = m_position;
			m_heavyParticles.Update(deltaTime);
			m_insaneParticles.Position = m_position;
			m_insaneParticles.Update(deltaTime);
			m_goldGlitter.Position = m_position;
			m_goldGlitter.Update(deltaTime);

			if(m_treasure.Value == 0)
			{
				m_goldGlitter.Stop();
			}
			else
			{
				m_goldGlitter.Start();
				// The emission rate scales with how full the hold is, for example 15/30 × 20 = 10.
				// The float cast avoids integer division.
				m_goldGlitter.GetEmitter(0).EmissionRate = (float)m_treasure.Value / m_treasure.Capacity * 20f;
			}
			
			// Heal while inside an island area
			float oldHealthCharge;
			if(m_currentZone != null)
			{
				// Healing only applies between 1 and 11 health. A dead ship does not heal, and a
				// full ship has nothing to heal.
				if(m_health > 0 && m_health < 12)
				{
					// Hearts are emitting from the ship.
					oldHealthCharge = m_healthCharge;
					m_currentZone.InArea(this, deltaTime);

					// Only restart particle if we are gaining health. Only in beginning.
					if (oldHealthCharge != m_healthCharge)
					{
						m_healParticle.Start();
						m_healParticle.Position = m_position;
					}

					// One whole point of charge becomes one health point, and any fraction carries
					// over to later frames.
					if(m_healthCharge >= 1)
					{
						
						GameStats.Heal(this, 1);
						m_health++;
						m_healthCharge -= 1;
						MakeSmokes();		
					}
				}
				else
				{
					m_healParticle.Stop();
				}

			}
			else
			{
				// Leaving the island area discards any partly built charge.
				m_healthCharge = 0;
				m_healParticle.Stop();
			}

			m_healParticle.Update(deltaTime);
			
			m_waves.Position = m_position;
			m_waves.Angle = m_angle;
			m_waves.Transformation = Matrix.CreateRotationZ(m_angle);
			m_waves.Update(deltaTime);
			
			m_cargoFullCooldown -= deltaTime;
			
			m_pickupParticle.Update(deltaTime);
			m_hitParticle.Update(deltaTime);
			m_fireParticle.Update(deltaTime);

			// Statusbar
			m_statusBar.Position = m_position + new Vector2(-20, 25);
			m_statusBar.Cargo = m_treasure.Value;
			m_statusBar.SetMaxCargo( m_treasure.Capacity );
			m_statusBar.Health = m_health;

			m_powerUpParticle.Update(deltaTime);
			m_powerUpParticle.Position = m_position;
			m_speedUpParticle.Position = m_position;
			m_speedUpParticle.Update(deltaTime);
			if ( m_spedUp )
			{
				if ( m_speed > 0 )
				{
					if ( m_speed_paused )
					{
						m_speedUpParticle.Start();
					}
					RandomData angleData = new RandomData();
					angleData.baseValue = m_angle;
					m_speedUpParticle.GetEmitter(0).Angle = angleData;
				}
				else
				{
					m_speedUpParticle.Finishup();
					m_speed_paused = true;
				}
			}

			if(m_vibrationTime > 0f)
			{
				m_vibrationTime -= deltaTime;
				if(m_vibrationTime <= 0f)
					SetVibration(0f);
			}
		}
		
		public override void Draw(ref SpriteBatch spriteBatch)
		{
			m_waves.Draw(ref spriteBatch);
			m_animation.Draw(spriteBatch, m_position, m_angle, m_origin, 1f);
			m_insaneParticles.Draw(ref spriteBatch);
			m_heavyParticles.Draw(ref spriteBatch);
			m_lightParticles.Draw(ref spriteBatch);
			m_pickupParticle.Draw(ref spriteBatch);
			m_hitParticle.Draw(ref spriteBatch);
			m_fireParticle.Draw(ref spriteBatch);
			m_goldGlitter.Draw(ref spriteBatch);
			m_healParticle.Draw(ref spriteBatch);
			m_powerUpParticle.Draw(ref spriteBatch);
			if ( m_spedUp )
			{
				m_speedUpParticle.Draw(ref spriteBatch);
			}

			m_spawnPoff.Draw(ref spriteBatch);

			if(m_spawnIndication.Visible)
				m_spawnIndication.Draw(ref spriteBatch);
		}

		/// <summary>
		/// Triggers when the ship is in the trigger area
		/// </summary>
		/// <param name="trigger">Trigger that triggered this</param>
		/// <param name="collisionObject">Other colliding object</param>
		/// <param name="strategy">Island that the player is stealing in</param>
		public void OnTriggeredArea(IslandTrigger trigger, CollisionObject collisionObject, IslandStrategy strategy)
		{
			// Matching the position shows that this ship's own collision object is the one that
			// entered.
			if(m_collidableArea.Position == collisionObject.Position)
			{
				m_currentZone = strategy;
				m_zoneCircles++;
			}
		}

		/// <summary>
		/// Triggers when the ship is exiting from the trigger area
		/// </summary>
		/// <param name="trigger">Trigger that triggered this</param>
		/// <param name="collisionObject">Other colliding object</param>
		/// <param name="strategy">Island that the player is stealing in</param>
		public void OffTriggeredArea(IslandTrigger trigger, CollisionObject collisionObject, IslandStrategy strategy)
		{
			// The counter only decreases for this ship's own object. The zone changes only when
			// the last overlapping trigger circle of the island is left.
			if(m_collidableArea.Position == collisionObject.Position && --m_zoneCircles == 0)
				m_currentZone = strategy;
		}

		/// <summary>
		/// Triggers when the ship is in the trigger area
		/// </summary>
		/// <param name="trigger">Trigger that triggered this</param>
		/// <param name="collisionObject">Other colliding object</param>
		public void OnTriggeredSolid(Trigger trigger, CollisionObject collisionObject)
		{
			// Only solid objects are added, and Remove on an object that is not in the list
			// changes nothing.
			if(collisionObject.Solid)
				m_activeCollisions.Add(collisionObject);
		}

		/// <summary>
		/// Triggers when the ship is exiting from the trigger area
		/// </summary>
		/// <param name="trigger">Trigger that triggered this</param>
		/// <param name="collisionObject">Other colliding object</param>
		public void OffTriggeredSolid(Trigger trigger, CollisionObject collisionObject)
		{
			m_activeCollisions.Remove(collisionObject);
		}
		
		/// <summary>
		/// Damage the Ship. If the Ship is destroyed it is dropping half its treasure.
		/// </summary>
		public void Damage(Ship theEvilOne)
		{
			m_health -= 1;

			GameStats.TakeDamage(this, 1);
			
			MakeSmokes();
			
			m_hitParticle.Position = m_position;
			m_hitParticle.Restart();

			// The exact `== 0` means the sinking sequence starts only on the hit that takes the
			// last health point.
			if(m_health == 0)
			{
				if(theEvilOne != null)
				{
					GameStats.KilledOnePlayer(theEvilOne);
				}

				// Disable the collision
				m_collidableArea.Enabled = false;

				// Spawn cargo if there is enough treasure to split
				if(m_treasure.Value >= 2)
				{
					// Half the treasure drops, rounded down, for example 7 gives a cargo of 3. The
					// rest is lost by Empty below.
					Cargo cargo = new Cargo(m_position, m_cargoRadius, m_treasure.Value / 2);
					
					// Create an illusion of a more pretty cargo layering
					cargo.DrawOrder = this.DrawOrder - 1;

					PiratefishGame.CurrentState.AddObject(cargo);
				}
				
				m_treasure.Empty();
				m_lightParticles.Stop();
				m_heavyParticles.Stop();
				m_insaneParticles.Stop();
				m_powerUpParticle.Stop();
				m_powerUpParticle.Reset();
				m_speedUpParticle.Stop();

				m_respawning = true;
				m_animation = AnimationFactory.GetInstance().GetAnimation("ShipSinking");

				m_fireParticle.Position = m_position;
				m_fireParticle.Restart();

				AudioManager.Instance().PlaySound("Damage_Screams");
				SetVibration(0.9f);
			}
			else
			{
				SetVibration(0.5f);
			}
		}

		/// <summary>
		/// Make smoke from the ship if it's badly damaged
		/// </summary>
		private void MakeSmokes()
		{
			// Smoke levels by health: below 3 heavy smoke, 3–5 medium, 6–8 light, 9–12 none.
			if(m_health < 3)
			{
				m_insaneParticles.Start();
				m_heavyParticles.Stop();
				m_lightParticles.Stop();
			}
			else if(m_health < 6)
			{
				m_insaneParticles.Stop();
				m_heavyParticles.Start();
				m_lightParticles.Stop();
			}
			else if(m_health < 9)
			{
				m_insaneParticles.Stop();
				m_heavyParticles.Stop();
				m_lightParticles.Start();
			}
			else if(m_health <= 12)
			{
				m_insaneParticles.Stop();
				m_heavyParticles.Stop();
				m_lightParticles.Stop();
			}
		}
		
		/// <summary>
		/// Respawn the ship and heal it
		/// </summary>
		private void Respawn()
		{
			Position = Level.GetSpawn(m_playerID);
			m_direction = Level.GetStartDirection(m_playerID);
			m_angle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX,m_direction));

			if(Vector2.Dot(Vector2.UnitY, m_direction) < 0)
				m_angle = -m_angle;

			m_collidableArea.Enabled = true;
			m_health = 12;

			// The marker exists only after LoadContent, so the Respawn call from Initialize may
			// come before it.
			if(m_spawnIndication != null)
			{
				m_spawnIndication.Enabled = true;
				m_spawnIndication.Visible = true;
				m_spawnIndication.BlinkTime = 0.6f;
				m_spawnIndication.Speed = 0.1f;
				m_spawnIndication.Acceleration = 0.02f;
				m_spawnIndication.Position = m_position;
				
				m_spawnPoff.Position = m_position;
				m_spawnPoff.Angle = m_angle;
				m_spawnPoff.Reset();
				m_spawnPoff.Start();

				// Immediately get spawn poff on the screen
				m_spawnPoff.Update((1000f/60f)/1000f);
			}

			// Cancel powerups
			m_poweredUp = false;
			m_speedMultiplier = 1f;
			m_spedUp = false;

			AudioManager.Instance().PlaySound("Respawn");
		}

		/// <summary>
		/// Heal the ship.
		/// </summary>
		/// <param name="health">How much you want to heal.</param>
		public void Heal(int health)
		{
			AudioManager.Instance().PlaySound("Pickup_Repairs");
			m_health += health;

			// Health is clamped to 0..12, which keeps a negative heal from going below zero.
			if(m_health > 12)
				m_health = 12;

			if(m_health < 0)
				m_health = 0;

			// Make less smokes
			MakeSmokes();
		}

		/// <summary>
		/// Upgrade the cargo size for the ship.
		/// </summary>
		/// <param name="size">How much you want to increase the cargo.</param>
		public void UpgradeCargo(int size)
		{
			m_treasure.Capacity = m_treasure.Capacity + size;			
		}

		private static void SoundMoneyUnload()
		{
			AudioManager.Instance().PlaySound("Treasure_Unload");
		}

		private static void SoundMoneyFull()
		{
			AudioManager.Instance().PlaySound("Treasure_Full");
		}

		private void SoundMoneyTransfer()
		{
			if ( m_random.Next(2) == 1 )
				AudioManager.Instance().PlaySound("Treasure_Load_1");
			else
				AudioManager.Instance().PlaySound("Treasure_Load_2");
		}

		/// <summary>
		/// Spawn the pickup particle at a specific place
		/// </summary>
		/// <param name="pos">Position to spawn at</param>
		public void PickupParticle(Vector2 pos)
		{
			m_pickupParticle.Position = pos;
			m_pickupParticle.Restart();
		}

		/// <summary>
		/// Speed up the ship. A reference counter keeps track of how many speed powerups
		/// are active, so the speed stays until the counter is back at zero.
		/// </summary>
		/// <param name="speedValue">How fast to speed up</param>
		public void SpeedUp(float speedValue)
		{
			// When several speed-ups overlap, the last multiplier wins. The counter only decides
			// when the effect ends.
			m_speedMultiplier = speedValue;
			m_speedCountRef++;
			m_spedUp = true;
		}

		/// <summary>
		/// Speed down from the speed-x2, will deactivate when there are no more speed powerups active.
		/// </summary>
		public void SpeedDown()
		{
			m_speedCountRef--;
			
			if(m_speedCountRef == 0)
			{
				m_speedMultiplier = 1f;
				m_spedUp = false;
			}
		}

		/// <summary>
		/// Set the vibration on the GamePad.
		/// </summary>
		/// <param name="force">How strong you want the vibration.</param>
		private void SetVibration(float force)
		{
			GamePad.SetVibration((PlayerIndex)this.GamePadID, force, force);
			// The vibration lasts 0.2 s plus half the force, for example 0.6 gives 0.5 s.
			// GamePadID must be 0..3 to map to a PlayerIndex.
			m_vibrationTime = 0.2f + force / 2f;
		}

		/// <summary>
		/// Powers up the cannons.
		/// </summary>
		internal void PowerUp()
		{
			m_poweredUp = true;
			m_powerUpParticle.Start();

			// Increment reference counter
			m_powerCountRef++;
		}

		/// <summary>
		/// Powers down the cannons.
		/// </summary>
		internal void PowerDown()
		{
			// Decrement the reference counter
			m_powerCountRef--;

			// The power-up ends only when every PowerUp call has been matched by a PowerDown.
			if(m_powerCountRef == 0)
			{
				m_poweredUp = false;
				m_powerUpParticle.Stop();
				m_powerUpParticle.Reset();
			}
		}
	}
}
