/*
 * Playing phase of a match: it wraps a GameState, forwards lifecycle, content, object and draw
 * calls to it unchanged, and adds a pause check. Each Update first polls four gamepads for Back or
 * Start. If the pressing pad steers a ship, it switches the controller to its paused state before
 * the game state updates. The gamepad list is only filled by internalEnter, so pausing works only
 * after that has been called.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Piratfisk;

namespace Piratfisk.States
{
    class GameStatePlaying : IGameState
    {
        GameState m_state;
        GameStateController m_controller;

        #region KeyBoard and Gamepad state for pausemenu


        KeyboardState m_currentKBState;
        KeyboardState m_oldKBState;
        GamePadState m_currentGPState;
        GamePadState m_oldGPState;
        #endregion

        /// <summary>
        /// Hands control back by popping the controller's current state.
        /// </summary>
        private void ResignState()
        {
            m_controller.PopState();
        }
		private List<Gamepad> m_gamepads = new List<Gamepad>();
		#region Constructor
		public GameStatePlaying( GameState state, GameStateController controller )
        {
            m_state = state;
            m_controller = controller;
        }
        #endregion
        #region Basic Methods
        public void AddObject(GameObject objectToAdd)
        {
            m_state.AddObject(objectToAdd);
        }

        public void Draw(ref SpriteBatch spriteBatch)
        {
            m_state.Draw( ref spriteBatch);
        }

        public void Enter()
        {
            m_state.Enter();
            m_currentKBState = Keyboard.GetState();
            m_oldKBState = Keyboard.GetState();
            m_currentGPState = GamePad.GetState(PlayerIndex.One);
            m_oldGPState = GamePad.GetState(PlayerIndex.One);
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

        public void Update(float deltaTime)
        {
			// Index i is the gamepad ID, as internalEnter adds pads 0 to 3 in order.
			for (int i = 0; i < m_gamepads.Count; i++)
			{
				if(m_gamepads[i].GetBack() || m_gamepads[i].GetStart())
				{
					InputPause(i);
				}
			}
			// The pause request is made before the game state updates in the same frame.
			m_state.Update(deltaTime);
        }

        public void internalEnter()
        {
            m_currentKBState = Keyboard.GetState();
            m_oldKBState = Keyboard.GetState();
            m_currentGPState = GamePad.GetState(PlayerIndex.One);
            m_oldGPState = GamePad.GetState(PlayerIndex.One);
			for (int i = 0; i < 4; i++)
			{
				m_gamepads.Add(new Gamepad(i));
			}
        }

        public void internalExit()
        {

        }
		#endregion
		#region Input
		private void InputPause(int i)
		{
			// Only a pad bound to an existing ship can pause, so controllers of players without a
			// ship are ignored; the first match ends the search.
			foreach (Ship ship in GameSettings.Ships)
			{
				if (ship != null && ship.GamePadID == i)
				{
					m_controller.SetState(GameStateController.GameStateStates.Paused);
					return;
				}
			}
		}
		#endregion
	}
}
