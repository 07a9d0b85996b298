/*
 * Shows a centred splash texture on a white background for three seconds, then fades it out over
 * half a second and switches to the main menu state. Enter resets the timers and hooks a button
 * handler on four gamepads, which Exit unhooks. An A, B or Start press skips the rest of the wait
 * and starts the fade at once. Update runs either the wait countdown or the fade countdown,
 * depending on m_FadeOut.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk
{
    /// <summary>
    /// SplashTrialState class is a state. Derived from State.
    /// Shows the trial splash screen for a while, fades it out and then
    /// moves on to the Main Menu. A button press starts the fade at once.
    /// </summary>
    class SplashTrialState : State
    {
        private Texture2D m_TrialSplash;
        private Vector2 m_TrialSplashPosition;
        private float m_SplashCounter;

        // Fade usings
        private float m_FadeOutTime;            // How long will the fade out last?
        private float m_FadeOutCounter;
        private float m_SplashAlpha;
        private Boolean m_FadeOut;              // Are we fading or not?
        
        public SplashTrialState(GraphicsDevice graphicsDevice, ContentManager contentManager) : base(graphicsDevice, contentManager)
        { }
        public override void Enter()
        {
            // 3 seconds until we NextScreen();
            m_SplashCounter = 3.0f;

            //Fading things.
            m_FadeOutTime = 0.5f;
            m_FadeOutCounter = m_FadeOutTime;
            m_SplashAlpha = 1.0f;
         
            // REGISTER
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
            }
        }

        public override void Exit()
        {
            for (int i = 0; i < 4; ++i)
            {
                // Removing with a fresh delegate works because delegates compare equal by target
                // and method, so it matches the one added in Enter.
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
            }
            base.Exit();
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
            m_TrialSplash = m_contentManager.Load<Texture2D>(@"Textures\Splash\Trial Splash");

            int centerx, centery;
            // Integer centring: a 1280-wide viewport and an 800-wide texture give x = 640 - 400 =
            // 240.
            centerx = m_graphicsDevice.Viewport.Width/2 - m_TrialSplash.Width/2;
            centery = m_graphicsDevice.Viewport.Height/2 - m_TrialSplash.Height/2;

            m_TrialSplashPosition = new Vector2(centerx, centery);
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }


        public override void Update(float deltaTime)
        {
            if (m_FadeOut)
            {
                m_FadeOutCounter -= deltaTime;
                // Alpha falls linearly from 1 to 0 as the counter runs down; 0.25 s into the 0.5 s
                // fade gives 0.5.
                m_SplashAlpha = m_FadeOutCounter/m_FadeOutTime;

                if (m_FadeOutCounter <= 0.0f)
                    NextScreen();
            }
            else
            {
                m_SplashCounter -= deltaTime;

                if (m_SplashCounter <= 0.0f)
                    StartFade();
            }
            base.Update(deltaTime);
        }
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.GraphicsDevice.Clear(Color.White);
            // A white tint carrying the fade alpha, so only the splash's transparency changes.
            Color newColor = new Color(1,1,1,m_SplashAlpha);
            
            spriteBatch.Draw(m_TrialSplash, m_TrialSplashPosition, newColor);
     
            base.Draw(ref spriteBatch);
        }

        // EVENTS
        void Input(object sender, InputEventArgs e)
        {
            // Any of these three buttons starts the fade; calling StartFade again during a fade
            // only sets the flag again, so the countdown does not restart.
            switch (e.ButtonInfo.Button)
            {
                case ButtonType.A:
                    StartFade();
                    break;
                case ButtonType.B:
                    StartFade();
                    break;
                case ButtonType.Start:
                    StartFade();
                    break;
                default:
                    break;
            }
        }


        // MISC
        void StartFade()
        {
            m_FadeOut = true;
        }

        void NextScreen()
        {
            PiratefishGame.NextState(new MainMenuState(m_graphicsDevice, m_contentManager));
        }
    }
}
