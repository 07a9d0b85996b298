/*
 * Overlays a pause menu on a running game state. Draw renders the wrapped GameState first, then
 * the menu textures at a shared fade alpha, and lifecycle calls are forwarded to that state.
 * internalEnter pauses music, resets the marker, loads the menu textures and hooks button input;
 * internalExit unhooks input and resumes music. Update fades the menu in and animates the
 * selection marker. After a resume request fades alpha to zero, Update hands control back by
 * setting the controller to Playing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk.States
{
    class GameStatePaused : State, IGameState
    {
        //The time in seconds until input can be received for gamepads.
        private const float m_gamepadTime = 0.2f;

        // Pause menu
        GameState m_state;
        GameStateController m_controller;
        /// <summary>
        /// -1 means every ship's gamepad controls the menu; any other value is the single gamepad
        /// ID that does.
        /// </summary>
        int m_pausingPlayer;

        Texture2D m_background;
        Texture2D m_text;
        Texture2D m_marker;
        Vector2 m_textPos;
        Vector2 m_markerPos;

        int m_currentSelection;

        float m_alpha;
        float m_fadeTime = 0.2f;
        bool m_fadeIn = true;
        float m_timer;

        //Interchangable gamepads
        List<GamePadState> m_currentInputs = new List<GamePadState>();
        List<GamePadState> m_previousInputs = new List<GamePadState>();

        //Gamepad movement
        private Gamepad m_gamepad;
        private float m_gamepadCounter;
        private bool m_gamepadLastPressed;

        public GameStatePaused(GameState state, GameStateController controller, int player, GraphicsDevice device, ContentManager contentManager) : base(device, contentManager)
        {
            m_state = state;
            m_controller = controller;
            m_pausingPlayer = player;

            // Snapshots the states of gamepads one to four so that each list has entries 0 to 3
            // before internalEnter overwrites the previous-state slots by index.
            for (int i = 0; i < 4; i++)
            {
                m_currentInputs.Add(GamePad.GetState((PlayerIndex)i));
                m_previousInputs.Add(m_currentInputs[i]);
            }
        }
        /// <summary>
        /// Returns the controller to Playing; Update calls this once the fade-out has brought alpha
        /// to zero.
        /// </summary>
        private void ResignState()
        {
            m_controller.SetState(GameStateController.GameStateStates.Playing);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            //------------------------------------------------------------
            //-In-Game Drawing, Game still drawn
            m_state.Draw(ref spriteBatch);

            //------------------------------------------------------------
            //-MENU Drawing, Pause texts

            Color newColor = new Color(new Vector4(1f, 1f, 1f, m_alpha));

            spriteBatch.Draw(m_background, Vector2.Zero, newColor);
            spriteBatch.Draw(m_marker, m_markerPos, newColor);
            spriteBatch.Draw(m_text, m_textPos, newColor);

            base.Draw(ref spriteBatch);
        }

        public override void Enter()
        {
            RegisterGamepad();
            m_state.Enter();
            base.Enter();
        }

        /// <summary>
        /// The pad of each non-null ship gets the handler when the value is -1. UnregisterGamepad
        /// follows the same branch, so the same subscriptions are removed.
        /// </summary>
        private void RegisterGamepad()
        {
            if (m_pausingPlayer == -1)
            {
                foreach (Ship tempShip in GameSettings.Ships)
                {
                    if(tempShip != null)
                        EventGamepad.FromGamepadID(tempShip.GamePadID).ButtonPress += new InputEvent(Input);
                }
            }
            else
            {
                EventGamepad.FromGamepadID(m_pausingPlayer).ButtonPress += new InputEvent(Input);
            }

        }

        public override void Exit()
        {
            UnregisterGamepad();
            m_state.Exit();
            base.Exit();
        }

        private void UnregisterGamepad()
        {
            if (m_pausingPlayer == -1)
            {
                foreach (Ship tempShip in GameSettings.Ships)
                {
                    if(tempShip != null)
                        EventGamepad.FromGamepadID(tempShip.GamePadID).ButtonPress -= new InputEvent(Input);
                }
            }
            else
            {
                EventGamepad.FromGamepadID(m_pausingPlayer).ButtonPress -= new InputEvent(Input);
            }
        }

        public override void LoadContent()
        {
            m_state.LoadContent();
            base.LoadContent();
        }

        public override void OnPop()
        {
            m_state.OnPop();
            base.OnPop();
        }

        public override void OnPush()
        {
            m_state.OnPush();
            base.OnPush();
        }

        /// <summary>
        /// The fade step runs before alpha is computed, so on the first fade-in update with a
        /// nonzero deltaTime alpha is already above zero and the resign check does not fire. Alpha
        /// is the timer divided by the fade time; 0.1 s into the 0.2 s fade gives 0.5.
        /// </summary>
        public override void Update(float deltaTime)
        {
            // FADING
            if (m_fadeIn)
                FadeIn(deltaTime);
            else
                FadeOut(deltaTime);

            // For fade effect
            m_alpha = m_timer / m_fadeTime;

            // FOR LOOP
            if (m_currentSelection < 1)
                m_currentSelection = 5;
            // Selection wraps between 1 and 5: Up from 1 gives 0, which becomes 5; Down from 5
            // gives 6, which becomes 1.
            if (m_currentSelection > 5)
                m_currentSelection = 1;

            // Move text up or down
            if (m_markerPos.Y < 181 + m_currentSelection * 68)
                m_markerPos.Y += 34;
            // The marker moves 34 px per update toward 181 + selection × 68, so a one-row change
            // (68 px) takes exactly two updates and lands on the target; entry 1 targets 249, the
            // Y set in internalEnter.
            if (m_markerPos.Y > 181 + m_currentSelection * 68)
                m_markerPos.Y -= 34;

            // Go out of pause menu when alpha input is zero (pause timeout)
            if (m_alpha <= 0.0f)
                ResignState();

            base.Update(deltaTime);
        }

        private void Input(object sender, InputEventArgs e)
        {
            // A and Start confirm the highlighted entry, B and Back request resume, and Up and
            // Down move the selection; the other buttons do nothing.
            switch (e.ButtonInfo.Button)
            {
                case ButtonType.None:
                    //Not used.
                    break;
                case ButtonType.A:
                    InputEnter();
                    break;
                case ButtonType.B:
                    InputEsc();
                    break;
                case ButtonType.X:
                    //Not used.
                    break;
                case ButtonType.Y:
                    //Not used.
                    break;
                case ButtonType.Back:
                    InputEsc();
                    break;
                case ButtonType.Start:
                    InputEnter();
                    break;
                case ButtonType.Up:
                    InputUp();
                    break;
                case ButtonType.Right:
                    //Not used.
                    break;
                case ButtonType.Down:
                    InputDown();
                    break;
                case ButtonType.Left:
                    //Not used.
                    break;
            }
        }

        /// <summary>
        /// FadeIn and FadeOut clamp the timer to 0..m_fadeTime, which keeps the alpha computed in
        /// Update within 0..1.
        /// </summary>
        private void FadeIn(float deltaTime)
        {
            m_timer += deltaTime;
            if (m_timer > m_fadeTime)
                m_timer = m_fadeTime;
        }
        private void FadeOut(float deltaTime)
        {
            m_timer -= deltaTime;
            if (m_timer < 0.0f)
                m_timer = 0;
        }

        /// <summary>
        /// Resets the marker and selection to the first entry, re-snapshots the previous pad states
        /// and loads the menu textures through the wrapped state's content manager.
        /// </summary>
        public void internalEnter()
        {
            AudioManager.Instance().PauseMusic();
            m_textPos.X = 530;
            m_textPos.Y = 255;
            m_markerPos.X = 485;
            m_markerPos.Y = 249;
            m_currentSelection = 1;

            m_currentGPState = GamePad.GetState(PlayerIndex.One);
            m_oldGPState = GamePad.GetState(PlayerIndex.One);

            for (int i = 0; i < 4; i++)
            {
                m_previousInputs[i] = GamePad.GetState((PlayerIndex)i);
            }

            m_gamepad = new Gamepad(1);
            m_gamepadCounter = 0.0f;
            m_gamepadLastPressed = false;
            
            m_background = m_state.ContentManager.Load<Texture2D>(@"Textures\Menu\Pause");
            m_marker = m_state.ContentManager.Load<Texture2D>(@"Textures\Menu\MainMenu_marker");
            m_text = m_state.ContentManager.Load<Texture2D>(@"Textures\Menu\Pause_Selections");

            RegisterGamepad();
        }
        
        public void internalExit()
        {
            UnregisterGamepad();
            AudioManager.Instance().ResumeMusic();
        }

        void InputUp()
        {
            m_currentSelection--;
            AudioManager.Instance().PlaySound("Menu_Select");
        }

        void InputDown()
        {
            m_currentSelection++;
            AudioManager.Instance().PlaySound("Menu_Select");
        }

        /// <summary>
        /// Entry 1 resumes through the fade-out, not at once. Entry 2 stops music and restarts the
        /// match through the controller, and 3 and 4 switch to the audio settings and help states.
        /// Entry 5 marks the game over without a rematch and returns to the previous state.
        /// </summary>
        void InputEnter()
        {
            AudioManager.Instance().PlaySound("Menu_Enter");
            switch (m_currentSelection)
            {
                case 1:
                    m_fadeIn = false;
                    break;

                case 2:
                    AudioManager.Instance().StopMusicImmediate();
                    m_controller.RestartGame();
                    break;

                case 3:
                    PiratefishGame.NextState(new AudioSettingsState(m_state.GraphicsDevice, m_state.ContentManager));
                    break;

                case 4:
                    PiratefishGame.NextState(new HelpState(m_state.GraphicsDevice, m_state.ContentManager));
                    break;
                case 5:
                    GameSettings.GameOver = true;
                    GameSettings.Rematch = false;
                    PiratefishGame.PreviousState();
                    break;
            }
        }

        /// <summary>
        /// Same as choosing entry 1: play resumes only once the fade-out reaches zero alpha in
        /// Update.
        /// </summary>
        void InputEsc()
        {
            m_fadeIn = false;
        }
    }
}
