/*
 * Shows a scrollable list of the levels for the current number of players, with a detail panel for
 * the highlighted level, and hands the chosen level file path to the next state. OnPush counts the
 * active players and builds the folder "Levels/N Players/". It then collects and sorts that
 * folder's .xml file names and reads each level's display name. Enter reloads the highlighted
 * level's details through GetLevelInfo and subscribes Input to four gamepads' button events, which
 * Exit removes again. Every change of selection reloads the details and rewraps the description.
 * In trial mode only the first level can be picked, and any other choice shows a two-second notice
 * that Update counts down.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk
{
    class SelectLevelState : State
    {
        private Texture2D m_background;
        private Texture2D m_foreground;
        private Texture2D m_marker;

        /// <summary>
        /// Level file names relative to m_folder, sorted in OnPush; m_SelectedLevel indexes this
        /// list, and m_levelNameList holds the display names at the same indices.
        /// </summary>
        private List<string> m_levelFileList = new List<string>();
        private List<string> m_levelNameList = new List<string>();
        /// <summary>
        /// Wrapped lines of the selected level's description, rebuilt by BuildDescription and drawn
        /// 25 px apart.
        /// </summary>
        private List<string> m_descriptionList = new List<string>();

        private int m_players;
        private string m_folder;

        private SpriteFont m_fontList;
        private SpriteFont m_fontName;
        private SpriteFont m_fontDescription;

        private Vector2 m_ListTextPosition;
        /// <summary>
        /// Vertical scroll of the list text, in steps of 50 px; it drops below zero once the
        /// selection has gone past the last visible marker row.
        /// </summary>
        private float m_ListTextOffset;
        private Color m_ListTextColor;
        private Color m_LevelNameColor;
        private Color m_LevelDescriptionColor;

        /// <summary>
        /// Row of the marker inside the visible frame, from 0 up to m_FrameRows, so the frame shows
        /// eight rows before the list scrolls.
        /// </summary>
        private int m_FrameMarker;
        private int m_FrameRows;
        private int m_SelectedLevel;

        private string m_LevelName;
        private string m_LevelDescription;
        private string m_LevelGold;
        private string m_LevelCannons;

        private Vector2 m_markerPosition;

        private Texture2D m_LevelThumbnail;
        private Vector2 m_LevelThumbnailPosition;
        private Vector2 m_LevelNamePosition;
        private Vector2 m_LevelDescriptionPosition;
        private Vector2 m_LevelGoldPosition;
        private Vector2 m_LevelCannonsPosition;

        private Texture2D m_buttonA;
        private Texture2D m_buttonB;
        private Texture2D m_continueTexture;
        private Texture2D m_backTexture;
        private Vector2 m_continuePosition;
        private Vector2 m_backPosition;
        private Vector2 m_buttonAPosition;
        private Vector2 m_buttonBPosition;

        private Texture2D m_padlock;

        /// <summary>
        /// Set when the level file has no cannons node, which makes the panel show a fixed text
        /// instead.
        /// </summary>
        private bool m_noCannonTag;

        /// <summary>
        /// While true, DrawNotifications shows the locked-level notice; m_lockedTimer holds the
        /// seconds left before it hides.
        /// </summary>
        private bool m_lockedOption;
        private Vector2 m_noticePosition = new Vector2(362, 590);
        private float m_lockedTimer;

        private Animation m_noticeAnimation;

        public SelectLevelState(GraphicsDevice graphicsDevice, ContentManager contentManager) 
            : base(graphicsDevice, contentManager)
        {
        }

        public override void Enter()
        {
            // After a game over, this state passes control straight back instead of setting itself
            // up.
            if (GameSettings.GameOver)
            {
                PiratefishGame.PreviousState();
            }
            else
            {
                m_players = 0;
                for (int player = 0; player < GameSettings.ActivePlayers.Length; ++player)
                {
                    if (GameSettings.ActivePlayers[player])
                    {
                        ++m_players;
                    }
                }
                // For example, two active players give "Levels\2 Players\" on Windows; both
                // GetLevelInfo and InputEnter put file names after this prefix.
                m_folder = "Levels" + Path.DirectorySeparatorChar + m_players.ToString() + " Players" + Path.DirectorySeparatorChar;

                // Needs m_levelFileList to hold at least one file (as filled by OnPush), since it
                // indexes the list with m_SelectedLevel.
                GetLevelInfo();

                // The same handler must be removed in Exit; otherwise, on re-entry it would be
                // subscribed twice and each press handled twice.
                for (int i = 0; i < 4; ++i)
                {
                    EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
                }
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

        public override void OnPush()
        {
            base.OnPush();

            m_players = 0;
            for (int player = 0; player < GameSettings.ActivePlayers.Length; ++player)
            {
                if (GameSettings.ActivePlayers[player])
                {
                    ++m_players;
                }
            }

            // Same folder rule as in Enter; the file list is read from here relative to the
            // working directory.
            m_folder = "Levels" + Path.DirectorySeparatorChar + m_players.ToString() + " Players" + Path.DirectorySeparatorChar;
            DirectoryInfo info = new DirectoryInfo(m_folder);
            foreach (FileInfo file in info.GetFiles("*.xml"))
            {
                m_levelFileList.Add(file.Name);
            }
            m_levelFileList.Sort(StringComparer.OrdinalIgnoreCase); // in name order, as Windows lists them

            // Each file must contain level/info/name; a missing node makes the chained
            // SelectSingleNode calls throw here.
            for (int i = 0; i < m_levelFileList.Count; ++i)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the level file are
                // not fetched.
                doc.XmlResolver = null;
                doc.Load(m_folder + m_levelFileList[i]);
                XmlNode Level_node = doc.SelectSingleNode("level");
                string levelName = Level_node.SelectSingleNode("info").SelectSingleNode("name").InnerText;
    
                m_levelNameList.Add(levelName);
            }

            m_ListTextPosition = new Vector2(170, 180);
            m_ListTextOffset = 0;
            m_ListTextColor = new Color(230, 200, 50);
            m_LevelNameColor = new Color(230, 200, 50);
            m_LevelDescriptionColor = new Color(250, 250, 250);

            // The marker starts at the top row, at the same y (180) as the first list row, and
            // rows are 50 px apart.
            m_FrameMarker = 0;
            m_FrameRows = 7;
            m_SelectedLevel = 0;
            m_markerPosition = new Vector2(152, 180);

            m_LevelThumbnailPosition = new Vector2(788, 178);
            m_LevelNamePosition = new Vector2(747, 384);
            m_LevelDescriptionPosition = new Vector2(747, 414);
            m_LevelGoldPosition = new Vector2(747, 519);
            m_LevelCannonsPosition = new Vector2(747, 549);
            m_backPosition = new Vector2(1130, 604);
            m_buttonBPosition = new Vector2(1075, 593);
            m_continuePosition = new Vector2(1060, 640);
            m_buttonAPosition = new Vector2(1005, 629);
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public override void LoadContent()
        {
            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\LevelSelect_bg");
            m_foreground = m_contentManager.Load<Texture2D>("Textures\\Menu\\LevelSelect_fg");
            m_marker = m_contentManager.Load<Texture2D>("Textures\\Menu\\LevelSelect_marker");
            m_continueTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Continue");
            m_backTexture = m_contentManager.Load<Texture2D>("Textures\\Menu\\Back");
            m_buttonA = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Abutton_small_coloured");
            m_buttonB = m_contentManager.Load<Texture2D>("Textures\\Menu\\Buttons\\Bbutton_small_coloured");
            m_padlock = m_contentManager.Load<Texture2D>("Textures\\Menu\\Padlock Level");

            m_fontList = m_contentManager.Load<SpriteFont>("LevelList");
            m_fontName = m_contentManager.Load<SpriteFont>("LevelName");
            m_fontDescription = m_contentManager.Load<SpriteFont>("LevelDescription");

            m_noticeAnimation = AnimationFactory.GetInstance().GetAnimation("Notices");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            UpdateNotifications(deltaTime);

            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);

            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            // The foreground is drawn after the list and the marker, so it lies above both.
            spriteBatch.Draw(m_marker, m_markerPosition, Color.White);

            // Trial mode greys out every level but the first and puts a padlock 320 px right of
            // its name; InputEnter refuses those same rows.
            if (GameSettings.IsTrial)
            {
                for (int i = 0; i < m_levelNameList.Count; ++i)
                {
                    Vector2 position = m_ListTextPosition;
                    // Row i sits at y = 180 + offset + 50·i; with offset -100, row 3 lands at y
                    // 230, the second visible row.
                    position.Y += (m_ListTextOffset + 50 * i);
                    Color color = new Color(.5f, .5f, .5f);

                    if (i > 0)
                    {
                        spriteBatch.Draw(m_padlock, position + new Vector2(320, 5), Color.White);
                        spriteBatch.DrawString(m_fontList, m_levelNameList[i], position, color);
                    }
                    else
                    {
                        spriteBatch.DrawString(m_fontList, m_levelNameList[i], position, m_ListTextColor);
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_levelNameList.Count; ++i)
                {
                    Vector2 position = m_ListTextPosition;
                    position.Y += (m_ListTextOffset + 50 * i);
                    spriteBatch.DrawString(m_fontList, m_levelNameList[i], position, m_ListTextColor);
                }
            }

            spriteBatch.Draw(m_foreground, Vector2.Zero, Color.White);
            spriteBatch.Draw(m_LevelThumbnail, m_LevelThumbnailPosition, Color.White);

            spriteBatch.DrawString(m_fontName, m_LevelName, m_LevelNamePosition, m_LevelNameColor);

            for (int i = 0; i < m_descriptionList.Count; ++i)
            {
                Vector2 position = m_LevelDescriptionPosition;
                position.Y += i * 25;
                spriteBatch.DrawString(m_fontDescription, m_descriptionList[i], position, m_LevelDescriptionColor);
            }

            spriteBatch.DrawString(m_fontName, "Gold:", m_LevelGoldPosition, m_LevelNameColor);
            // Each value is drawn 150 px to the right of its label, in the description font.
            spriteBatch.DrawString(m_fontDescription, m_LevelGold, m_LevelGoldPosition + new Vector2(150, 0), m_LevelDescriptionColor);

            spriteBatch.DrawString(m_fontName, "Cannons:", m_LevelCannonsPosition, m_LevelNameColor);
            spriteBatch.DrawString(m_fontDescription, m_LevelCannons, m_LevelCannonsPosition + new Vector2(150, 0), m_LevelDescriptionColor);

            spriteBatch.Draw(m_backTexture, m_backPosition, Color.White);
            spriteBatch.Draw(m_buttonB, m_buttonBPosition, Color.White);

            spriteBatch.Draw(m_continueTexture, m_continuePosition, Color.White);
            spriteBatch.Draw(m_buttonA, m_buttonAPosition, Color.White);

            DrawNotifications(spriteBatch);
        }

        private void DrawNotifications(SpriteBatch spriteBatch)
        {
            if (m_lockedOption)
            {
                m_noticeAnimation.CurrentFrame = 1;
                m_noticeAnimation.Draw(spriteBatch, m_noticePosition, 0, Vector2.Zero, 1);
            }
        }

        private void Input(object sender, InputEventArgs e)
        {
            // Only gamepads belonging to active players can move or confirm the selection.
            if (GameSettings.ActivePlayers[e.State.GamepadID] == false)
            {
                return;
            }

            switch (e.ButtonInfo.Button)
            {
                case ButtonType.Up: InputUp(); break;
                case ButtonType.Down: InputDown(); break;
                case ButtonType.A: InputEnter(); break;
                case ButtonType.B: InputEscape(); break;
                case ButtonType.Start: InputEnter(); break;
                case ButtonType.Back: InputEscape(); break;
                default: break;
            }
        }

        /// <summary>
        /// Moving up shifts the marker while it is below the top row. At the top row the list
        /// scrolls down instead, by raising m_ListTextOffset by 50.
        /// </summary>
        private void InputUp()
        {
            if (m_SelectedLevel > 0)
            {
                --m_SelectedLevel;
                if (m_FrameMarker > 0)
                {
                    --m_FrameMarker;
                    m_markerPosition.Y -= 50;
                }
                else
                {
                    m_ListTextOffset += 50;
                }
                AudioManager.Instance().PlaySound("Menu_Select");
                GetLevelInfo();
            }
        }

        /// <summary>
        /// Moving down shifts the marker until it reaches row 7 (y 530), then scrolls the list.
        /// From the start, the eighth press selects level 8 and sets the offset to -50, leaving the
        /// marker on row 7.
        /// </summary>
        private void InputDown()
        {
            if (m_SelectedLevel < m_levelFileList.Count - 1)
            {
                ++m_SelectedLevel;
                if (m_FrameMarker < m_FrameRows)
                {
                    ++m_FrameMarker;
                    m_markerPosition.Y += 50;
                }
                else
                {
                    m_ListTextOffset -= 50;
                }
                AudioManager.Instance().PlaySound("Menu_Select");
                GetLevelInfo();
            }
        }

        private void DenyOption()
        {
            AudioManager.Instance().PlaySound("Countdown_Beep");
            m_lockedOption = true;
            // A repeated denial restarts the full two seconds rather than adding time.
            m_lockedTimer = 2f;
        }

        private void InputEnter()
        {
            if (GameSettings.IsTrial && m_SelectedLevel > 0)
            {
                DenyOption();
                return;
            }

            // The full path is stored, for example "Levels\2 Players\" plus the selected file
            // name.
            GameSettings.NextLevel = m_folder +  m_levelFileList[m_SelectedLevel];
            AudioManager.Instance().PlaySound("Menu_Enter");
            PiratefishGame.NextState(new SetTimeState(m_graphicsDevice, m_contentManager));
        }

        private void InputEscape()
        {
            AudioManager.Instance().PlaySound("Menu_Back");
            PiratefishGame.PreviousState();
        }

        /// <summary>
        /// Reads the selected file and fills the name, description, gold, cannons and thumbnail
        /// shown in the panel. The level/info path and the name, description and gold nodes are
        /// required, and each missing one throws with its own message. The cannons node is
        /// optional.
        /// </summary>
        private void GetLevelInfo()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(m_folder + m_levelFileList[m_SelectedLevel]);
            XmlNode Level_node = doc.SelectSingleNode("level");
            if (Level_node == null)
            { throw new Exception("Can't find the <level> node"); }

            XmlNode info_node = Level_node.SelectSingleNode("info");
            if(info_node == null)
            { throw new Exception("Can't find the <info> node"); }

            XmlNode name_node = info_node.SelectSingleNode("name");
            if (name_node == null)
            { throw new Exception("Can't find the <name> node"); }

            XmlNode description_node = info_node.SelectSingleNode("description");
            if (description_node == null)
            { throw new Exception("Can't find the <description> node"); }

            XmlNode gold_node = info_node.SelectSingleNode("gold");
            if (gold_node == null)
            { throw new Exception("Can't find the <gold> node"); }
            
            XmlNode cannons_node = info_node.SelectSingleNode("cannons");
            if (cannons_node == null)
            { m_noCannonTag = true; }
            else
            { m_noCannonTag = false; }

            m_LevelName = name_node.InnerText;
            m_LevelDescription = description_node.InnerText;
            m_LevelGold = gold_node.InnerText;
            if (m_noCannonTag)
            { m_LevelCannons = "No intel available"; }
            else
            { m_LevelCannons = cannons_node.InnerText; }

            try
            {
                string levelThumbnail = m_levelFileList[m_SelectedLevel];
                // Drops the last four characters (the ".xml" extension), so "Reef.xml" for two
                // players loads the texture "Textures\Levels\2 Players\Reef" on Windows.
                levelThumbnail = levelThumbnail.Substring(0, levelThumbnail.Length - 4);
                m_LevelThumbnail = m_contentManager.Load<Texture2D>("Textures\\" + m_folder + levelThumbnail);
            }
            catch (Exception)
            {
                // Any failure to load the matching thumbnail falls back to the generic no-preview
                // texture.
                m_LevelThumbnail = m_contentManager.Load<Texture2D>("Textures\\Levels\\NoPreview");
            }

            BuildDescription();
        }

        /// <summary>
        /// Splits the description into words, each keeping its trailing space, then fills lines
        /// greedily while a line stays under 30 characters. For "Sail the seas", the words "Sail "
        /// (5), "the " (4) and "seas" (4) make one line of 13. If a line already holds 27
        /// characters, adding an 8-character word gives 35, so that word starts a new line.
        /// </summary>
        private void BuildDescription()
        {
            List<string> wordArray = new List<string>();
            int l = 0;
            for (int i = 0; i < m_LevelDescription.Length; ++i)
            {
                // Only space characters split words; other whitespace stays inside a word.
                if (m_LevelDescription[i].ToString() == " ")
                {
                    wordArray.Add(m_LevelDescription.Substring(l, i - l + 1));
                    l = i + 1;
                }
            }
            // The text after the last space becomes the final word; an empty description yields
            // one empty word and so one empty line.
            wordArray.Add(m_LevelDescription.Substring(l, m_LevelDescription.Length - l));

            m_descriptionList.Clear();
            int width = 30;
            string lineText = "";
            for (int i = 0; i < wordArray.Count; ++i)
            {
                if (lineText.Length + wordArray[i].Length < width)
                    lineText += wordArray[i];
                else
                {
                    m_descriptionList.Add(lineText);
                     lineText = wordArray[i];
                }
            }
            m_descriptionList.Add(lineText);
        }

        private void UpdateNotifications(float deltaTime)
        {
            if (m_lockedOption)
            {
                // The remaining time is clamped to zero once it runs out, and the notice is
                // hidden.
                m_lockedTimer -= deltaTime;

                if (m_lockedTimer <= 0)
                {
                    m_lockedTimer = 0;
                    m_lockedOption = false;
                }
            }
        }
    }
}
