/*
 * Runs the main menu screen: a background, a text image chosen by the trial flag, a marker with
 * two glow effects, and a fire particle system that follows the marker. LoadContent must run
 * before Enter, because the fire system is created in LoadContent and Enter calls Start on it.
 * Enter resets the player and game-over settings and subscribes Input to button presses on four
 * gamepads; Exit removes those handlers and resets the fire. Button presses only change the
 * selection, and Update then wraps it and slides the marker toward its row. InputEnter turns the
 * row into the next state, or quits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Piratfisk.Objects;

namespace Piratfisk
{
    class MainMenuState : State
    {
        const float m_gamepadTime = 0.2f;
        /// <summary>
        /// Offset in pixels from the marker's position to where the fire is placed, applied every
        /// Update.
        /// </summary>
        private Vector2 m_fireOffset = new Vector2(315.0f, 28.0f);
        private Texture2D m_background, m_textFull, m_textTrial;
        private ImageObject m_markerObject;
        private Vector2 m_textPos;
        /// <summary>
        /// m_angleSpeed is a signed rate per second whose sign flips when m_angle leaves the range
        /// -10 to 10.
        /// </summary>
        private int m_menuEntries, m_angleSpeed = 10;
        private ParticleSystem m_fireParticle;
        /// <summary>
        /// Accumulated sway value that goes back and forth roughly between -10 and 10, fed into the
        /// fire emitter's horizontal velocity range.
        /// </summary>
        private float m_angle;
        /// <summary>
        /// One-based menu row; InputUp and InputDown may push it out of range, and Update wraps it
        /// back.
        /// </summary>
        private int m_currentSelection;
        private Gamepad m_gamepad;

        public MainMenuState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            // The marker is built without a texture; LoadContent assigns its image.
            m_markerObject = new ImageObject((Texture2D)null, Vector2.Zero);
        }

        public override void Enter()
        {
            AudioManager.Instance().PlayMusic("Menu", false);
            GameSettings.Rematch = false;
            GameSettings.GameOver = false;
            m_textPos.X = 510;
            m_textPos.Y = 240;
            // Y 242 equals 162 + 1 * 80, the target for row 1, so the marker starts at rest on the
            // first row.
            m_markerObject.Position = new Vector2(472, 242);
            m_currentSelection = 1;
            AddObject(m_markerObject);
            m_fireParticle.Start();

            m_gamepad = new Gamepad(1);

            // Trial builds have a fifth row, the sales screen at row 4, so full builds show one
            // row fewer.
            if(GameSettings.IsTrial)
                m_menuEntries = 5;
            else
                m_menuEntries = 4;

            // Clears all four player slots so each visit to the menu starts the player setup from
            // scratch.
            for (int i = 0; i < 4; i++)
            {
                GameSettings.ActivePlayers[i] = false;
                GameSettings.PlayerCountries[i] = "";
            }

            base.Enter();

            // Presses from any of the four gamepads reach Input; the pad's ID is passed on to
            // player selection.
            for (int i = 0; i < 4; i++)
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
        }

        public override void Exit()
        {
            // Removing a newly built delegate works because delegates with the same target and
            // method compare equal, so this undoes the subscription made in Enter.
            for (int i = 0; i < 4; i++)
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);

            m_fireParticle.Reset();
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
            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\MainMenu");
            m_markerObject.Image = m_contentManager.Load<Texture2D>("Textures\\Menu\\MainMenu_marker");
            m_textTrial = m_contentManager.Load<Texture2D>("Textures\\Menu\\MainMenu_text0");
            m_textFull = m_contentManager.Load<Texture2D>("Textures\\Menu\\MainMenu_text1");
            Effect glowEffect = m_contentManager.Load<Effect>("Shaders\\Glow");
            Texture2D glow = m_contentManager.Load<Texture2D>("Textures\\Effect\\Glow");
            Texture2D glowMask = m_contentManager.Load<Texture2D>("Textures\\Effect\\MainMenuGlowMask");

            // The translation moves pixel coordinates by half of 1280x720, and the negative height
            // in the projection flips Y so that it points down, as sprite coordinates do.
            Matrix transform = Matrix.CreateTranslation(-640f, -360f, 0);
            Matrix matrix = Matrix.CreateOrthographic(m_graphicsDevice.Viewport.Width, -m_graphicsDevice.Viewport.Height, -1f, 1);

            glowEffect.Parameters["Translation"].SetValue(transform);
            glowEffect.Parameters["Projection"].SetValue(matrix);
            // Two glows follow the marker and draw just above it, each with its own pair of float
            // settings.
            Piratfisk.Effects.Glow glowObject = new Piratfisk.Effects.Glow(glowEffect, glow, glowMask, m_markerObject, m_markerObject.DrawOrder + 1, 0.015f, 0.45f);
            AddObject(glowObject);

            // The second glow gets a clone of the effect, so it does not share one Effect instance
            // with the first.
            glowObject = new Piratfisk.Effects.Glow(glowEffect.Clone(), glow, glowMask, m_markerObject, m_markerObject.DrawOrder + 1, 0.065f, 1.55f);
            AddObject(glowObject);

            // Enter depends on this system existing, so LoadContent has to run first.
            m_fireParticle = ParticleFactory.Instance().CreateParticleSystem("MenuFire");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        
        public override void Update(float deltaTime)
        {
            // Wraps in both directions, for example with 4 rows pressing Up on row 1 gives 0,
            // which becomes 4.
            if (m_currentSelection < 1)
                m_currentSelection = m_menuEntries;
            if (m_currentSelection > m_menuEntries)
                m_currentSelection = 1;

            Vector2 v = m_markerObject.Position;              

            // The target Y is 162 + selection * 80 (row 1 at 242, row 2 at 322). Steps of 40 land
            // exactly on a row, so moving one row takes two frames, and a wrap from row 4 (482)
            // back to row 1 takes six.
            if (v.Y < 162 + m_currentSelection * 80)
                v.Y += 40;
            if (v.Y > 162 + m_currentSelection * 80)
                v.Y -= 40;

            m_markerObject.Position = v;

            // At 10 units per second the sway takes about two seconds to cross from one bound to
            // the other before the sign flips.
            m_angle += deltaTime * m_angleSpeed;
            if(m_angle > 10)
                m_angleSpeed = -10;
            else if(m_angle < -10)
                m_angleSpeed = 10;

            // Rebuilds emitter 0's horizontal velocity range from the current sway value every
            // frame, so newly spawned flames lean with it.
            m_fireParticle.GetEmitter(0).VelocityX = new RandomData(0, 0, m_angle);
            m_fireParticle.Position = m_markerObject.Position + m_fireOffset;
            m_fireParticle.Update(deltaTime);

            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // Calls go in the order background, state objects (marker and glows), menu text, then
            // fire.
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            base.Draw(ref spriteBatch);
            spriteBatch.Draw(GameSettings.IsTrial ? m_textTrial : m_textFull, m_textPos, Color.White);
            m_fireParticle.Draw(ref spriteBatch);
        }

        private void InputUp()
        {
            m_currentSelection--;
            AudioManager.Instance().PlaySound("Menu_Select");
        }

        private void InputDown()
        {
            m_currentSelection++;
            AudioManager.Instance().PlaySound("Menu_Select");
        }

        private void InputEnter(int player)
        {
            AudioManager.Instance().PlaySound("Menu_Enter");
            int selection = m_currentSelection;

            // A full build has no sales row, so its fourth row means quit and is remapped to case
            // 5.
            if (!GameSettings.IsTrial)
                if (selection == 4)
                    selection = 5;

            switch (selection)
            {
                case 1:
                    // The gamepad that confirmed is passed on as the player starting the setup.
                    PiratefishGame.NextState(new SelectPlayersState(m_graphicsDevice, m_contentManager, player));
                    break;
                case 2:
                    PiratefishGame.NextState(new AudioSettingsState(m_graphicsDevice, m_contentManager));
                    break;
                case 3:
                    PiratefishGame.NextState(new HelpState(m_graphicsDevice, m_contentManager));
                    break;
                case 4:
                    PiratefishGame.NextState(new SalesState(m_graphicsDevice, m_contentManager));
                    break;
                case 5:
                    InputEsc();
                    break;
            }
        }

        private void InputEsc()
        {
            PiratefishGame.Terminate();
        }

        void Input(object sender, InputEventArgs e)
        {

            // A and Start both confirm; any other button is ignored.
            switch (e.ButtonInfo.Button)
            {
                case ButtonType.A:
                    InputEnter(e.State.GamepadID);
                    break;
                case ButtonType.Start:
                    InputEnter(e.State.GamepadID);
                    break;
                case ButtonType.Down:
                    InputDown();
                    break;
                case ButtonType.Up:
                    InputUp();
                    break;
            }
        }
    }
}
