/*
 * Runs the game as a stack of states at a fixed 45 updates per second, changing the stack between
 * updates and drawing only the top state inside one SpriteBatch pass. The constructor sets up
 * gamer services, the 1280x720 back buffer and the timing, and seeds the stack with a RootState.
 * LoadContent builds the shared sprite batch, font, factories and render effect, which other code
 * reads through static properties and GameSettings. NextState only queues a state, and Update
 * pushes it on its next active tick, while PreviousState pops at once. Exceptions caught in the
 * lifecycle overrides go to ShowException, which sets a flag that stops state updates and drawing
 * and leaves only F1 or Back to quit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Media;
using Piratfisk;




namespace Piratfisk
{
    public class PiratefishGame : Microsoft.Xna.Framework.Game
    {
        //Member Variables
        private const int m_numberOfUpdatesPerSecond = 45;

        private GraphicsDeviceManager m_graphics;
        
        private EventGamepad eventGamepad            = EventGamepad.FromGamepadID( 0 );

        /// <summary>
        /// Static copy of the window handle, set in the constructor and returned by
        /// GetWindowHandle.
        /// </summary>
        private static IntPtr mWindowHandle;

        //State Variables
        private static Stack<State> m_stateStack     = new Stack<State>();
        /// <summary>
        /// Pending state that Update pushes on its next active tick; null means nothing is queued.
        /// </summary>
        private static State m_nextState             = null;
        /// <summary>
        /// When true and no state is queued, Update pops the top state instead of updating it.
        /// </summary>
        private static bool m_usePreviousState       = false;

        //Resource Variables
        protected static SpriteBatch m_spriteBatch;
        /// <summary>
        /// Loaded from "HUDFont" in LoadContent, so it stays null until then; ShowException draws
        /// its error text with it.
        /// </summary>
        protected static SpriteFont m_font;

        //Media Module
        private static GamerServicesComponent m_gsc;

        //Other
        private bool m_exception;
        /// <summary>
        /// Refreshed by OnGraphicsDeviceReset each time the device resets.
        /// </summary>
        private static VertexDeclaration m_vertexDeclaration;
        /// <summary>
        /// Ring buffer of wall-clock durations, one slot per update, so at the target rate it
        /// covers about the last second.
        /// </summary>
        private TimeSpan[] m_lastUpdateTimes = new TimeSpan[m_numberOfUpdatesPerSecond];
        /// <summary>
        /// Next slot to write in m_lastUpdateTimes; wraps back to 0 at 45.
        /// </summary>
        private int m_currentUpdate;
        /// <summary>
        /// The running instance, used by the static Terminate and PollActive; it is null until the
        /// constructor finishes.
        /// </summary>
        private static PiratefishGame s_this;

        //Constructor
        public PiratefishGame()
        {
            //Setup Ze Graphics
            m_gsc = new GamerServicesComponent(this);
            // Gamer services must be registered as a component for Guide.IsTrialMode in Update to
            // work.
            Components.Add(m_gsc);

            IsMouseVisible = true;

            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferWidth = 1280;
            // Matches the 0..1280 by 0..720 orthographic projection set in LoadContent.
            m_graphics.PreferredBackBufferHeight = 720;

            // 1/45 s is about 22.2 ms, and with a fixed time step the framework calls Update at
            // that interval.
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / m_numberOfUpdatesPerSecond);
            IsFixedTimeStep = true;

            Content.RootDirectory = "Content";

            //Kickstart to root state
            m_stateStack.Push(new RootState(GraphicsDevice, Content, this));

            PiratefishGame.mWindowHandle = Window.Handle;
            s_this = this;
        }

        //Properties
        public static VertexDeclaration BasicVertexDeclaration
        {
            get
            {
                return m_vertexDeclaration;
            }
        }

        public static SpriteBatch SpriteBatch
        {
            get
            {
                return m_spriteBatch;
            }
        }

        public static SpriteFont Font
        {
            get
            {
                return m_font;
            }
        }

        /// <summary>
        /// Get the current state of the game
        /// </summary>
        public static State CurrentState
        {
            get
            {
                // Stack.Peek throws on an empty stack, so this depends on RootState staying at the
                // bottom.
                return m_stateStack.Peek();
            }
        }

        //State Methods
        public static void NextState(State pState)
        {
            // Only records the state, so a second call before the next update replaces the first.
            m_nextState = pState;
        }

        /// <summary>
        /// Pops immediately rather than between updates, in the order Exit, UnloadContent, OnPop,
        /// Pop, then Enter on the newly exposed state.
        /// </summary>
        public static void PreviousState()
        {
            CurrentState.Exit();
            CurrentState.UnloadContent();
            CurrentState.OnPop();
            m_stateStack.Pop();
            CurrentState.Enter();
        }

        public static void Terminate()
        {
            s_this.Exit();
        }

        public static IntPtr GetWindowHandle()
        {
            return PiratefishGame.mWindowHandle;
        }

        protected override void Initialize()
        {
            try
            {
                base.Initialize();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // These two lines run outside the try, so a failure here skips ShowException, which
            // needs both of them.
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_font = Content.Load<SpriteFont>("HUDFont");
           
            try
            {
     
                AnimationFactory.Initialize( this );
                ParticleFactory.Instance().Initialize(Content, GraphicsDevice);
                AwardList.LoadAnimations(Content);

                GameSettings.RenderEffect = new BasicEffect(GraphicsDevice);
                GameSettings.ContentManager = Content;
                GameSettings.GraphicsDevice = GraphicsDevice;

                //Setup matrices
                Matrix translationMatrix = Matrix.CreateTranslation(-640, 360, 0);
                Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up);
                Matrix projectionMatrix = Matrix.CreateOrthographic(
                               GraphicsDevice.Viewport.Width,
                               GraphicsDevice.Viewport.Height,
                               -1, 1);

                GameSettings.RenderEffect.VertexColorEnabled = true;
                GameSettings.RenderEffect.TextureEnabled = true;
                // Culls triangles wound clockwise, so vertex order decides which primitives are
                // visible.
                GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

                // Puts the origin at the bottom-left with y pointing up, so a vertex at (640, 360)
                // lands at the screen centre.
                GameSettings.RenderEffect.Projection = Matrix.CreateOrthographicOffCenter(0, 1280, 0, 720, -1, 1);

                // Called by hand once to fill m_vertexDeclaration before any reset, then
                // subscribed so later resets refresh it.
                OnGraphicsDeviceReset(null, null);
                m_spriteBatch.GraphicsDevice.DeviceReset += OnGraphicsDeviceReset;

                FloatingText.PreCache();

                FloatingText someNewFloatingText = new FloatingText("PickupHealth");
                someNewFloatingText.LoadContent(GraphicsDevice, Content);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void OnGraphicsDeviceReset(object sender, EventArgs e)
        {
            try
            {
                // Its position, colour and texture fields match the effect's VertexColorEnabled
                // and TextureEnabled settings.
                m_vertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
             }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }

        protected override void UnloadContent()
        {
            try
            {
                Content.Unload();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            
        }

        protected override void BeginRun()
        {
            try
            {
                // Queued rather than pushed, so the splash state becomes current on the first
                // active Update, after RootState.Exit is called.
                NextState(new SplashSolvonorState(GraphicsDevice, Content));
                GraphicsDevice.Clear(Color.Black);
                base.BeginRun();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        //Update
        protected override void Update(GameTime gameTime)
        {
            // While the window is inactive, only the framework components update; input, states
            // and audio are skipped.
            if(!IsActive)
            {
                base.Update(gameTime);
            }
            else
            {
                EventGamepad.UpdateGamepads();

                // Re-read on every active tick, so a change in trial status shows up in
                // GameSettings within one update.
                GameSettings.IsTrial = Guide.IsTrialMode;

                // After an error, only F1 on the keyboard or Back on pad 0 is polled, and
                // base.Update is skipped.
                if (m_exception)
                {
                    KeyboardState keyboardState = Keyboard.GetState();
                    GamePadState gamePadState = GamePad.GetState(0);

                    if (keyboardState.IsKeyDown(Keys.F1) || gamePadState.IsButtonDown(Buttons.Back))
                    {
                        Exit();
                    }
                    return;
                }

                DateTime previousUpdateTime;
                try
                {
                    previousUpdateTime = DateTime.Now;

                    // A tick that changes the stack does not also update a state. Pushing calls
                    // Exit on the old top, then OnPush, LoadContent and Enter on the new one.
                    if (m_nextState != null)
                    {
                        CurrentState.Exit();
                        m_stateStack.Push(m_nextState);
                        m_usePreviousState = false;
                        m_nextState = null;
                        CurrentState.OnPush();
                        CurrentState.LoadContent();
                        CurrentState.Enter();
                    }
                    else if (m_usePreviousState)
                    {
                        // Same teardown order as PreviousState, and both flags are cleared so that
                        // no second transition follows.
                        CurrentState.Exit();
                        CurrentState.UnloadContent();
                        CurrentState.OnPop();
                        m_stateStack.Pop();
                        m_usePreviousState = false;
                        m_nextState = null;
                        CurrentState.Enter();
                    }
                    else
                    {
                        // Elapsed time in seconds, about 0.0222 at the target rate.
                        CurrentState.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    }

                    base.Update(gameTime);

                    //Update Profiling stats
                    m_lastUpdateTimes[m_currentUpdate] = DateTime.Now - (previousUpdateTime);
                    // After 45 updates the index wraps to 0 and the buffer totals are summed.
                    m_currentUpdate++;
                    if (m_currentUpdate >= m_numberOfUpdatesPerSecond)
                    {
                        m_currentUpdate = 0;
                        int time = 0;
                        for (int i = 0; i < m_numberOfUpdatesPerSecond; i++)
                        {
                            time += (m_lastUpdateTimes[i]).Milliseconds;
                        }
                    }

                    // Audio updates after the state, so sounds triggered this tick are handled in
                    // the same frame.
                    AudioManager.Instance().Update();
                }
                catch (Exception ex)
                {
                    ShowException(ex);
                }
            }
        }

        //Draw
        protected override void Draw(GameTime gameTime)
        {
            // The screen is not redrawn after an error, so the text that ShowException drew stays
            // visible.
            if (m_exception)
            {
                return;
            }

            try
            {
                //CLEAR ze screen 

                GraphicsDevice.Clear(Color.Black);

                //Draw Ze currentstate
                m_spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.NonPremultiplied);

                // All states draw inside one Begin/End pair using deferred sorting and
                // non-premultiplied alpha blending.
                CurrentState.Draw(ref m_spriteBatch);

                m_spriteBatch.End();

                base.Draw(gameTime);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Sets the error flag, then paints the error screen once right away; Update and Draw read
        /// the flag afterwards.
        /// </summary>
        public void ShowException(Exception err)
        {
            m_exception = true;

            string stackTrace = err.StackTrace;
            string message = "";
            // Walks the chain of inner exceptions, putting each message on its own line, while
            // keeping only the outermost stack trace.
            while (err != null)
            {
                message += err.Message + "\n";
                err = err.InnerException;
            }

            try
            {
                // End throws when no batch is open, which is ignored here so that a fresh Begin
                // can follow.
                m_spriteBatch.End();
            }
            catch (Exception)
            {
            }
            m_spriteBatch.GraphicsDevice.Clear(Color.White);
            m_spriteBatch.Begin();
            // Black text drawn at (80, 55) on the white screen cleared just before.
            m_spriteBatch.DrawString(Font, message + "\n\n" + stackTrace, new Vector2(80, 55), Color.Black);
            m_spriteBatch.End();
        }

         internal static bool PollActive()
         {
             // Lets other code check whether the window is focused without holding a reference to
             // the game.
             return s_this.IsActive;
         }
    }
}
