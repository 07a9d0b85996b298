using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class SplashSolvonorState:State
    {
       //Texture with our Company logo
        Texture2D m_SolvonorLogo;

        //Position to display Company Logo on Screen
        Vector2 m_SolvonorLogoPosition;

        //Timer variable to keep track of how long the SplashScreen should be displayed
        float m_SplashCounter;

        //Time for how long the Splash Screen should fade out
        float m_FadeOutTime;

        //Variable to keep track of the elapsed fadeOut time
        float m_FadeOutCounter;

        //Transparency, used when fadingOut the splash screen
        float m_SplashAlpha;

        //Bool to check if splashScreen should start fade
        bool m_FadeOut;

        Cue m_sounds;

        //Constructor
        public SplashSolvonorState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
        }

        public override void Enter()
        {
            // The logo stays fully opaque for 3.3 units of deltaTime before the fade begins.
            m_SplashCounter = 3.3f;
            m_FadeOutTime = 0.5f;
            // The fade counter starts at the full fade time, so the alpha starts at 1.
            m_FadeOutCounter = m_FadeOutTime;
            m_SplashAlpha = 1.0f;
            // Subscribes on gamepads 0 to 3, so any pad can skip. Exit must remove the handler
            // from the same four, or Input keeps firing after the state ends.
            for (int i = 0; i < 4; i++)
            {
                EventGamepad.FromGamepadID(i).ButtonPress += Input;
            }
            m_sounds = AudioManager.Instance().PlaySound("Ambient_Seagull");
        }

        public override void Exit()
        {
            for (int i = 0; i < 4; i++)
            {
                EventGamepad.FromGamepadID(i).ButtonPress -= Input;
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
            m_SolvonorLogo = m_contentManager.Load<Texture2D>("Textures\\Splash\\LI_logo");
            //Center logo on screen
            int positionX = m_graphicsDevice.Viewport.Width / 2 - m_SolvonorLogo.Width / 2;
            int positionY = m_graphicsDevice.Viewport.Height / 2 - m_SolvonorLogo.Height / 2;
            m_SolvonorLogoPosition = new Vector2(positionX, positionY);
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            //If fade is on, fade out - Otherwise see if screen should stop being displayed and start fade
            if (m_FadeOut)
            {
                m_FadeOutCounter -= deltaTime;
                // The alpha drops linearly from 1 to 0, e.g. 0.25 / 0.5 = 0.5 halfway through.
                m_SplashAlpha = m_FadeOutCounter / m_FadeOutTime;
                if (m_FadeOutCounter <= 0)
                {
                    NextScreen();
                }
            }
            else
            {
                // The display timer only counts while no fade is running.
                m_SplashCounter -= deltaTime;

                if (m_SplashCounter <= 0)
                {
                    StartFade();
                }
            }
            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // The background is cleared to white, so the fading logo blends into white.
            spriteBatch.GraphicsDevice.Clear(Color.White);

            //Color with regard to transparency
            Color splashColor = new Color(1.0f, 1.0f, 1.0f, m_SplashAlpha);

            spriteBatch.Draw(m_SolvonorLogo, m_SolvonorLogoPosition, splashColor);
            base.Draw(ref spriteBatch);
        }

        private void Input(object sender, InputEventArgs e)
        {
            // A, B and Start only skip the wait; a press during the fade does not restart it.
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
            }
        }

        private void StartFade()
        {
            m_FadeOut = true;
        }

        private void NextScreen()
        {
            // Trial builds show the trial splash before the main menu.
            if(GameSettings.IsTrial)
            {
                PiratefishGame.NextState(new SplashTrialState(m_graphicsDevice, m_contentManager));     
            }
            else
            {
                PiratefishGame.NextState(new MainMenuState(m_graphicsDevice, m_contentManager));     
            }
        }
    }
}
