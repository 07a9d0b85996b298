using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Piratfisk.Objects;

namespace Piratfisk.States
{
    /// <summary>
    /// Wraps the current IGameState and forwards lifecycle calls to it. Objects added through the
    /// controller go to the GameState, not to the controller's own lists.
    /// </summary>
    class GameStateController : State
    {
        // The state is Paused, Playing or Starting
        // Paused means that the game should not count down
        // Playing means that the game should count down
        // Starting means that the controller has not been initiated
        internal enum GameStateStates { Paused, Playing, Starting, Ending };

        private IGameState m_state;
        // Gets the state the game is in.
        // Paused = 0
        // Playing = 1
        // Starting = 2
        // Ending = 3
        private GameState m_gameState;
        // The actual game/level state

        private int m_pausingPlayer;
        private bool eventsRegistered;
        private bool m_started;

        Stack<IGameState> m_stack;
        // Only one kind of item. The IgameState
        
        public GameStateController(GameState gameState, GraphicsDevice device, ContentManager contentManager)
            : base(device, contentManager)
        {
            gameState.Controller = this;
            // Gives the gameState the subpointer
            m_gameState = gameState;
            // Initiates the state
            SetState(GameStateStates.Starting);
            // The ships don't exist yet: Enter registers the disconnect events on them
            UnregisterDisconnectEvent();

            m_pausingPlayer = -1;
            // Created after the first SetState. That only works because the first call finds
            // m_state null and pushes nothing.
            m_stack = new Stack<IGameState>();
        }

        void GameStateController_ButtonPress(object sender, InputEventArgs e)
        {
            // Up marks the pad disconnected and runs the disconnect handler, so it pauses as if
            // the pad were unplugged.
            if (e.ButtonInfo.Button == ButtonType.Up)
            {
                e.State.IsConnected = false;
                GameStateController_Disconnected(sender, e);
            }
        }
        /// <summary>
        /// Each transition pushes the previous state. Entering pause records m_exitTime, and
        /// leaving pause moves m_startTime forward by the pause length. Example: start at 100 s,
        /// pause at 160 s, resume at 190 s gives a start of 130 s, so 60 s have elapsed at resume.
        /// Before play has started, neither time is touched.
        /// </summary>
        public void SetState(IGameState state)
        {
            // If the state transitions to paused and it is not already in paused state
            if (state is GameStatePaused && !(m_state is GameStatePaused))
            {
                // Save the time it is paused at
                if(m_started)
                    m_exitTime = DateTime.Now;
                // Unregister the events for stopping the game when a player disconnects
                UnregisterDisconnectEvent();
            }
            // If the state is NOT coming from paused state
            else if (!(state is GameStatePaused))
            {
                // If the state was not initiated or if it comes from Paused state
                if (m_state == null || m_state is GameStatePaused)
                {
                    // Subtract the time it was paused from the start
                    if(m_started)
                        m_startTime = m_startTime.Add(DateTime.Now - m_exitTime);
                    // Register the event for stopping the game when a player disconnects
                    RegisterDisconnectEvent();
                }
            }

            // If the controller has been initiated previously (not the starting state)
            if (m_state != null)
            {
                // Exits the previous state and keeps it for PopState
                m_state.internalExit();
                m_stack.Push(m_state);
            }
            // Update the current state
            m_state = state;
            state.internalEnter();
        }

        /// <summary>
        /// The flag keeps the handler from being attached twice, which would make one disconnect
        /// fire twice. Only ships present in GameSettings.Ships at call time get the handler.
        /// </summary>
        private void RegisterDisconnectEvent()
        {
            if (eventsRegistered)
                return;
            // Registers the event for stopping the game when a player disconnects to all players that are in the game
            foreach (Ship ship in GameSettings.Ships)
                if (ship != null)
                    EventGamepad.FromGamepadID(ship.GamePadID).Disconnected += new InputEvent(GameStateController_Disconnected);
            eventsRegistered = true;
        }

        void GameStateController_Disconnected(object sender, InputEventArgs e)
        {
            if (!e.State.IsConnected)
            {
                // SetState makes the new pause state current, so the notification below lands in
                // m_state.
                SetState(GameStateStates.Paused);
                GameObject o = new LifetimeObject(m_state, new DisconnectedControllerNotification(e.State.GamepadID),TimeSpan.FromSeconds(7));
                // The highest draw order, shown for 7 seconds.
                o.DrawOrder = Int32.MaxValue;
                m_state.AddObject(o);
            }
        }

        private void UnregisterDisconnectEvent()
        {
            // Unregisters the event for stopping the game when a player disconnects if is registered.
            if (eventsRegistered)
            {
                foreach (Ship ship in GameSettings.Ships)
                    if (ship != null)
                        EventGamepad.FromGamepadID(ship.GamePadID).Disconnected -= new InputEvent(GameStateController_Disconnected);
                eventsRegistered = false;
            }
        }

        // Sets a state coresponding to the int parameter given :
        // [0] == Paused, [1] == Playing, [2] == Starting, [3] == Ending
        public void SetState(GameStateStates state)
        {
            switch (state)
            {
                case GameStateStates.Paused:
                    SetState(new GameStatePaused(m_gameState, this, m_pausingPlayer,GraphicsDevice,ContentManager));
                    break;
                case GameStateStates.Starting:
                    SetState(new GameStateStarting(m_gameState, this));
                    break;
                case GameStateStates.Ending:
                    throw new Exception("Bad code design makes this option unusable. Use overload instead.");
                case GameStateStates.Playing:
                    SetState(new GameStatePlaying(m_gameState, this));
                    break;
                default:
                    throw new Exception(string.Format("State unhandled! {0}", state.ToString()));
            }
            
        }
        [Obsolete("This method is OLD and outdated. Don't use it.")]
        public void SetPauser(int player)
        {
            m_pausingPlayer = player;
        }

        internal void PopState()
        {
            // This goes through SetState, so the state being left is pushed in its turn.
            SetState(m_stack.Pop());
        }

        #region Inherited

        /// <summary>
        /// Events are registered before the inner state enters; Exit undoes these steps in reverse
        /// order.
        /// </summary>
        public override void Enter()
        {
            RegisterDisconnectEvent();
            m_state.Enter();
            
        }
        
        public override void Exit()
        {
            m_state.Exit();
            UnregisterDisconnectEvent();
        }
        /// <summary>
        /// These go to the GameState, not to m_state.
        /// </summary>
        public override void AddObject(GameObject objectToAdd)
        {
            m_gameState.AddObject(objectToAdd);
        }
        public override void RemoveObject(GameObject objectToRemove)
        {
            m_gameState.RemoveObject(objectToRemove);
        }

        public override void OnPush()
        {
            m_state.OnPush();
        }
        public override void OnPop()
        {
            m_state.OnPop();
        }
        public override void LoadContent()
        {
            m_state.LoadContent();
        }
        public override void UnloadContent()
        {
            m_state.UnloadContent();
        }
        public override void Update(float deltaTime)
        {
            // Pauses whenever PollActive returns false, unless already paused.
            if (!(m_state is GameStatePaused) && !PiratefishGame.PollActive())
                SetState(GameStateStates.Paused);
            if (m_state is GameStatePlaying)
            {
                // The clock starts the first time Playing is seen. m_started stays set, so a later
                // resume shifts the start instead of restarting it.
                if (!m_started)
                {
                    m_startTime = DateTime.Now;
                    m_started = true;
                }
                // Remaining time. Example: SetGameTime 180 with 45 s elapsed since the shifted
                // start gives 135 s. Nothing here clamps it at zero.
                GameSettings.GameTime = TimeSpan.FromSeconds(GameSettings.SetGameTime) - (DateTime.Now - m_startTime);
            }
            m_state.Update(deltaTime);
        }
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            m_state.Draw(ref spriteBatch);
        }
        #endregion

        internal void RestartGame()
        {
            // Set before PreviousState is called.
            GameSettings.Rematch = true;
            PiratefishGame.PreviousState();
            
        }
        private DateTime m_startTime;
        private DateTime m_exitTime;
    }
}
