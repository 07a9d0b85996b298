/*
 * Shows the purchase screen: in trial mode a buy prompt with A and Y buttons, otherwise a
 * purchased message, both over the menu background with a B back prompt. Enter subscribes the
 * Input handler on all four gamepads and Exit removes it. LoadContent must run before Update or
 * Draw. In trial mode A opens the marketplace for the gamer on the pressing pad or asks for
 * sign-in instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    /// <summary>
    /// <para>Class for the sales state</para>
    /// </summary>
    class SalesState : State
    {
        private Texture2D m_bg;
        private Texture2D m_fg_buy;
        private Texture2D m_fg_congrats;
        private Texture2D m_back;

        /// <summary>
        /// Button prompts are animations; only m_buttonA is advanced in Update, so the others show
        /// a fixed frame.
        /// </summary>
        private Animation m_buttonA;
        private Animation m_buttonB;
        private Animation m_buttonY;

        private Vector2 m_backPos;
        private Vector2 m_buttonAPos;
        private Vector2 m_buttonBPos;
        private Vector2 m_buttonYPos;

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="graphicsDevice">Graphics device</param>
        /// <param name="contentManager">Content manager</param>
        public SalesState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
        }

        /// <summary>
        /// <para>Enter the state</para>
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            // Subscribing on IDs 0 to 3 lets any controller use the screen; e.State.GamepadID
            // later tells Input which pad was pressed.
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
            }

            // Screen positions for the prompts; Back and B match those used on the credits screen.
            m_backPos.X = 1130f;
            m_backPos.Y = 604f;
            m_buttonBPos.X = 1075f;
            m_buttonBPos.Y = 593f;
            m_buttonAPos.X = 435f;
            m_buttonAPos.Y = 538f;
            m_buttonYPos.X = 778f;
            m_buttonYPos.Y = 595f;
        }

        /// <summary>
        /// <para>Exit the state</para>
        /// </summary>
        public override void Exit()
        {
            // Exit removes exactly the handlers Enter added; delegates for the same method and
            // instance compare equal, so the new delegate matches.
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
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
            m_bg = ContentManager.Load<Texture2D>(@"Textures\Menu\MenuBackground");
            m_fg_buy = ContentManager.Load<Texture2D>(@"Textures\Menu\sales screen");
            m_fg_congrats = ContentManager.Load<Texture2D>(@"Textures\Menu\GamePurchased");
            m_back = ContentManager.Load<Texture2D>(@"Textures\Menu\Back");

            m_buttonA = AnimationFactory.GetInstance().GetAnimation("button_a");
            m_buttonB = AnimationFactory.GetInstance().GetAnimation("button_b");
            m_buttonY = AnimationFactory.GetInstance().GetAnimation("button_y");
            // Y is never updated, so it stays on the frame set here.
            m_buttonY.CurrentFrame = 1;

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
            base.Update(deltaTime);

            m_buttonA.Update(deltaTime);
        }

        /// <summary>
        /// <para>Draw</para>
        /// </summary>
        /// <param name="spriteBatch">Spritebatch</param>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // Background first, then one of the two foregrounds; the B prompt and Back label are
            // drawn on top in both modes.
            spriteBatch.Draw(m_bg, new Vector2(0, 0), Color.White);
            // Guide.IsTrialMode is read every frame, so the screen shows the purchased message as
            // soon as it turns false, without reloading.
            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(m_fg_buy, new Vector2(0, 0), Color.White);
                m_buttonA.Draw(spriteBatch, m_buttonAPos, 0f, Vector2.Zero, 1f);
                m_buttonY.Draw(spriteBatch, m_buttonYPos, 0f, Vector2.Zero, 1f);
            }
            else
            {
                spriteBatch.Draw(m_fg_congrats, new Vector2(0, 0), Color.White);
            }
            m_buttonB.Draw(spriteBatch, m_buttonBPos, 0f, Vector2.Zero, 1f);
            spriteBatch.Draw(m_back, m_backPos, Color.White);
        }

        /// <summary>
        /// <para>Handle input</para>
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Input args</param>
        void Input(object sender, InputEventArgs e)
        {
            // While the guide overlay is visible, every press is ignored.
            if (!Guide.IsVisible)
            {
                switch (e.ButtonInfo.Button)
                {
                    case ButtonType.None:
                    {
                        break;
                    }
                    case ButtonType.A:
                    {
                        // In trial mode A looks for the signed-in gamer whose PlayerIndex matches
                        // the pressed pad; outside trial mode A falls through to InputEscape.
                        if (Guide.IsTrialMode)
                        {
                            bool found = false;
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            {
                                if ((int)gamer.PlayerIndex == e.State.GamepadID)
                                {
                                    found = true;
                                    // Only a gamer allowed to buy content gets the marketplace;
                                    // otherwise, as when no signed-in gamer uses this pad, sign-in
                                    // opens with one pane and online profiles only.
                                    if (gamer.Privileges.AllowPurchaseContent == true)
                                    {
                                        Guide.ShowMarketplace(gamer.PlayerIndex);
                                    }
                                    else
                                    {
                                        Guide.ShowSignIn(1, true);
                                    }
                                }
                            }
                            if (!found)
                            {
                                Guide.ShowSignIn(1, true);
                            }
                            // This break leaves the switch, so in trial mode A never leaves the
                            // screen.
                            break;
                        }
                        InputEscape();
                        break;
                    }
                    case ButtonType.B:
                    {
                        InputEscape();
                        break;
                    }
                    case ButtonType.Y:
                        // Y opens sign-in only during the trial; in the full game it does nothing.
                        if (Guide.IsTrialMode)
                        {
                            Guide.ShowSignIn(1, true);
                        }
                        break;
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
        }

        /// <summary>
        /// <para>Input up</para>
        /// </summary>
        void InputUp()
        {

        }

        /// <summary>
        /// <para>Input down</para>
        /// </summary>
        void InputDown()
        {

        }

        /// <summary>
        /// <para>Input enter</para>
        /// </summary>
        void InputEnter()
        {

        }

        /// <summary>
        /// <para>Input escape</para>
        /// </summary>
        void InputEscape()
        {
            // Plays the back sound, then returns to the previous state.
            AudioManager.Instance().PlaySound("Menu_Back");
            PiratefishGame.PreviousState();
        }
    }
}
