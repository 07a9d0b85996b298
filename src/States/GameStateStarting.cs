/*
 * Wraps a GameState for the pre-match countdown. It forwards lifecycle and object calls to the
 * wrapped state and freezes it by updating it with zero time. Enter creates one ship-less
 * Countdown plus one per active player. Update then activates the next Countdown each time 0.75
 * seconds have built up, brings back the ship-less one as "Go" with the music, and switches to
 * Playing 0.75 seconds later. Nothing advances until Draw has run once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.States
{
    class GameStateStarting : IGameState
    {
        private GameState m_state;
        private GameStateController m_controller;
        private bool m_allLoaded;

        private List<Countdown> m_countdowns = new List<Countdown>();
        private int m_current;
        private float m_time;
        private int m_numberOfPlayers;
        private bool m_starting;

        public GameStateStarting(GameState state, GameStateController controller)
        {
            m_state = state;
            m_controller = controller;
            m_allLoaded = false;
        }

        private void ResignState()
        {
            m_controller.PopState();
        }

        #region Events

        public void AddObject(GameObject objectToAdd)
        {
            m_state.AddObject(objectToAdd);
        }

        public void Enter()
        {
            m_state.Enter();
            //Get number of human players in game
            m_numberOfPlayers = 0;
            // Ships[i] for i below this count are the packed slots that GameState.OnPush fills.
            foreach (var activePlayer in GameSettings.ActivePlayers)
            {
                if (activePlayer == true)
                    m_numberOfPlayers++;
            }
            //Add a TXT object
            m_countdowns.Add(new Countdown(null, m_state));

            //Add a timeline object for each player
            for (int i = 0; i < m_numberOfPlayers; i++)
            {
                    m_countdowns.Add(new Countdown(GameSettings.Ships[i],
                                                   m_state));
            }
            m_current = 0;
            // Starting at 0.15 shortens the first wait to 0.6 seconds. With two players: player
            // one activates at 0.6 s, player two at 1.35 s, "Go" at 2.1 s, and Playing begins at
            // 2.85 s.
            m_time = 0.15f;  
            m_starting = false;
        }

        public void Exit()
        {
            m_state.Exit();
        }

        public void LoadContent()
        {
            m_state.LoadContent();
        }

        public void OnPop()
        {
            m_state.OnPop();

        }

        public void OnPush()
        {
            m_state.OnPush();
        }

        public void RemoveObject(GameObject objectToRemove)
        {
            m_state.RemoveObject(objectToRemove);
        }

        public void UnloadContent()
        {
            m_state.UnloadContent();
        }

        public void Update(float deltaTime)
        {
            // Zero time keeps the match frozen, while the wrapped state still runs its collision
            // test and applies queued object changes.
            m_state.Update(0f);
            if (m_allLoaded)
            {
                //Countdown has ended
                if (m_time >= 0.75f)
                {
                    //Countdown is "Go"
                    if (m_starting) 
                    {
                        m_controller.SetState(GameStateController.GameStateStates.Playing);
                    }
                    //Not activated yet
                    else if (m_current < m_numberOfPlayers)
                    {
                        // Index 0 is the ship-less Countdown, so this step moves on to the player
                        // countdowns at indexes 1 through m_numberOfPlayers.
                        m_time = 0;
                        m_current++;
                        //Activate a new TXT || ShipTimeLine
                        m_countdowns[m_current].Activate();
                    }
                    //Activate "Go"
                    else
                    {
                        m_time = 0;
                        m_starting = true;
                        m_current = 0;
                        m_countdowns[m_current].Activate();

                        // The outro plays if 60 seconds or fewer remain; otherwise the loop plays.
                        if (GameSettings.GameTime.TotalSeconds <= 60)
                            AudioManager.Instance().PlayMusic("Ingame_Outro");
                        else
                            AudioManager.Instance().PlayMusic("Ingame_Loop");
                    }
                }
                else
                {
                    m_time += deltaTime;
                    m_countdowns[m_current].Update(deltaTime);
                }
            }
        }

        public void Draw(ref SpriteBatch spriteBatch)
        {
            if (m_allLoaded)
            {
                m_state.Draw(ref spriteBatch);
                foreach (var countdown in m_countdowns)
                {
                    countdown.Draw(spriteBatch);
                }
            }
            else
            {
                // The first Draw call only sets this flag and draws nothing, so the countdown
                // starts on the following Update.
                m_allLoaded = true;
            }

        }

        public void internalEnter()
        {
            // Music from the previous screen is cut immediately; the new music starts only at
            // "Go".
            AudioManager.Instance().StopMusicImmediate();
        }

        public void internalExit()
        {
        }

        #endregion
    }
}
