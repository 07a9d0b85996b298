/*
 * A "time's up" overlay that wraps an existing GameState. It forwards most IGameState calls to the
 * wrapped state, draws that state with a texture after it, and after a countdown moves the game to
 * a GameOverState through PiratefishGame.NextState. internalEnter loads the texture that Draw
 * relies on, starts the music and stops rumble on all four controllers.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk.States
{
    class GameStateEnding : IGameState
    {
        private GameState m_state;
        private GameStateController m_controller;
        private Texture2D m_texture;

        // == Time to live ==
        private float m_ttl = 5;

        public GameStateEnding(GameState state, GameStateController controller)
        {
            m_state = state;
            m_controller = controller;
            // Overrides the field's initial 5, so the overlay lasts 7.4 seconds.
            m_ttl = 7.4f;
        }

        private void ResignState()
        {
            m_controller.PopState();
        }

        #region IGameState Members

        public void AddObject(GameObject objectToAdd)
        {
            m_state.AddObject(objectToAdd);
        }

        public void Draw(ref Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            m_state.Draw(ref spriteBatch);
            // Drawn after the wrapped state, at a fixed screen position.
            spriteBatch.Draw(m_texture, new Vector2(350, 250), Color.White);
        }

        public void Enter()
        {
            m_state.Enter();
        }

        public void Exit()
        {
            m_state.Exit();
        }

        public void LoadContent()
        {
            m_state.LoadContent();
        }

        public void OnPop()
        {
            m_state.OnPop();
        }

        public void OnPush()
        {
            m_state.OnPush();
        }

        public void RemoveObject(GameObject objectToRemove)
        {
            m_state.RemoveObject(objectToRemove);
        }

        public void UnloadContent()
        {
            m_state.UnloadContent();
        }

        /// <summary>
        /// Only the countdown runs here. The wrapped state is not updated, so its scene is drawn
        /// but does not advance.
        /// </summary>
        public void Update(float deltaTime)
        {
            m_ttl -= deltaTime;
            if (m_ttl <= 0)
            {
                PiratefishGame.NextState(new GameOverState(m_state.GraphicsDevice, m_state.ContentManager));
            }
        }

        #endregion

        #region State Initializers

        public void internalEnter()
        {
            m_texture = m_state.ContentManager.Load<Texture2D>(@"Textures\Menu\TimesUp");

            AudioManager.Instance().PlayMusic("Time_Up");

            // == Disable rumble ==
            for (int i = 0; i < 4; ++i )
            {
                // Sets both vibration motors to zero on each of the four player indices.
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
            }
        }

        public void internalExit()
        { }

        #endregion
    }
}
