/*
 * Runs the audio options screen, where gamepads move a marker over three rows (effect volume,
 * music volume, continue) and step two Counter widgets between 0 and 9. Enter reads the stored
 * GameSettings volumes into the counters and hooks Input to the ButtonPress event of gamepads 0 to
 * 3. Exit must unhook that handler, or a later Enter would add it a second time and each press
 * would be handled twice. Left and right apply each step to AudioManager at once as value / 9,
 * while Enter and Escape also write the volumes to GameSettings. Update resets the counters'
 * arrows a short delay after the last step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Piratfisk
{
    class AudioSettingsState : State
    {
        #region Fields
        private Texture2D m_background;
        private Texture2D m_marker;
        /// <summary>
        /// Seconds left until the counters' arrows are reset. It starts at the field default of 0,
        /// so the first Update already resets them, and a negative value stops the countdown.
        /// </summary>
        private float m_arrowCounter;
        /// <summary>
        /// Delay of 0.2 s, set by Enter, that each left or right step loads into m_arrowCounter.
        /// </summary>
        private float m_arrowTime;

        private Texture2D m_buttonA;
        private Texture2D m_buttonB;
        private Texture2D m_continueTexture;
        private Texture2D m_backTexture;
        
        private Vector2 m_continuePosition;
        private Vector2 m_backPosition;
        private Vector2 m_buttonAPosition;
        private Vector2 m_buttonBPosition;

        private Vector2 m_markerPosition;
        /// <summary>
        /// Selected row: 0 is effects, 1 is music and 2 is continue. Up and Down wrap within this
        /// range, and the marker is drawn 80 pixels lower per row.
        /// </summary>
        private int m_markerEntry;
        private Counter m_effectCounter;
        private Counter m_musicCounter;
        #endregion

        public AudioSettingsState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            // The two counters sit 80 pixels apart vertically, the same step the marker moves per
            // row.
            m_effectCounter = new Counter(graphicsDevice, contentManager);
            m_effectCounter.Position = new Vector2(870, 342);

            m_musicCounter = new Counter(graphicsDevice, contentManager);
            m_musicCounter.Position = new Vector2(870, 422);
        }

        #region Overrides

        public override void Enter()
        {
            // The counters are refreshed from GameSettings on every Enter, so values changed
            // elsewhere show up here.
            LoadVolumes();
            m_markerPosition = new Vector2(200, 350);
            m_markerEntry = 0;
            m_arrowTime = 0.2f;
            for (int i = 0; i < 4; i++)
            {
                // All four gamepads can drive the menu, not only the one that opened it.
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
            }
        }

        public override void Exit()
        {
            for (int i = 0; i < 4; i++)
            {
                // A new delegate for the same target and method still detaches the handler added
                // in Enter, because delegate equality compares target and method.
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
            }
            base.Exit();
        }

        public override void OnPush()
        {
 	        base.OnPush();
            // These are set on every push, and each button icon sits 55 pixels left of its label.
            m_backPosition = new Vector2(1130, 604);
            m_buttonBPosition = new Vector2(1075, 593);
            m_continuePosition = new Vector2(1060, 640);
            m_buttonAPosition = new Vector2(1005, 629);
        }

        public override void OnPop()
        {
 	        base.OnPop();
        }

        public override void LoadContent()
        {
            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\Options");
            m_marker = m_contentManager.Load<Texture2D>("Textures\\Menu\\OptionMenu_marker");
            m_continueTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Continue");
            m_backTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Back");
            m_buttonA = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Abutton_small_coloured");
            m_buttonB = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Bbutton_small_coloured");
            m_effectCounter.LoadContent();
            m_musicCounter.LoadContent();
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            // The timer counts down only while it is non-negative, so the reset below happens once
            // per step, on the frame the timer drops below zero.
            if (m_arrowCounter >= 0)
            {
                m_arrowCounter -= deltaTime;
                if (m_arrowCounter < 0)
                {
                    m_effectCounter.ResetArrows();
                    m_musicCounter.ResetArrows();
                }
            }
            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            // Row 2 puts the marker at (200, 510).
            spriteBatch.Draw(m_marker, m_markerPosition + new Vector2(0,80 * m_markerEntry), Color.White);
            spriteBatch.Draw(m_backTexture, m_backPosition, Color.White);
            spriteBatch.Draw(m_buttonB, m_buttonBPosition, Color.White);
            // The A/continue prompt appears only while the continue row is selected, the only row
            // where Enter does more than save.
            if (m_markerEntry == 2)
            {
                spriteBatch.Draw(m_continueTexture, m_continuePosition, Color.White);
                spriteBatch.Draw(m_buttonA, m_buttonAPosition, Color.White);
            }
            m_effectCounter.Draw(ref spriteBatch);
            m_musicCounter.Draw(ref spriteBatch);
        }

        void Input(object sender, InputEventArgs e)
        {
            switch(e.ButtonInfo.Button)
            {
                case ButtonType.A:
                    InputEnter();
                    break;
                case ButtonType.B:
                    InputEscape();
                    break;
                // Start behaves like A, and Back behaves like B.
                case ButtonType.Start:
                    InputEnter();
                    break;
                case ButtonType.Back:
                    InputEscape();
                    break;
                case ButtonType.Right:
                    InputRight();
                    break;
                case ButtonType.Up:
                    // Up and Down play the select sound and wrap: up from 0 goes to 2, and down
                    // from 2 goes to 0.
                    AudioManager.Instance().PlaySound("Menu_Select");
                    if (m_markerEntry > 0)
                    {
                        m_markerEntry--;
                    }
                    else
                    {
                        m_markerEntry = 2;
                    }
                    break;
                case ButtonType.Down:
                    AudioManager.Instance().PlaySound("Menu_Select");
                    if (m_markerEntry < 2)
                    {
                        m_markerEntry++;
                    }
                    else
                    {
                        m_markerEntry = 0;
                    }
                    break;
                case ButtonType.Left:
                    InputLeft();
                    break;
            }
        }

        private void InputRight()
        {
            AudioManager.Instance().PlaySound("Menu_Select");
            switch(m_markerEntry)
            {
                case 0: 
                    // The counter is clamped at 9, but the volume is still reapplied and the sound
                    // still plays. For example, a counter at 6 becomes 7 and the effect volume
                    // becomes 7 / 9 ≈ 0.78.
                    if (m_effectCounter.Value < 9)
                    {
                        m_effectCounter.Increase();
                    }
                    AudioManager.Instance().SetEffectVolume(m_effectCounter.Value / 9.0f);
                    break;
                case 1:
                    if (m_musicCounter.Value < 9)
                    {
                        m_musicCounter.Increase();
                    }
                    AudioManager.Instance().SetMusicVolume(m_musicCounter.Value / 9.0f);
                    break;
            }
            // The arrow timeout restarts even when the marker is on row 2, where no counter
            // changed.
            m_arrowCounter = m_arrowTime;
        }

        private void InputLeft()
        {
            AudioManager.Instance().PlaySound("Menu_Select");
            switch (m_markerEntry)
            {
                case 0:
                    // The counter is clamped at 0, where the volume is 0 / 9 = 0.
                    if (m_effectCounter.Value > 0)
                    {
                        m_effectCounter.Decrease();
                    }
                    AudioManager.Instance().SetEffectVolume(m_effectCounter.Value / 9.0f);
                    break;
                case 1:
                    if (m_musicCounter.Value > 0)
                    {
                        m_musicCounter.Decrease();
                    }
                    AudioManager.Instance().SetMusicVolume(m_musicCounter.Value / 9.0f);
                    break;
            }
            m_arrowCounter = m_arrowTime;
        }

        private void InputEnter()
        {
            // Volumes are saved on every Enter press, whatever the row. Only row 2 also leaves the
            // screen, handing a new CreditsState to PiratefishGame.NextState.
            GameSettings.EffectVolume = m_effectCounter.Value / 9.0f;
            GameSettings.MusicVolume = m_musicCounter.Value / 9.0f;
            if (m_markerEntry == 2)
            {
                PiratefishGame.NextState(new CreditsState(GraphicsDevice, ContentManager));
                AudioManager.Instance().PlaySound("Menu_Enter");
            }
        }

        private void InputEscape()
        {
            // Volumes are saved before going back, so B also keeps the adjusted volumes.
            SaveVolumes();
            AudioManager.Instance().PlaySound("Menu_Back");
            PiratefishGame.PreviousState();
        }

        private void SaveVolumes()
        {
            GameSettings.EffectVolume = m_effectCounter.Value / 9.0f;
            GameSettings.MusicVolume = m_musicCounter.Value / 9.0f;
        }

        private void LoadVolumes()
        {
            // The cast truncates: a stored volume of 0.5 gives 4.5 and so counter 4, which maps
            // back to 4 / 9 ≈ 0.44 on the next save.
            m_effectCounter.Value = (int)(GameSettings.EffectVolume * 9.0f);
            m_musicCounter.Value = (int)(GameSettings.MusicVolume * 9.0f);
        }
        #endregion

    }
}
