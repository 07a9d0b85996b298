/*
 * Draws a small health and cargo gauge from one-pixel texture slices: a frame 40 slices wide with
 * end caps, plus a health row and a cargo row, each filled in proportion to current over maximum.
 * The textures are static and shared, so the static LoadContent must run once before any bar
 * draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk {
	class StatusBar : GameObject {
		#region Variables
		static Texture2D m_frameSide, m_frameMiddle, m_health, m_cargo;
		int m_barLength;
		Vector2 m_position;
		float m_healthCurrent, m_healthMax, m_cargoCurrent, m_cargoMax;
		#endregion

		#region Constructor

		public StatusBar()
		{
			m_barLength = 40;
		}

		#endregion
		#region Properties
		public static void LoadContent(ContentManager contentManager)
		{
			m_frameSide = contentManager.Load<Texture2D>("Textures\\Hud_Frame_Side");
			m_frameMiddle = contentManager.Load<Texture2D>("Textures\\Hud_Frame_Middle");
			m_health = contentManager.Load<Texture2D>("Textures\\Hud_Health");
			m_cargo = contentManager.Load<Texture2D>("Textures\\Hud_Cargo");
		}

		public Vector2 Position { get { return m_position; } set { m_position = value; } }
		public float Health { get { return m_healthCurrent; } set { m_healthCurrent = value; } }
		public float Cargo { get { return m_cargoCurrent; } set { m_cargoCurrent = value; } }

		#endregion
		#region Methods
		public void SetMaxHealth(float value)
		{
			m_healthMax = value;
		}

		public void SetMaxCargo(float value)
		{
			m_cargoMax = value;
		}
		#endregion
		#region Draw
		public override void Draw(ref SpriteBatch batch) {
			//Frame
			batch.Draw(m_frameSide, m_position, Color.White);
			// The frame's middle is 40 slices, each stepped one pixel right, between the left cap
			// at the position and the right cap 40 pixels over.
			Vector2 position = m_position;
			for(int i = 0; i < m_barLength; i++){
				position.X += 1;
				batch.Draw(m_frameMiddle, position, Color.White);
			}
			//Only render if there is something to show

			//Health
			if(m_healthCurrent > 0) {
				position = m_position;
				position.Y += 1;
				// Fill length in slices is one less than the proportional length, e.g. 50 of 100
				// health gives 40 x 0.5 - 1 = 19 slices at x+1 to x+19, and full health gives 39.
				float width = (m_barLength * (m_healthCurrent / m_healthMax)) - 1;
				for(int i = 0; i < width; i++) {
					position.X += 1;
					batch.Draw(m_health, position, Color.White);
				}
			}

			//Cargo
			if(m_cargoCurrent > 0) {
				position = m_position;
				position.Y += 9;
				float width = (m_barLength * (m_cargoCurrent / m_cargoMax)) - 1;
				for(int i = 0; i < width; i++) {
					position.X += 1;
					batch.Draw(m_cargo, position, Color.White);
				}
			}
			position = m_position;
			position.X += m_barLength;
			batch.Draw(m_frameSide, position, Color.White);
		}
		#endregion

	}
}
