/*
 * Pre-match menu where any active player's gamepad picks the match length (1 to 9 minutes) and the
 * pickup frequency (five settings), then starts a new game. Enter has three outcomes driven by
 * GameSettings flags. A rematch skips the menu and restarts with the previously chosen length,
 * game over steps back to the previous state, and otherwise the menu resets and subscribes to
 * button presses of all four gamepads, which Exit unsubscribes. LoadContent must run before Enter,
 * since Enter sets a frame on an animation it creates. GameTime doubles as a flag: Draw shows
 * nothing while it is positive.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Piratfisk.Pickups;

namespace Piratfisk
{
	class SetTimeState : State
	{
		private Texture2D m_background, m_overlay, m_marker;
		private Animation m_minutesAnim, m_minutesLeftArrow, m_minutesRightArrow, m_pickupAnim,
			m_pickupLeftArrow, m_pickupRightArrow;
		private Vector2 m_markerPos, m_minutesPos, m_minutesLeftArrowPos, m_minutesRightArrowPos,
			m_pickupPos, m_pickupLeftArrowPos, m_pickupRightArrowPos;
		/// <summary>
		/// Seconds left for each row's arrow highlight; m_arrowTime is the full highlight length.
		/// </summary>
		private float m_minutesArrowCounter, m_pickupArrowCounter, m_arrowTime, m_gamepadCounter;
		/// <summary>
		/// False selects the minutes row, true the pickup-frequency row.
		/// </summary>
		private bool m_focus;
		private int m_minutes;

		Texture2D m_buttonA, m_buttonB;
		Texture2D m_continueTexture, m_backTexture;
		Vector2 m_continuePosition, m_backPosition, m_buttonAPosition, m_buttonBPosition;


		#region Enter / Exit

		public SetTimeState(GraphicsDevice graphicsDevice, ContentManager contentManager)
			: base(graphicsDevice, contentManager)
		{
			
		}

		public override void Enter()
		{
			if (GameSettings.Rematch)
			{
				GameSettings.GameOver = false;
				// Both flags are cleared here so that re-entering this state after the next game
				// reads fresh values.
				GameSettings.Rematch = false;
				// Restores the match length from the seconds stored by the last InputEnter, so a
				// rematch keeps the chosen length.
				GameSettings.GameTime = TimeSpan.FromSeconds( GameSettings.SetGameTime );
				GameState gameState = new GameState( m_graphicsDevice, m_contentManager );
				PiratefishGame.NextState( new States.GameStateController( gameState, this.GraphicsDevice, this.ContentManager ) );
			}
			else if (GameSettings.GameOver)
			{
				// Game over with no rematch returns to the previous state; GameTime is zeroed so
				// this menu draws again if it is shown later.
				PiratefishGame.PreviousState();
				GameSettings.GameTime = TimeSpan.Zero;
			}
			else
			{
				GameSettings.GameTime = TimeSpan.Zero;

				// some variables for this menu
				m_minutes = 3;
				// Frame index equals the minute count, as InputLeft and InputRight keep them in
				// step.
				m_minutesAnim.CurrentFrame = 3;

				m_markerPos.X = 200;
				m_markerPos.Y = 355;

				m_minutesPos.X = 871;
				m_minutesPos.Y = 343;

				m_minutesLeftArrowPos.X = 836;
				m_minutesLeftArrowPos.Y = 341;

				m_minutesRightArrowPos.X = 941;
				m_minutesRightArrowPos.Y = 341;

				m_pickupPos.X = 800;
				m_pickupPos.Y = 427;

				m_pickupLeftArrowPos.X = 760;
				m_pickupLeftArrowPos.Y = 420;

				m_pickupRightArrowPos.X = 1014;
				m_pickupRightArrowPos.Y = 420;

				m_minutesArrowCounter = m_pickupArrowCounter = 0;
				m_arrowTime = 0.2f;
				m_gamepadCounter = 0.0f;


				// Every gamepad is subscribed; Input then ignores those of inactive players.
				for (int i = 0; i < 4; i++)
				{
					EventGamepad.FromGamepadID(i).ButtonPress += Input;
				}
			}
		}

		public override void Exit()
		{
			// Removes the handlers added in Enter so the menu no longer reacts to button presses
			// once left.
			for (int i = 0; i < 4; i++)
			{
				EventGamepad.FromGamepadID(i).ButtonPress -= Input;
			}
			base.Exit();
		}

		public override void OnPush()
		{
			base.OnPush();
			// Positions of the Back and Continue prompts and their button icons, in screen pixels.
			m_backPosition = new Vector2(1130, 604);
			m_buttonBPosition = new Vector2(1075, 593);
			m_continuePosition = new Vector2(1060, 640);
			m_buttonAPosition = new Vector2(1005, 629);
		}

		public override void OnPop()
		{
			base.OnPop();
		}

		#endregion

		#region Content

		public override void LoadContent()
		{
			m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\MenuBackground");
			m_overlay = m_contentManager.Load<Texture2D>("Textures\\Menu\\SetTime");
			m_marker = m_contentManager.Load<Texture2D>("Textures\\Menu\\OptionMenu_marker");

			m_minutesAnim = AnimationFactory.GetInstance().GetAnimation("numbers");
			// Paused so the animations act as frame pickers: the frame shown only changes when the
			// code sets CurrentFrame.
			m_minutesAnim.Paused = true;
			m_pickupAnim = AnimationFactory.GetInstance().GetAnimation("pickupFrequency");
			m_pickupAnim.Paused = true;
			// Pickup frequency starts on frame 2, the middle of 0..4.
			m_pickupAnim.CurrentFrame = 2;

			m_minutesLeftArrow = AnimationFactory.GetInstance().GetAnimation("leftArrow");
			m_minutesRightArrow = AnimationFactory.GetInstance().GetAnimation("rightArrow");
			m_pickupLeftArrow = AnimationFactory.GetInstance().GetAnimation("leftArrow");
			m_pickupRightArrow = AnimationFactory.GetInstance().GetAnimation("rightArrow");
			m_continueTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Continue");
			m_backTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Back");
			m_buttonA = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Abutton_small_coloured");
			m_buttonB = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Bbutton_small_coloured");
			base.LoadContent();
		}


		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		#endregion
		#region Methods

		public override void Update(float deltaTime)
		{
			// The marker moves between the two rows' heights, 430 for pickup frequency and 355 for
			// minutes.
			if (m_focus)
			{
				m_markerPos.Y = 430;
			}
			else
			{
				m_markerPos.Y = 355;
			}

			// Counting stops once the counter goes negative, so the arrows reset to their
			// unhighlighted frame 0 only once per press.
			if (m_minutesArrowCounter >= 0)
			{
				m_minutesArrowCounter -= deltaTime;
				if (m_minutesArrowCounter < 0)
				{
					m_minutesLeftArrow.CurrentFrame = 0;
					m_minutesRightArrow.CurrentFrame = 0;
				}
			}
			if (m_pickupArrowCounter >= 0)
			{
				m_pickupArrowCounter -= deltaTime;
				if (m_pickupArrowCounter < 0)
				{
					m_pickupLeftArrow.CurrentFrame = 0;
					m_pickupRightArrow.CurrentFrame = 0;
				}
			}

			base.Update(deltaTime);
		}

		public override void Draw(ref SpriteBatch spriteBatch)
		{
			// A positive GameTime is set just before a game is started from this state, so the
			// menu is hidden then.
			if (GameSettings.GameTime.TotalSeconds > 0)
				return;
			base.Draw(ref spriteBatch);
			spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
			spriteBatch.Draw(m_overlay, Vector2.Zero, Color.White);
			m_minutesLeftArrow.Draw(spriteBatch, m_minutesLeftArrowPos, 0, Vector2.Zero, 1);
			m_minutesAnim.Draw(spriteBatch, m_minutesPos, 0, Vector2.Zero, 1);
			m_minutesRightArrow.Draw(spriteBatch, m_minutesRightArrowPos, 0, Vector2.Zero, 1);
			m_pickupLeftArrow.Draw(spriteBatch, m_pickupLeftArrowPos, 0, Vector2.Zero, 1);
			m_pickupAnim.Draw(spriteBatch, m_pickupPos, 0, Vector2.Zero, 1);
			m_pickupRightArrow.Draw(spriteBatch, m_pickupRightArrowPos, 0, Vector2.Zero, 1);
			spriteBatch.Draw(m_marker, m_markerPos, Color.White);
			spriteBatch.Draw(m_backTexture, m_backPosition, Color.White);
			spriteBatch.Draw(m_buttonB, m_buttonBPosition, Color.White);
			spriteBatch.Draw(m_continueTexture, m_continuePosition, Color.White);
			spriteBatch.Draw(m_buttonA, m_buttonAPosition, Color.White);
		}

		#endregion
		#region Events

		private void Input(Object sender, InputEventArgs e)
		{
			// Only gamepads of active players, indexed by gamepad ID, drive the menu.
			if (GameSettings.ActivePlayers[e.State.GamepadID])
			{
				switch (e.ButtonInfo.Button)
				{
					case ButtonType.A:
						InputEnter();
						break;
					case ButtonType.B:
						InputEscape();
						break;
					case ButtonType.Start:
						InputEnter();
						break;
					case ButtonType.Back:
						InputEscape();
						break;
					case ButtonType.Up:
						InputUp();
						break;
					case ButtonType.Left:
						InputLeft();
						break;
					case ButtonType.Right:
						InputRight();
						break;
					case ButtonType.Down:
						InputDown();
						break;
				}
			}
		}

		private void InputRight()
        {
            AudioManager.Instance().PlaySound("Menu_Select");
            if (!m_focus)
            {
                // Minutes wrap within 1..9: pressing right on 9 goes to 1.
                if (m_minutes < 9)
                {
                    m_minutes++;
                }
                else
                {
                    m_minutes = 1;
                }
                m_minutesAnim.CurrentFrame = m_minutes;
                m_minutesArrowCounter = m_arrowTime;
                m_minutesRightArrow.CurrentFrame = 1;
                m_minutesLeftArrow.CurrentFrame = 0;
            }
            else
            {
                m_pickupAnim.CurrentFrame += 1;
                // Pickup frequency cycles over frames 0..4, e.g. 4 + 1 = 5 wraps to 0.
                m_pickupAnim.CurrentFrame = m_pickupAnim.CurrentFrame % 5;
                m_pickupArrowCounter = m_arrowTime;
                m_pickupRightArrow.CurrentFrame = 1;
                m_pickupLeftArrow.CurrentFrame = 0;
            }
        }

        private void InputLeft()
        {
            AudioManager.Instance().PlaySound("Menu_Select");
            if (!m_focus)
            {
                // Pressing left on 1 wraps to 9.
                if (m_minutes > 1)
                {
                    m_minutes--;
                }
                else
                {
                    m_minutes = 9;
                }
                m_minutesAnim.CurrentFrame = m_minutes;
                m_minutesArrowCounter = m_arrowTime;
                m_minutesLeftArrow.CurrentFrame = 1;
                m_minutesRightArrow.CurrentFrame = 0;
            }
            else
            {
                // wrap around (if started with 0, frame 7 should appear, which does not exist, so jump to 4)
                m_pickupAnim.CurrentFrame -= 1;
                // Any frame above 4 after the decrement is clamped to 4, keeping the value within
                // the five frames InputRight cycles through.
                if (m_pickupAnim.CurrentFrame > 4)
                {
                    m_pickupAnim.CurrentFrame = 4;
                }
                m_pickupArrowCounter = m_arrowTime;
                m_pickupLeftArrow.CurrentFrame = 1;
                m_pickupRightArrow.CurrentFrame = 0;
            }

        }

        private void InputUp()
        {
			AudioManager.Instance().PlaySound("Menu_Select");
			// With only two rows, Up and Down both just switch focus.
			m_focus = !m_focus;
        }

        private void InputDown()
        {
			AudioManager.Instance().PlaySound("Menu_Select");
			m_focus = !m_focus;
        }

        private void InputEnter()
        {
			AudioManager.Instance().PlaySound("Menu_Enter");
			// E.g. 3 minutes becomes 180 seconds, stored in SetGameTime for later rematches.
			GameSettings.GameTime = TimeSpan.FromMinutes(m_minutes);
			GameSettings.SetGameTime = (float)GameSettings.GameTime.TotalSeconds;
			// The pickup frame index 0..4 is cast directly to a spawn profile, so frame order and
			// profile order go together.
			Spawner.UseProfile((Spawner.SpawnProfile)(m_pickupAnim.CurrentFrame % 5));
			PiratefishGame.NextState( new States.GameStateController( new GameState( m_graphicsDevice, m_contentManager ), this.m_graphicsDevice, m_contentManager ) );
        }

        private void InputEscape()
        {
			AudioManager.Instance().PlaySound("Menu_Back");
			// Leaves the menu without changing any game settings.
			PiratefishGame.PreviousState();
        }

        #endregion
    }
}
