/*
 * Shows the end-of-game screen. On Enter it collects the awards from GameStats, ranks the active
 * players by treasure, creates one AwardList per player in a centred row, and adds a waving flag
 * for the winner's country. Update waits until every award list reports ready, then returns to the
 * previous state after a further 1.5 seconds; pressing Back on a pad that belongs to an active
 * ship returns at once. Enter subscribes to button presses on all four gamepads, and Exit removes
 * those subscriptions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Piratfisk.Effects;

namespace Piratfisk
{
    class GameOverState : State
    {
        Texture2D m_background, m_border, m_titleImg;
        SpriteFont m_niceFont;
        Texture2D m_winningPlayer;
        Vector2 m_winningPlayerPosition;
        bool m_ready;
        /// <summary>
        /// Seconds left before leaving once every award list is ready.
        /// </summary>
        float m_readyTimer;
        Flag m_winnerFlag;
        int m_winnerId;

        struct PlayerInfo
        {
            public Ship Ship;
            public int Treasure;
        }

        /// <summary>
        /// Orders by treasure, highest first, so the winner ends up at index 0.
        /// </summary>
        static int PlayerInfoCompare(PlayerInfo obj1, PlayerInfo obj2)
        {
            if (obj1.Treasure > obj2.Treasure)
            {
                return -1;
            }
            else if (obj1.Treasure < obj2.Treasure)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        List<AwardList> m_awardLists;

        public GameOverState(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            
        }


        public override void Enter()
        {
            m_ready = false;
            m_readyTimer = 1.5f;
            AudioManager.Instance().PlayMusic("GameOver");
            // One award list per player slot, indexed by PlayerID - 1; each getter returns a
            // 1-based player id, and the number added identifies which award was won.
            List<int>[] awardedPlayers = new List<int>[GameSettings.ActivePlayers.Length];
            for (int i = 0; i < awardedPlayers.Length; i++)
            {
                awardedPlayers[i] = new List<int>();
            }
            awardedPlayers[GameStats.GetBestAim() - 1].Add(0);
            awardedPlayers[GameStats.GetWorstAim() - 1].Add(1);
            awardedPlayers[GameStats.GetMostSneaky() - 1].Add(2);
            awardedPlayers[GameStats.GetMostDeadly() - 1].Add(3);
            awardedPlayers[GameStats.GetMostMinedGold() - 1].Add(4);
            awardedPlayers[GameStats.GetBiggestChump() - 1].Add(5);
            awardedPlayers[GameStats.GetBiggestHogger() - 1].Add(6);
            awardedPlayers[GameStats.GetBiggestTarget() - 1].Add(7);
            awardedPlayers[GameStats.GetBiggestCoward() - 1].Add(8);

            List<PlayerInfo> sortedPlayers = new List<PlayerInfo>();
            PlayerInfo info;
            for (int i = 0; i < GameSettings.ActivePlayers.Length; i++)
            {
                if (GameSettings.ActivePlayers[i])
                {
                    info.Ship = GameSettings.Ships[i];
                    info.Treasure = GameSettings.PlayerHarbors[i].Treasure.Value;
                    sortedPlayers.Add(info);
                }
            }
            // At least one active player is needed, because the winner below is read from index 0.
            sortedPlayers.Sort(PlayerInfoCompare);
            int currentPlace = 1;
            m_awardLists = new List<AwardList>();
            // Places are zero-based; a tie shares the earlier place, and the next different score
            // gets its own index as its place: treasures 50, 50, 30 give places 0, 0, 2.
            for (int i = 0; i < sortedPlayers.Count; i++)
            {
                int place = 0;
                if (i > 0)
                {
                    if (sortedPlayers[i].Treasure == sortedPlayers[i - 1].Treasure)
                    {
                        place = currentPlace;
                    }
                    else
                    {
                        place = i;
                        
                    }
                }
                AwardList newList = new AwardList(Vector2.Zero, sortedPlayers[i].Ship.GamePadID, place, sortedPlayers[i].Treasure, awardedPlayers[sortedPlayers[i].Ship.PlayerID - 1]);
                m_awardLists.Add(newList);
                PiratefishGame.CurrentState.AddObject(newList);
                currentPlace = place;
            }
            // The lists are sorted again with AwardList.Compare before layout, so their order on
            // screen comes from that comparer.
            m_awardLists.Sort(AwardList.Compare);

            float listCount = m_awardLists.Count;
            float widthElement = 231.0f;
            float widthSpace = 30.0f;
            // width is half the total row width, so the row runs from center - width to center +
            // width: four lists give 2*231 + 3*15 = 507, with each list starting 261 pixels after
            // the previous one.
            float width = listCount / 2.0f * widthElement + (listCount - 1.0f) * 0.5f * widthSpace;
            int center = GraphicsDevice.Viewport.Width / 2;
            for (int i = 0; i < m_awardLists.Count; i++)
            {
                m_awardLists[i].Position = new Vector2((center - width) + i * (widthElement + widthSpace), 300.0f);
            }

            String country = GameSettings.PlayerCountries[sortedPlayers[0].Ship.PlayerID - 1];
            String flagTexture = @"Textures\Menu\Victory\Flag_" + country;

            Texture2D flag = ContentManager.Load<Texture2D>(flagTexture);

            m_winnerFlag = new Flag(Vector2.Zero, 14, 14, Flag.SolidEdge.Left, flag);
            m_winnerFlag.XAmplitude *= 10.0f;
            m_winnerFlag.YAmplitude *= 6.0f;
            m_winnerFlag.Speed *= 0.25f;
            m_winnerId = sortedPlayers[0].Ship.PlayerID;
            // Marker textures are numbered by gamepad starting at 1, hence the + 1.
            m_winningPlayer = ContentManager.Load<Texture2D>("Textures\\Player\\Player" + (sortedPlayers[0].Ship.GamePadID + 1).ToString() + "_marker");
            m_winningPlayerPosition = new Vector2(518f, 200f);
            base.Enter();

            for (int i = 0; i < 4; i++)
            {
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
            }
        }
        public override void Exit()
        {
            base.Exit();
            for (int i = 0; i < 4; i++)
            {
                // Removing a new delegate works because delegates compare equal by target and
                // method, so this undoes the subscriptions made in Enter.
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
            }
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
            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\MenuBackground");
            m_border = m_contentManager.Load<Texture2D>("Textures\\Menu\\Menu_Border");
            m_titleImg = m_contentManager.Load<Texture2D>("Textures\\Menu\\Victory\\victory_title");
            m_niceFont = m_contentManager.Load<SpriteFont>("LevelDescription");
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            m_winnerFlag.Update(deltaTime);
            // Ready only when every award list reports ready; with no lists it is ready at once.
            m_ready = true;
            foreach (AwardList list in m_awardLists)
            {
                if (!list.IsReady)
                {
                    m_ready = false;
                    break;
                }
            }


            if (m_ready)
            {
                m_readyTimer -= deltaTime;
                if (m_readyTimer <= 0.0f)
                {
                    PiratefishGame.PreviousState();
                }
            }
            else
            {
                // Any frame that is not ready restarts the full 1.5 second wait.
                m_readyTimer = 1.5f;
            }
            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            // Background, flag and title come first and the border over them; base.Draw runs last,
            // so anything it draws sits on top.
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);

            m_winnerFlag.Draw(ref spriteBatch);

            DrawImageCentered(spriteBatch, m_titleImg, 0, -220);

            spriteBatch.Draw(m_border, Vector2.Zero, Color.White);
            base.Draw(ref spriteBatch);
        }

        /// <summary>
        /// Centres the image on the viewport with integer division, then shifts it by the offset: a
        /// 400-wide image on a 1280-wide viewport starts at x 440 before the offset.
        /// </summary>
        void DrawImageCentered(SpriteBatch spriteBatch, Texture2D image, int offsetX, int offsetY)
        {
            int x = GraphicsDevice.Viewport.Width / 2;
            int y = GraphicsDevice.Viewport.Height / 2;

            int imageX = x - image.Width / 2;
            int imageY = y - image.Height / 2;

            spriteBatch.Draw(image, new Vector2(imageX + offsetX, imageY + offsetY), Color.White);
        }
        #region Input
        void Input(object sender, InputEventArgs e)
        {
            // ActivePlayers and Ships are by player here: find the ship on this pad
            if (Array.Exists(GameSettings.Ships, ship => ship != null && GameSettings.ActivePlayers[ship.PlayerID - 1] && ship.GamePadID == e.State.GamepadID))
            {
                // Only Back is handled; other buttons are ignored.
                switch (e.ButtonInfo.Button)
                {
                    case ButtonType.Back:
                        PiratefishGame.PreviousState();
                        break;
                }
            }
        }
        #endregion
    }
}
