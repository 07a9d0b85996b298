/*
 * Shows a scrolling credits screen that any of four gamepads can scroll with the stick or leave
 * with a button. Enter subscribes the Input and Stick handlers and Exit removes them. LoadContent
 * must run before Update or Draw, since both read the credits texture size. Each Update moves the
 * credits by auto-scroll or by stick velocity, clamps the position and derives the logo fade from
 * it, and Draw renders that state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Piratfisk
{
    /// <summary>
    /// <para>Class for the credits state</para>
    /// </summary>
    class CreditsState : State
    {
        private Texture2D m_creditsText;
        private Texture2D m_background;
        private Texture2D m_frame;
        private Texture2D m_logo;

        /// <summary>
        /// Position of the credits
        /// </summary>
        private Vector2 m_position;
        /// <summary>
        /// Scroll speed in pixels per second set by Stick; only Y ever changes, and it is zero
        /// while the stick is in its dead zone.
        /// </summary>
        private Vector2 m_velocity;
        /// <summary>
        /// Seconds of idle time left before auto-scroll starts; the initial 1 makes the credits
        /// start moving on their own one second after the first update.
        /// </summary>
        private float m_scrollTimer = 1f;

        private Texture2D m_buttonB;
        private Texture2D m_backTexture;

        private Vector2 m_backPosition;
        private Vector2 m_buttonBPosition;

        private float m_logoAlpha;

        /// <summary>
        /// True while the credits drift up on their own; stick input clears it and an expired
        /// m_scrollTimer sets it again.
        /// </summary>
        private bool m_autoScroll;

        private bool m_usingController;

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="graphicsDevice">Graphics device</param>
        /// <param name="contentManager">Content manager</param>
        public CreditsState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
        }

        /// <summary>
        /// <para>Enter the state</para>
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            // Handlers go on gamepad IDs 0 to 3 so any controller works; Exit removes the same
            // set, since delegates for one method and instance compare equal.
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
                EventGamepad.FromGamepadID(i).StickMove += new InputEvent(Stick);
            }
            m_backPosition = new Vector2(1130, 604);
            m_buttonBPosition = new Vector2(1075, 593);
        }

        /// <summary>
        /// <para>Exit the state</para>
        /// </summary>
        public override void Exit()
        {
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
                EventGamepad.FromGamepadID(i).StickMove -= new InputEvent(Stick);
            }
            base.Exit();
        }

        /// <summary>
        /// <para>On push</para>
        /// </summary>
        public override void OnPush()
        {
            base.OnPush();
        }

        /// <summary>
        /// <para>On pop</para>
        /// </summary>
        public override void OnPop()
        {
            base.OnPop();
        }

        /// <summary>
        /// <para>Load content</para>
        /// </summary>
        public override void LoadContent()
        {
            m_creditsText = m_contentManager.Load<Texture2D>(@"Textures\Menu\Credits");
            m_background = m_contentManager.Load<Texture2D>(@"Textures\Menu\MenuBackground");
            m_frame = m_contentManager.Load<Texture2D>(@"Textures\Menu\CreditsFrame");
            m_logo = m_contentManager.Load<Texture2D>(@"Textures\Menu\SolvonorLogo");
            // Centres the credits horizontally on x = 640; integer division drops half a pixel for
            // odd widths.
            m_position.X = 640 - m_creditsText.Width / 2;
            m_position.Y = 200f;
            m_backTexture = m_contentManager.Load<Texture2D>(@"Textures\Menu\Back");
            m_buttonB = m_contentManager.Load<Texture2D>(@"Textures\Menu\Buttons\Bbutton_small_coloured");
            base.LoadContent();
        }

        /// <summary>
        /// <para>Unload content</para>
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// <para>Update</para>
        /// </summary>
        /// <param name="deltaTime">Frame time</param>
        public override void Update(float deltaTime)
        {
            // While the stick is held, the timer is held at two seconds, so the countdown to
            // auto-scroll only begins once the stick is released.
            if (m_usingController)
            {
                m_scrollTimer = 2f;
            }

            if (m_autoScroll)
            {
                m_position.Y -= 40f * deltaTime;
            }
            else
            {
                // In manual mode the stick velocity moves the credits and the idle timer runs
                // down; once it reaches zero, auto-scroll takes over next frame.
                m_scrollTimer -= deltaTime;

                m_position += m_velocity * deltaTime;
                if (m_scrollTimer <= 0f)
                {
                    m_autoScroll = true;
                }
            }
            
            ClampBackground();
            FadeLogo();

            base.Update(deltaTime);
        }

        private void FadeLogo()
        {
            // The fade starts once the credits' bottom edge, Y + H, rises above y = 350. With
            // height H, Y = -H + 350 gives alpha 1 - 100/100 = 0, Y = -H + 300 gives 0.5, and at Y
            // = -H + 250 or higher up it reaches 1 and is capped.
            if (m_position.Y < -m_creditsText.Height + 350)
            {
                m_logoAlpha = 1.0f - (m_creditsText.Height + m_position.Y - 250f) / 100f;
                if (m_logoAlpha > 1.0f)
                {
                    m_logoAlpha = 1.0f;
                }
            }
            else
            {
                m_logoAlpha = 0;
            }
        }

        private void ClampBackground()
        {
            // Keeps Y between -height, where the credits have left the top, and 200, their start
            // position, so neither stick direction scrolls past an end.
            if (m_position.Y < -m_creditsText.Height)
            {
                m_position.Y = -m_creditsText.Height;
            }
            if (m_position.Y > 200f)
            {
                m_position.Y = 200f;
            }
        }

        /// <summary>
        /// <para>Draw</para>
        /// </summary>
        /// <param name="spriteBatch">Spritebatch</param>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_background, new Vector2(0f, 0f), Color.White);
            spriteBatch.Draw(m_creditsText, m_position, Color.White);
            spriteBatch.Draw(m_frame, new Vector2(0f, 0f), Color.White);
            // The logo is centred on x = 640 and its alpha is squared, so it fades in slowly at
            // first: a computed 0.5 draws at 0.25.
            spriteBatch.Draw(m_logo, new Vector2(640 - m_logo.Width / 2, 300f), new Color(Color.White, m_logoAlpha * m_logoAlpha));
            
            spriteBatch.Draw(m_backTexture, m_backPosition, Color.White);
            spriteBatch.Draw(m_buttonB, m_buttonBPosition, Color.White);

            base.Draw(ref spriteBatch);
        }

        /// <summary>
        /// <para>Handle input</para>
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Input args</param>
        void Input(object sender, InputEventArgs e)
        {
            switch (e.ButtonInfo.Button)
            {
                case ButtonType.None:
                {
                    break;
                }
                case ButtonType.A:
                {
                    InputEscape();
                    break;
                }
                case ButtonType.B:
                {
                    InputEscape();
                    break;
                }
                case ButtonType.Start:
                {
                    InputEscape();
                    break;
                }
                case ButtonType.Back:
                {
                    InputEscape();
                    break;
                }
            }
        }

        void Stick(object sender, InputEventArgs e)
        {

            // Positive stick Y gives negative velocity, moving the credits up like auto-scroll;
            // 0.5 gives -87.5 pixels per second. Values within 0.2 of zero count as the dead zone
            // and stop the scrolling.
            float vel = e.State.Stick.ToVector2().Y;
            if (Math.Abs(vel) > 0.2f)
            {
                m_scrollTimer = 2.0f;
                m_autoScroll = false;
                m_usingController = true;
                m_velocity.Y = vel * 175f * -1;
            }
            else
            {
                m_usingController = false;
                m_velocity.Y = 0;
            }
        }

        /// <summary>
        /// <para>Input escape</para>
        /// </summary>
        void InputEscape()
        {
            PiratefishGame.PreviousState();
            AudioManager.Instance().PlaySound("Menu_Back");
        }
    }
}
