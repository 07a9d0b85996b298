/*
 * Lobby in which player one is set active on Enter, and players two to four are toggled from
 * player one's gamepad: D-pad up, down and right toggle players two, three and four. Start
 * continues to level selection only when at least one other player is active, and Back returns to
 * the previous state. Input is polled each Update by comparing with the previous pad state, so a
 * held button acts only once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk
{
    class WaitForPlayersState : State
    {
        private Texture2D m_background;
        private Texture2D m_ready;
        private Texture2D m_waiting;
        private Texture2D m_startGreyed;

        private Animation m_aButtonAnim;
        private Animation m_startAnim;

        private Vector2 m_p1Pos;
        private Vector2 m_p2Pos;
        private Vector2 m_p3Pos;
        private Vector2 m_p4Pos;
        private Vector2 m_startPos;
        private Vector2 m_aButtonPos;

        private Gamepad m_player1 = new Gamepad(1);
        private Gamepad m_player2 = new Gamepad(2);
        private Gamepad m_player3 = new Gamepad(3);
        private Gamepad m_player4 = new Gamepad(4);

        public WaitForPlayersState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
        }

        /// <summary>
        /// After a game over this state goes straight back; otherwise it sets the slot positions
        /// and resets the roster.
        /// </summary>
        public override void Enter()
        {
            if (GameSettings.GameOver)
            {
                PiratefishGame.PreviousState();
            }
            else
            {
                m_p1Pos.X = 304;
                m_p1Pos.Y = 334;
                m_p2Pos.X = 907;
                m_p2Pos.Y = 334;
                m_p3Pos.X = 304;
                m_p3Pos.Y = 528;
                m_p4Pos.X = 907;
                m_p4Pos.Y = 528;
                m_startPos.X = 555;
                m_startPos.Y = 625;
                m_aButtonPos.X = 662;
                m_aButtonPos.Y = 195;

                for (int player = 0; player < GameSettings.ActivePlayers.Length; ++player)
                {
                    GameSettings.ActivePlayers[player] = false;
                }
                // Every slot is cleared first, so only player one is active when the lobby opens;
                // nothing in this state turns player one off.
                GameSettings.ActivePlayers[(int)PlayerIndex.One] = true;
            }
        }

        public override void Exit()
        {
        }

        public override void OnPush()
        {
            base.OnPush();
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public override void LoadContent()
        {
            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\WaitForPlayers");
            m_ready = m_contentManager.Load<Texture2D>("Textures\\Menu\\WaitForPlayers_ready");
            m_waiting = m_contentManager.Load<Texture2D>("Textures\\Menu\\WaitForPlayers_waiting");
            m_startGreyed = m_contentManager.Load<Texture2D>("Textures\\Menu\\WaitForPlayers_pressStart1");

            m_aButtonAnim = AnimationFactory.GetInstance().GetAnimation("abutton");
            m_startAnim = AnimationFactory.GetInstance().GetAnimation("start");
            
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            InputXbox(deltaTime);
            m_aButtonAnim.Update(deltaTime);
            m_startAnim.Update(deltaTime);
            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            // Player one's slot is drawn ready without a check, matching the roster set in Enter.
            spriteBatch.Draw(m_ready, m_p1Pos, Color.White);
            if (GameSettings.ActivePlayers[(int)PlayerIndex.Two])
            {
                spriteBatch.Draw(m_ready, m_p2Pos, Color.White);
            }
            else
            {
                spriteBatch.Draw(m_waiting, m_p2Pos, Color.White);
            }
            if (GameSettings.ActivePlayers[(int)PlayerIndex.Three])
            {
                spriteBatch.Draw(m_ready, m_p3Pos, Color.White);
            }
            else
            {
                spriteBatch.Draw(m_waiting, m_p3Pos, Color.White);
            }
            if (GameSettings.ActivePlayers[(int)PlayerIndex.Four])
            {
                spriteBatch.Draw(m_ready, m_p4Pos, Color.White);
            }
            else
            {
                spriteBatch.Draw(m_waiting, m_p4Pos, Color.White);
            }
            // The animated start prompt appears only when Start would be accepted (see
            // InputEnter); otherwise a greyed image is drawn.
            if(GameSettings.ActivePlayers[(int)PlayerIndex.Two]
                || GameSettings.ActivePlayers[(int)PlayerIndex.Three]
                || GameSettings.ActivePlayers[(int)PlayerIndex.Four])
            {
                m_startAnim.Draw(spriteBatch, m_startPos, 0, Vector2.Zero, 1);
            }
            else
            {
                spriteBatch.Draw(m_startGreyed, m_startPos, Color.White);
            }

            m_aButtonAnim.Draw(spriteBatch, m_aButtonPos, 0, Vector2.Zero, 1);

            base.Draw(ref spriteBatch);
        }

        private void InputXbox(float deltaTime)
        {
            // Only player one's pad is read; the other players are toggled from it.
            m_currentGPState = GamePad.GetState(PlayerIndex.One);

            if (m_currentGPState.IsButtonDown(Buttons.Start) && !m_oldGPState.IsButtonDown(Buttons.Start))
            {
                InputEnter();
            }

            if (m_currentGPState.IsButtonDown(Buttons.Back) && !m_oldGPState.IsButtonDown(Buttons.Back))
            {
                InputEscape();
            }

            if (m_currentGPState.IsButtonDown(Buttons.DPadUp) && !m_oldGPState.IsButtonDown(Buttons.DPadUp))
            {
                InputReady((uint)PlayerIndex.Two);
            }
            if (m_currentGPState.IsButtonDown(Buttons.DPadDown) && !m_oldGPState.IsButtonDown(Buttons.DPadDown))
            {
                InputReady((uint)PlayerIndex.Three);
            }
            if (m_currentGPState.IsButtonDown(Buttons.DPadRight) && !m_oldGPState.IsButtonDown(Buttons.DPadRight))
            {
                InputReady((uint)PlayerIndex.Four);
            }

            // Saving the state makes the next frame's checks fire only on a fresh press, not while
            // a button is held.
            m_oldGPState = m_currentGPState;
        }

        private void InputReady(uint player)
        {
            // Each press toggles the player, so a second press removes them again.
            GameSettings.ActivePlayers[player] = !GameSettings.ActivePlayers[player];
            AudioManager.Instance().PlaySound("Menu_Select");
        }

        private void InputEnter()
        {
            // With no second player, Start does nothing and plays no sound.
            if (GameSettings.ActivePlayers[(int)PlayerIndex.Two]
                || GameSettings.ActivePlayers[(int)PlayerIndex.Three]
                || GameSettings.ActivePlayers[(int)PlayerIndex.Four])
            {
                AudioManager.Instance().PlaySound("Menu_Enter");
                PiratefishGame.NextState(new SelectLevelState(m_graphicsDevice, m_contentManager));
            }
        }

        private void InputEscape()
        {
            AudioManager.Instance().PlaySound("Menu_Back");
            PiratefishGame.PreviousState();
        }
    }
}
