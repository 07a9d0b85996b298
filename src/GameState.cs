/*
 * Runs one match. OnPush builds a Ship and a Player for each active controller, registers each
 * ship's collider in the quad tree created by the constructor, then builds the level and adds
 * clouds and a pickup spawner. Update counts the clock down, updates objects, runs collision tests
 * and applies queued object changes, then draws the clock and floating text. OnPush packs
 * GameSettings' player arrays so the connected players fill the first slots, and it keeps copies
 * that OnPop puts back. When the time reaches zero, GameOver is set and the controller switches to
 * a GameStateEnding that wraps this state.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Piratfisk.States;
using Piratfisk.QuadTree;
using Piratfisk.Pickups;
using Piratfisk.Effects;

namespace Piratfisk
{
    class GameState : State
    {
        private SpriteFont m_timeFont;
        private Color m_timeFontColor;

        /// <summary>
        /// True once the music has been stopped near the end of the match
        /// </summary>
        private bool m_criticalMusicActivated = false;
        /// <summary>
        /// Set once fewer than 10 seconds remain. From then on the clock is red and a countdown
        /// sound ticks.
        /// </summary>
        private bool m_criticalTime;
        /// <summary>
        /// Seconds since the last countdown tick. It starts at 1 so the first tick plays on the
        /// same frame that critical time begins.
        /// </summary>
        private float m_criticalTimer;

        private Texture2D m_clockBg;
        private Vector2 m_clockPos = new Vector2(560, 0);

        /// <summary>
        /// Used for floating text, such as "Cargo upgraded, 5 coins awarded" where the text floats upwards and fades.
        /// </summary>
        private List<FloatingText> m_floatingText = new List<FloatingText>();
        private GameStateController m_controller;
        public GameStateController Controller
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        private bool[] m_activePlayers;
        private string[] m_playerCountries;

        public GameState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            // A new tree is created for each GameState and shared through GameSettings. It covers
            // x from -10 to 1290 and y from -10 to 730.
            GameSettings.QuadTree = new Piratfisk.QuadTree.QuadTree(new Microsoft.Xna.Framework.Rectangle(-10, -10, 1300, 740));
        }

        public override void Enter() 
        {
            // If the match is already over when this state is entered, it hands control straight
            // back to the previous state.
            if (GameSettings.GameOver)
            {
                PiratefishGame.PreviousState();
            }
        }
        public override void Exit() { }

        public override void OnPush()
        {
            m_timeFontColor = new Color(230, 204, 0);
            m_criticalTime = false;
            m_criticalMusicActivated = false;
            m_criticalTimer = 1.0f;

            // The flags and countries are copied before the loop below rewrites them in place, so
            // that OnPop can restore the player's original choices.
            int connectedPlayers = 0;
            m_activePlayers = new bool[GameSettings.ActivePlayers.Length];
            m_playerCountries = (string[])GameSettings.PlayerCountries.Clone();

            for (int i = 0; i < GameSettings.ActivePlayers.Length; i++)
            {
                m_activePlayers[i] = GameSettings.ActivePlayers[i];

                if (GameSettings.ActivePlayers[i])   
                {
                    connectedPlayers++;
                }
            }          

            GameStats.ResetStats();
            Array.Clear(GameSettings.Ships, 0, GameSettings.Ships.Length);
            Ship[] ships = new Ship[connectedPlayers];

            // player counts the filled ship slots while controllerID walks over the controllers.
            // For example, with flags {false,true,false,true}: connectedPlayers is 2, controller 1
            // becomes ship 1 in slot 0, controller 3 becomes ship 2 in slot 1, and the loop stops
            // once player reaches 2.
            for (int player = 0, controllerID = 0; player < connectedPlayers; controllerID++)
            {
                if (GameSettings.ActivePlayers[controllerID])
                {
                    Ship ship = new Ship(player + 1, controllerID, 
                                         AnimationFactory.GetInstance().GetAnimation("Ship" + GameSettings.PlayerCountries[controllerID]));

                    // Moves the country down to the packed slot. player never exceeds
                    // controllerID, so this never overwrites an entry that the loop still has to
                    // read.
                    GameSettings.PlayerCountries[player] = GameSettings.PlayerCountries[controllerID];

                    AddObject(ship);
                    AddObject(new Player(ship, controllerID));

                    GameStats.AddPlayer(ship);

                    // The trigger routes quad-tree contacts to the ship's solid-collision enter
                    // and leave handlers.
                    Trigger trigger = new Trigger();
                    trigger.OnTrigger += ship.OnTriggeredSolid;
                    trigger.OffTrigger += ship.OffTriggeredSolid;

                    GameSettings.QuadTree.AddObject(ship.Collidable, trigger);
                    ships[player] = ship;
                    GameSettings.Ships[player] = ship;

                    player++;
                }
            }

            // Rewrites the flags to match the packed slots. For example, {false,true,false,true}
            // becomes {true,true,false,false}.
            for(int i = 0; i < GameSettings.ActivePlayers.Length; i++)
            {
                if (i < connectedPlayers)
                {
                    GameSettings.ActivePlayers[i] = true;
                }
                else
                {
                    GameSettings.ActivePlayers[i] = false;
                }
            }
            

            LevelBuilderV3.CreateLevel(GameSettings.NextLevel, ref ships);

            StatusBar.LoadContent(m_contentManager);

            // Init cloud shader
            Effect cloudShader = GameSettings.ContentManager.Load<Effect>(@"Shaders\Cloud");
            // Shifts pixel coordinates by (-640,-360) so the origin lies at the centre, where the
            // orthographic projection's viewport-sized box is centred.
            Matrix translation = Matrix.CreateTranslation(-(640), -(360), 0);
            Matrix projection = Matrix.CreateOrthographic(m_graphicsDevice.Viewport.Width, m_graphicsDevice.Viewport.Height, -1, 1);
            cloudShader.Parameters["Translation"].SetValue(translation);
            cloudShader.Parameters["Projection"].SetValue(projection);
            cloudShader.Parameters["ShadowStrength"].SetValue(0.55f);

            Texture2D cloudTexture = GameSettings.ContentManager.Load<Texture2D>(@"Textures\Effect\Cloud");

            AddObject(new Cloud(cloudShader, 49, cloudTexture));

            // Init pickup spawner
            AddObject(new Spawner());
            
        }

        public override void OnPop()
        {
            // Restores the flags and countries saved in OnPush, undoing the packing done there.
            GameSettings.ActivePlayers = m_activePlayers;
            GameSettings.PlayerCountries = m_playerCountries;
        }

        public override void LoadContent()
        {
            m_timeFont = m_contentManager.Load<SpriteFont>("TimeFont");

            m_clockBg = m_contentManager.Load<Texture2D>(@"Textures\Hud\Clock_BG");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            //Stop the music once game time has reached 70 sec.
            if( GameSettings.GameTime.TotalSeconds <= 70 && !m_criticalMusicActivated )
            {
                // GameTime is the time remaining. The flag makes StopMusic run only once rather
                // than on every frame after 70 seconds remain.
                m_criticalMusicActivated = true;
                AudioManager.Instance().StopMusic();
            }

            // Critical time
            if( false == m_criticalTime && GameSettings.GameTime.TotalSeconds < 10.0 )
            {
                m_timeFontColor = new Color(255, 0, 0);
                m_criticalTime = true;
            }

            if( m_criticalTime )
            {
                // Plays one tick per second of accumulated deltaTime. The timer resets to 0 on
                // each tick and counts back up to 1.
                if (m_criticalTimer >= 1)
                {
                    AudioManager.Instance().PlaySound("Timer_Countdown");
                    m_criticalTimer = 0;
                }

                m_criticalTimer += deltaTime;
            }

            // Counter gameover
            if (GameSettings.GameTime.TotalSeconds <= 0)
            {
                GameSettings.GameOver = true;
                // Clamps a negative remainder to zero so the clock reads 00:00.
                GameSettings.GameTime = TimeSpan.Zero;
            }

            if (GameSettings.GameOver)
            {
                m_controller.SetState(new GameStateEnding(this, m_controller));
            }

            // Objects move first, so the collision test sees this frame's positions. Object adds
            // and removes are applied only after the collision test.
            base.Update(deltaTime);
            GameSettings.QuadTree.RunCollisionTest();
            AddSortRemove();

            for (int i = 0; i < m_floatingText.Count; i++)
            {
                m_floatingText[i].Update(deltaTime);
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);

            // Render floating text
            for (int i = 0; i < m_floatingText.Count; i++)
            {
                m_floatingText[i].Draw(ref spriteBatch);
            }

            // Render visual clock
            spriteBatch.Draw(m_clockBg, m_clockPos, Color.White);

            // Convert time into minutes and seconds
            float seconds = (float)GameSettings.GameTime.TotalSeconds;
            // Sub-second parts are dropped. For example, 125.7 seconds becomes 125, which gives
            // mins 2 and secs 5 and displays as 02:05.
            int secs = (int)seconds % 60;
            int mins = (int)seconds / 60;

            //Render time
            string timeText = string.Format("{0:00}:{1:00}", mins, secs);
            // A black copy offset by two pixels is drawn first to act as a drop shadow.
            spriteBatch.DrawString(m_timeFont, timeText, new Vector2(603, 38), Color.Black);
            spriteBatch.DrawString(m_timeFont, timeText, new Vector2(601, 36), m_timeFontColor);
        }
    }
}
