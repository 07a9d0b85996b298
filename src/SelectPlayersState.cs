/*
 * Runs the country-select screen, where up to four gamepads join, each claims a distinct country
 * read from Countries.xml, and each marks itself ready. OnPush loads the countries and players.
 * LoadContent then loads the flags and counts the countries, so it needs OnPush to have run first
 * for m_maxCountries to be nonzero. Enter activates the starting player and subscribes Input to
 * every gamepad's ButtonPress, and Exit unsubscribes it. A country's SelectedBy and a player's
 * Selection are kept paired, so two active players never hold the same country. Once at least two
 * players are active and all are ready, A or Start from a ready player stores the chosen country
 * names in GameSettings and moves on to SelectLevelState.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using Piratfisk.Effects;

namespace Piratfisk
{
    class SelectPlayersState : State
    {
        /// <summary>
        /// Player1 to Player4 have the values 0 to 3, so (SlotOccupation)playerIndex maps a player
        /// index straight onto its slot; None is 4.
        /// </summary>
        enum SlotOccupation { Player1, Player2, Player3, Player4, None }

        /// <summary>
        /// SelectedBy names the player holding this country, or None. Flag is the large waving flag
        /// shown in that player's slot while the country is held.
        /// </summary>
        class Country
        {
            public SlotOccupation SelectedBy;
            public string CountryName;
            public Texture2D Thumbnail;
            public Vector2 Position;
            public Texture2D FlagImage;
            public Flag Flag;
        }

        /// <summary>
        /// Selection indexes m_countryList. MarkerPosition follows the selected thumbnail, while
        /// FlagPosition is the player's fixed slot where the chosen flag is shown.
        /// </summary>
        class Playa
        {
            public bool Active;
            public bool Ready;
            public int Selection;
            public Vector2 MarkerPosition;
            public Vector2 FlagPosition;
            public Texture2D MarkerImage;
            public Gamepad Gamepad;
        }

        Texture2D m_background;
        Texture2D m_overlay;
        Texture2D m_confirmTexture;
        Texture2D m_continueTexture;
        Texture2D m_backTexture;
        Texture2D m_buttonA;
        Texture2D m_buttonB;
        Texture2D m_lockedCountry;

        Animation m_noticeAnimation;
        Animation m_aButton;

        Vector2 m_continuePosition;
        Vector2 m_backPosition;
        Vector2 m_buttonAPosition;
        Vector2 m_buttonBPosition;
        Vector2 m_noticePosition;

        /// <summary>
        /// Recomputed by CheckAllReady after every state change; Draw and InputEnter read it.
        /// </summary>
        bool m_allReady;
        /// <summary>
        /// While set, the locked-country notice is shown; m_lockedTimer counts down the seconds
        /// left.
        /// </summary>
        bool m_lockedOption;

        List<Country> m_countryList = new List<Country>();
        List<Playa> m_playerList = new List<Playa>();

        List<GamePadState> m_currentGamePadStates = new List<GamePadState>();
        List<GamePadState> m_previousGamePadStates = new List<GamePadState>();
       
        /// <summary>
        /// Counted in LoadContent; it is the wrap bound for left and right moves.
        /// </summary>
        int m_maxCountries = 0;
        /// <summary>
        /// Refreshed every Update by CheckTrial. A selection index at or above this value is
        /// refused in trial mode.
        /// </summary>
        int m_availableCountries = 0;
        int m_StartingPlayer;
        float m_lockedTimer;

        public SelectPlayersState(GraphicsDevice graphicsDevice, ContentManager contentManager, int player)
            : base(graphicsDevice, contentManager)
        {
            m_StartingPlayer = player;
        }

        public override void Enter()
        {
            // After a finished game, all players, selections and visible flags are cleared, and
            // the screen steps straight back to the previous state without subscribing input.
            if(GameSettings.GameOver)
            {
                for(int i = 0; i < 4; ++i)
                {
                    GameSettings.ActivePlayers[i] = false;
                    // Each player's Selection is still used to find and hide its flag, even though
                    // the player is now inactive.
                    m_playerList[i].Active = false;
                    m_countryList[m_playerList[i].Selection].Flag.Visible = false;
                }
                foreach (var country in m_countryList)
                {
                    country.SelectedBy = SlotOccupation.None;
                }
                
                m_allReady = false;
                PiratefishGame.PreviousState();
            }

            else
            {
                for (int i = 0; i < 4; i++)
                {
                    m_currentGamePadStates.Add(GamePad.GetState((PlayerIndex)i));
                    m_previousGamePadStates.Add(GamePad.GetState((PlayerIndex)i));
                }

                // Does nothing if that player is already active, so re-entering keeps the existing
                // selection.
                SetActivePlayer(m_StartingPlayer);
                CheckAllReady();
                // Subscribing here is matched by the removal in Exit, which keeps handlers from
                // stacking across repeated Enter calls.
                for (int i = 0; i < 4; ++i)
                {
                    EventGamepad.FromGamepadID(i).ButtonPress += Input;
                }
                base.Enter();
            }
        }

        public override void Exit()
        {
            for (int i = 0; i < 4; ++i)
            {
                EventGamepad.FromGamepadID(i).ButtonPress -= Input;
            }
            base.Exit();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Loads each flag's content and counts countries, so m_countryList must already be
            // filled by OnPush.
            for (int i = 0; i < m_countryList.Count; i++)
            {
                m_countryList[i].Flag.LoadContent(m_graphicsDevice, m_contentManager);
                m_maxCountries++;
            }

            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\MenuBackground");
            m_overlay = m_contentManager.Load<Texture2D>("Textures\\Menu\\PlayerSelect_bg");
            m_confirmTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\CheckMark");
            m_continueTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Continue");
            m_backTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Back");
            m_buttonA = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Abutton_small_coloured");
            m_buttonB = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Bbutton_small_coloured");
            m_lockedCountry = m_contentManager.Load<Texture2D>("Textures\\Menu\\Flags\\Flag_Small_Locked");


            // Paused so the frame does not advance on its own; DrawNotifications picks frame 0 or
            // 1 by hand.
            m_noticeAnimation = AnimationFactory.GetInstance().GetAnimation("Notices");
            m_noticeAnimation.Paused = true;

            m_aButton = AnimationFactory.GetInstance().GetAnimation("button_a");
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void OnPush()
        {
            base.OnPush();

            LoadCountries();
            LoadPlayers();

            m_backPosition = new Vector2(1130, 604);
            m_buttonBPosition = new Vector2(1075, 593);
            m_continuePosition = new Vector2(1060, 640);
            m_buttonAPosition = new Vector2(1005, 629);
            m_noticePosition = new Vector2(362, 590);
            for (int i = 0; i < 4; i++)
            {
                m_currentGamePadStates.Add(GamePad.GetState((PlayerIndex)i));
                m_previousGamePadStates.Add(GamePad.GetState((PlayerIndex)i));
            }
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        private void LoadCountries()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the file loads.
            doc.XmlResolver = null;

            doc.Load("Countries.xml");

            // Expects a root element Countries whose children each carry name, x and y attributes.
            // A missing attribute makes .Value throw, and the coordinates are parsed with
            // FileParsing.Culture.
            XmlNode node = doc.SelectSingleNode("Countries");
            XmlNodeList countryNodes = node.ChildNodes;

            Random r = new Random();
            
            Effect flagEffect = m_contentManager.Load<Effect>(@"Shaders\Test");
            // The translation moves the point (640, 360) to the origin. The view looks down -Z
            // from z = 1, and the orthographic projection is sized to the viewport.
            Matrix worldTranslation = Matrix.CreateTranslation(-640, -360, 0);
            Matrix viewMatrix = Matrix.CreateLookAt(
                              new Vector3(0, 0, 1),
                              new Vector3(0, 0, 0), Vector3.Up);
            Matrix projectionMatrix = Matrix.CreateOrthographic(m_graphicsDevice.Viewport.Width, m_graphicsDevice.Viewport.Height, -1.0f, 1.0f);
            flagEffect.Parameters["Translation"].SetValue(worldTranslation);
            flagEffect.Parameters["View"].SetValue(viewMatrix);
            flagEffect.Parameters["Projection"].SetValue(projectionMatrix);
            // Culling is turned off so triangles are drawn whatever their winding.
            flagEffect.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            

            for (int i = 0; i < countryNodes.Count; i++)
            {
                Country country = new Country();

                country.CountryName = countryNodes.Item(i).Attributes.GetNamedItem("name").Value;

                Vector2 position = new Vector2();
                position.X = float.Parse(countryNodes.Item(i).Attributes.GetNamedItem("x").Value, FileParsing.Culture);
                position.Y = float.Parse(countryNodes.Item(i).Attributes.GetNamedItem("y").Value, FileParsing.Culture);
                country.Position = position;
                country.SelectedBy = SlotOccupation.None;
                // Thumbnail and big-flag textures are found by appending the country name, so each
                // name in the XML needs matching Flag_Small_ and Flag_Big_ assets.
                country.Thumbnail = ContentManager.Load<Texture2D>("Textures\\Menu\\Flags\\Flag_Small_" + country.CountryName);
                country.FlagImage = ContentManager.Load<Texture2D>("Textures\\Menu\\Flags\\Flag_Big_" + country.CountryName);
                Flag flag = new Flag(Vector2.Zero, 14, 14, Flag.SolidEdge.Top, country.FlagImage);
                // Start time falls in [0, 2.25) and speed in [7.5, 8.5), so the flags begin at
                // different points in their motion.
                flag.ElapsedTime = (float)r.NextDouble() * (2.5f - 0.25f);
                flag.Speed = 8.0f + (float)r.NextDouble() * (1.0f) - 0.5f;
                flag.XAmplitude = 0.9f;
                flag.YAmplitude = 0.8f;
                flag.Visible = false;
                country.Flag = flag;
                
                // Each flag is registered as an object of PiratefishGame.CurrentState but starts
                // hidden until a player holds its country.
                PiratefishGame.CurrentState.AddObject(country.Flag);

                m_countryList.Add(country);
            }
        }

        private void LoadPlayers()
        {
            // i runs from 1 to 4 to match the Player1Selection to Player4Selection texture names.
            // The gamepad id is i - 1, and the slot X is 145 + 170·i, giving 315, 485, 655 and 825
            // at y = 300.
            for (int i = 1; i <= 4; i++)
            {
                Playa player = new Playa();
                player.Active = false;
                player.Ready = false;
                // Every player starts pointing at country 0 without claiming it; SetActivePlayer
                // later picks the first free country.
                player.Selection = 0;
                player.MarkerImage = m_contentManager.Load<Texture2D>("Textures\\Menu\\Player" + i + "Selection");
                player.MarkerPosition = m_countryList[player.Selection].Position;
                player.Gamepad = new Gamepad(i - 1);
                player.FlagPosition = new Vector2(145 + 170 * i, 300);
                m_playerList.Add(player);
            }
            // Country 0's flag is placed at the first player's slot and advanced 0.001 s while
            // still hidden.
            m_countryList[0].Flag.Position = m_playerList[0].FlagPosition;
            m_countryList[0].Flag.Visible = false;
            m_countryList[0].Flag.Update(0.001f);
        }

        /// <summary>
        /// Claims the first unclaimed country in list order for the joining player and shows its
        /// flag in that player's slot. If none is free, the player becomes active but keeps its old
        /// Selection. Player index 0 joins without the enter sound. GameSettings.ActivePlayers is
        /// kept in step with the player's Active flag.
        /// </summary>
        private void SetActivePlayer(int player)
        {
            if(!m_playerList[player].Active)
            {
                m_playerList[player].Active = true;
                for (int i = 0; i < m_countryList.Count; i++)
                {
                    if (m_countryList[i].SelectedBy == SlotOccupation.None)
                    {
                        m_countryList[i].SelectedBy = (SlotOccupation)player;  
                        m_playerList[player].Selection = i;
                        m_playerList[player].MarkerPosition = m_countryList[m_playerList[player].Selection].Position;
                        Flag flag = m_countryList[m_playerList[player].Selection].Flag;
                        flag.Position = m_playerList[player].FlagPosition;
                        flag.Visible = true;
                        break;
                    }
                }
                if(player != 0)
                {
                    AudioManager.Instance().PlaySound("Menu_Enter");
                }
                GameSettings.ActivePlayers[player] = m_playerList[player].Active;
            }
        }

        /// <summary>
        /// Frees the player's country and hides its flag, so other players can move onto it.
        /// </summary>
        private void SetInactivePlayer(int player)
        {
            if(m_playerList[player].Active)
            {
                m_playerList[player].Active = false;
                Flag flag = m_countryList[m_playerList[player].Selection].Flag;
                flag.Visible = false;
                m_countryList[m_playerList[player].Selection].SelectedBy = SlotOccupation.None;
                AudioManager.Instance().PlaySound("Menu_Back");
                GameSettings.ActivePlayers[player] = m_playerList[player].Active;
            }
        }

        public override void Update(float deltaTime)
        {
            m_aButton.Update(deltaTime);

            // Runs before input for the next frame is handled, so m_availableCountries is always
            // current when InputEnter reads it.
            CheckTrial();

            UpdateNotifications(deltaTime);

            base.Update(deltaTime);
        }

        /// <summary>
        /// The notice turns off once the timer reaches zero, and the timer is clamped at zero.
        /// </summary>
        private void UpdateNotifications(float deltaTime)
        {
            if (m_lockedOption)
            {
                m_lockedTimer -= deltaTime;
                if (m_lockedTimer <= 0.0f)
                {
                    m_lockedTimer = 0.0f;
                    m_lockedOption = false;
                }
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            spriteBatch.Draw(m_overlay, Vector2.Zero, Color.White);

            DrawNotifications(spriteBatch);

            for (int i = 0; i < m_countryList.Count; i++)
            {
                spriteBatch.Draw(m_countryList[i].Thumbnail, m_countryList[i].Position, Color.White);

                // In trial mode, countries at index 4 and above get the locked overlay, matching
                // m_availableCountries = 4.
                if(GameSettings.IsTrial)
                {
                    if(i > 3)
                    {
                        spriteBatch.Draw(m_lockedCountry, m_countryList[i].Position, Color.White);
                    }
                }
            }
            for (int i = 0; i < m_playerList.Count; i++)
            {
                if (m_playerList[i].Active)
                {
                    // Places the marker 6 px left of and 27 px above the selected thumbnail's
                    // position.
                    Vector2 markerOffset = new Vector2(-6, -27);
                    markerOffset += m_playerList[i].MarkerPosition;
                    spriteBatch.Draw(m_playerList[i].MarkerImage, markerOffset, Color.White);
                    if (m_playerList[i].Ready)
                    {
                        spriteBatch.Draw(m_confirmTexture, m_countryList[m_playerList[i].Selection].Position + new Vector2(-9, 0), Color.White);
                    }
                }
                else
                {
                    // Free slots show the animated A prompt at the slot position plus (44, 42),
                    // inviting that pad to join.
                    Vector2 textureOffset = new Vector2(44, 42);
                    textureOffset += m_playerList[i].FlagPosition;
                    m_aButton.Draw(spriteBatch, textureOffset, 0, Vector2.Zero, 1.0f);
                }
            }
            spriteBatch.Draw(m_backTexture, m_backPosition, Color.White);
            spriteBatch.Draw(m_buttonB, m_buttonBPosition, Color.White);
            spriteBatch.Draw(m_continueTexture, m_continuePosition, Color.White);

            // The continue prompt animates only when CheckAllReady found at least two active
            // players, all ready.
            if(m_allReady)
            {
                m_aButton.Draw(spriteBatch, m_buttonAPosition, 0, Vector2.Zero, 1.0f);
            }
            else
            {
                spriteBatch.Draw(m_buttonA, m_buttonAPosition, Color.White);
            }
            base.Draw(ref spriteBatch);
        }

        private void DrawNotifications(SpriteBatch spriteBatch)
        {
            // Counts from GameSettings.ActivePlayers, which SetActivePlayer and SetInactivePlayer
            // keep matched to the players' Active flags.
            int playersPlaying = CountPlayers();
            bool notEnoughPlayers = playersPlaying < 2;

            if (notEnoughPlayers)
            {
                m_noticeAnimation.CurrentFrame = 0;
            }
            // Set after the not-enough-players frame, so the locked notice wins when both apply.
            if (m_lockedOption)
            {
                m_noticeAnimation.CurrentFrame = 1;
            }
            if (notEnoughPlayers || m_lockedOption)
            {
                m_noticeAnimation.Draw(spriteBatch, m_noticePosition, 0, Vector2.Zero, 1.0f);
            }
        }

        private static int CountPlayers()
        {
            int count = 0;
            for (int i = 0; i < 4; i++)
            {
                if (GameSettings.ActivePlayers[i])
                    count++;
            }
            return count;
        }

        private void Input(object sender, InputEventArgs e)
        {
            // Only gamepad ids 0 to 3 reach a handler; any other id is ignored.
            for (int i = 0; i < 4; i++)
            {
                if (e.State.GamepadID == i)
                {
                    switch (e.ButtonInfo.Button)
                    {
                        case ButtonType.A:
                            InputEnter(i);
                            break;

                        case ButtonType.B:
                            InputBack(i);
                            break;

                        // Start behaves exactly like A.
                        case ButtonType.Start:
                            InputEnter(i);
                            break;

                        // Back from any pad leaves the screen, whatever that player's state.
                        case ButtonType.Back:
                            InputEscape();
                            break ;

                        case ButtonType.Left:
                            InputLeft(i);
                            break;

                        case ButtonType.Right:
                            InputRight(i);
                            break;
                    }
                }
            }
        }

        private void InputLeft(int player)
        {
            if (m_playerList[player].Active && !m_playerList[player].Ready)
            {
                Flag flag = m_countryList[m_playerList[player].Selection].Flag;
                flag.Visible = false;

                int startingSelection = m_playerList[player].Selection;
                // The current country is held by this player, so the loop always moves at least
                // once. It steps down, wrapping from 0 to m_maxCountries - 1, until it reaches an
                // unclaimed country. Example with six countries: from 1, with 0 held by another
                // player, it checks 0 and then lands on 5.
                while (m_countryList[m_playerList[player].Selection].SelectedBy != SlotOccupation.None)
                {
                    if (m_playerList[player].Selection > 0)
                    {
                        m_playerList[player].Selection--;
                    }
                    else
                    {
                        m_playerList[player].Selection = m_maxCountries - 1;
                    }
                }

                Flag currFlag = m_countryList[m_playerList[player].Selection].Flag;
                currFlag.Position = m_playerList[player].FlagPosition;
                currFlag.Visible = true;  
                m_playerList[player].MarkerPosition = m_countryList[m_playerList[player].Selection].Position;
                m_countryList[m_playerList[player].Selection].SelectedBy = (SlotOccupation)player;
                // The old country is released only after the new one is claimed, so the search
                // above could never land back on it.
                m_countryList[startingSelection].SelectedBy = SlotOccupation.None;
                AudioManager.Instance().PlaySound("Menu_Select");
            }
        }

        private void InputRight(int player)
        {
            if (m_playerList[player].Active && !m_playerList[player].Ready)
            {
                  Flag flag = m_countryList[m_playerList[player].Selection].Flag;
                    flag.Visible = false;

                    int startingSelection = m_playerList[player].Selection;
                    // Mirror of InputLeft: steps up and wraps from m_maxCountries - 1 back to 0
                    // until it reaches an unclaimed country.
                    while (m_countryList[m_playerList[player].Selection].SelectedBy != SlotOccupation.None)
                    {
                        if (m_playerList[player].Selection < (m_maxCountries - 1))
                        {
                            m_playerList[player].Selection++;
                        }
                        else
                        {
                            m_playerList[player].Selection = 0;
                        }
                    }
                    Flag currFlag = m_countryList[m_playerList[player].Selection].Flag;
                    currFlag.Position = m_playerList[player].FlagPosition;
                    currFlag.Visible = true;
                    m_playerList[player].MarkerPosition = m_countryList[m_playerList[player].Selection].Position;
                    m_countryList[m_playerList[player].Selection].SelectedBy = (SlotOccupation)player;
                    m_countryList[startingSelection].SelectedBy = SlotOccupation.None;
                    AudioManager.Instance().PlaySound("Menu_Select");
            }
        }

        private void InputEscape()
        {
            AudioManager.Instance().PlaySound("Menu_Back");
            PiratefishGame.PreviousState();
        }

        private void InputEnter(int player)
        {
            // Refreshed before branching so the ready check below sees the latest state, then
            // refreshed again at the end after this input's change.
            CheckAllReady();
            if (!m_playerList[player].Active)
            {
                SetActivePlayer(player);
            }
            else if(m_playerList[player].Ready)
            {
                // Pressing again when already ready advances only if everyone active is ready and
                // at least two are playing.
                if (m_allReady)
                {
                    NextScreen();
                }
            }
            else if (GameSettings.IsTrial && m_playerList[player].Selection >= m_availableCountries)
            {
                // In trial mode, a selection index at or above 4 cannot be confirmed. Example: a
                // player on country 5 gets the beep and the locked notice instead of becoming
                // ready.
                DenyOption();
            }               
            else
            {
                m_playerList[player].Ready = true;
                AudioManager.Instance().PlaySound("Menu_Enter");
            }
            CheckAllReady();
        }

        private void DenyOption()
        {
            AudioManager.Instance().PlaySound("Countdown_Beep");
            m_lockedOption = true;
            // The locked notice stays on screen for two seconds, counted down in
            // UpdateNotifications.
            m_lockedTimer = 2.0f;
        }

        /// <summary>
        /// B first withdraws a ready mark. Otherwise the player leaves, unless it is the only
        /// active player, in which case the whole screen goes back.
        /// </summary>
        private void InputBack(int player)
        {
            if (m_playerList[player].Active)
            {
                if (m_playerList[player].Ready)
                {
                    m_playerList[player].Ready = false;
                    AudioManager.Instance().PlaySound("Menu_Back");
                }
                else
                {
                    bool lastPlayer = true;
                    for (int i = 0; i < 4; i++)
                    {
                        if (i != player && m_playerList[i].Active)
                        {
                            lastPlayer = false;
                        }
                    }

                    if (lastPlayer)
                    {
                        InputEscape();
                    }
                    else
                    {
                       SetInactivePlayer(player);
                    }
                }
            }
            CheckAllReady();
        }

        /// <summary>
        /// Ready means at least two active players, all marked ready. Example: players 0 and 1
        /// active, with only 0 ready, gives false; one lone ready player also gives false.
        /// </summary>
        private void CheckAllReady()
        {
            m_allReady = true;
            int playersPlaying = 0;
            for (int i = 0; i < 4; i++)
            {
                if (m_playerList[i].Active)
                {
                    playersPlaying++;
                    if (!m_playerList[i].Ready)
                    {
                        m_allReady = false;
                    }
                }
            }
            if (playersPlaying < 2)
            {
                m_allReady = false;
            }
        }

        private void NextScreen()
        {
            // Only active players get an entry written; entries for inactive indexes are left as
            // they were.
            for (int i = 0; i < 4; ++i)
            {
                if (GameSettings.ActivePlayers[i])
                {
                    GameSettings.PlayerCountries[i] = m_countryList[m_playerList[i].Selection].CountryName;
                }
            }
            PiratefishGame.NextState(new SelectLevelState(m_graphicsDevice, m_contentManager));
            AudioManager.Instance().PlaySound("Menu_Enter");
        }

        //Checks if the game is a trial version, in this case makes sure that unavailable actions are disabled
        private void CheckTrial()
        {
            // Trial mode allows only the first four countries in list order; otherwise every
            // loaded country is available.
            if (GameSettings.IsTrial)
            {
                m_availableCountries = 4;
            }
            else
            {
                m_availableCountries = m_maxCountries;
            }
        }
    }
}
