/*
 * Shows one player's harbor gold on a background with the player's portrait and country flag. An
 * animated golden frame is drawn while that player's harbor holds the most gold. Initialize reads
 * layout, colour and tick speed from HUD.xml and picks the image names, LoadContent loads them,
 * and Update eases the printed number toward the real treasure value each frame. Position must be
 * set before Initialize, because the text, portrait and flag positions are computed from it only
 * there. The setter later moves only the background and the frame.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Piratfisk
{
    /// <summary>
    /// HUD where the gold of a player is shown + animation for the lead player
    /// </summary>
    class HUDObject : GameObject
    {
        Texture2D m_background;

        // Player image
        string m_playerTextureName;
        Vector2 m_playerPosition;
        Texture2D m_playerTexture;

        // Flag image
        string m_flagTextureName;
        Vector2 m_flagPosition;
        Texture2D m_flagTexture;

        // Text
        SpriteFont m_font;
        Color m_textColor;
        Vector2 m_backgroundPosition;
        Vector2 m_textPosition;
        Ship m_owner;
        HarborIsland m_harbor;
        float m_treasureValueToPrint;
        float m_treasureValueBaseSpeed;
        float m_treasureValueSpeed;

        // Golden Frame
        Animation m_goldenFrame;
        Vector2 m_goldenFramePosition;
        bool m_leader;
        public new Vector2 Position
        {
            get { return m_backgroundPosition; }
            set 
            { 
                m_backgroundPosition = value;

                // Move the golden frame as well
                m_goldenFramePosition = m_backgroundPosition + new Vector2(-3, 0);
            }
        }

        public HUDObject(Ship owner, HarborIsland harbor)
        {
            m_owner = owner;
            m_harbor = harbor;
            // The printed value starts equal to the treasure, so the counter does not roll up from
            // zero on the first frame.
            m_treasureValueToPrint = m_harbor.Treasure.Value;
            m_leader = false;
        }

        public override void Initialize()
        {
            // Read HUD file
            XmlDocument document = new XmlDocument();
            document.Load("HUD.xml");
            XmlNode rootNode = document.SelectSingleNode("HUD");
            if (rootNode == null)
                throw new Exception("Can't find the root node <HUD> in HUD.xml");
            XmlElement settingsNode = rootNode.SelectSingleNode("Settings") as XmlElement;
            if (settingsNode == null)
                throw new Exception("Can't find the <Settings> node in HUD.xml");

            // Parse settings
            this.m_treasureValueBaseSpeed = float.Parse(settingsNode.GetAttribute("tickSpeed"), FileParsing.Culture);
            this.m_textPosition.X = this.m_backgroundPosition.X + float.Parse(settingsNode.GetAttribute("textX"), FileParsing.Culture);
            this.m_textPosition.Y = this.m_backgroundPosition.Y + float.Parse(settingsNode.GetAttribute("textY"), FileParsing.Culture);
            // Each channel is overwritten by a 0–255 byte attribute divided by 255; for example,
            // 128 gives about 0.502.
            Vector4 textColVector = this.m_textColor.ToVector4();
            textColVector.X = byte.Parse(settingsNode.GetAttribute("textColorR")) / 255f;
            textColVector.Y = byte.Parse(settingsNode.GetAttribute("textColorG")) / 255f;
            textColVector.Z = byte.Parse(settingsNode.GetAttribute("textColorB")) / 255f;
            textColVector.W = byte.Parse(settingsNode.GetAttribute("textColorA")) / 255f;
            this.m_textColor = new Color(textColVector);

            m_playerPosition.X = int.Parse(settingsNode.GetAttribute("playerPosX"), FileParsing.Culture);
            m_playerPosition.Y = int.Parse(settingsNode.GetAttribute("playerPosY"), FileParsing.Culture);
            m_playerPosition += this.m_backgroundPosition;

            m_flagPosition.X = int.Parse(settingsNode.GetAttribute("flagPosX"), FileParsing.Culture);
            m_flagPosition.Y = int.Parse(settingsNode.GetAttribute("flagPosY"), FileParsing.Culture);
            m_flagPosition += this.m_backgroundPosition;


            // Get player (image)
            XmlNodeList playerNodes = settingsNode.SelectNodes("Player");
            foreach (XmlElement playerNode in playerNodes)
            {
                int playerID = int.Parse(playerNode.GetAttribute("playerID"), FileParsing.Culture);
                // Player IDs in the file are 1-based and are compared with a 0-based GamePadID.
                // The flag name comes from PlayerCountries at PlayerID−1. If no entry matches,
                // both texture names stay null for LoadContent.
                if (m_owner.GamePadID == playerID - 1)
                {
                    m_playerTextureName = "Textures\\Hud\\" + playerNode.GetAttribute("image");
                    m_flagTextureName = "Textures\\Hud\\" + "Flag_" + GameSettings.PlayerCountries[m_owner.PlayerID - 1];
                }
            }





            m_treasureValueSpeed = m_treasureValueBaseSpeed;

            base.Initialize();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_font = contentManager.Load<SpriteFont>("HUDFont");
            m_background = contentManager.Load<Texture2D>("Textures\\Hud\\Hud_BG");
            m_playerTexture = contentManager.Load<Texture2D>(m_playerTextureName);
            m_flagTexture = contentManager.Load<Texture2D>(m_flagTextureName);
            // GetAnimation returns a new Animation object for each HUD.
            m_goldenFrame = AnimationFactory.GetInstance().GetAnimation("hud_goldenFrame");
            base.LoadContent(graphicsDevice, contentManager);
        }

        public override void UnloadContent(ContentManager contentManager)
        {
            base.UnloadContent(contentManager);
        }

        public override void Update(float deltaTime)
        {
            // The treasure is compared with the truncated printed value, which is the same integer
            // Draw shows.
            if (m_harbor.Treasure.Value != (int)m_treasureValueToPrint)
            {
                // If the remaining gap is smaller than this frame's step, the counter snaps to the
                // exact value.
                if (Math.Abs(m_harbor.Treasure.Value - m_treasureValueToPrint) < m_treasureValueSpeed * deltaTime)
                    m_treasureValueToPrint = m_harbor.Treasure.Value;
                else
                {
                    // While catching up, the speed never drops below the base or the current gap,
                    // so a big jump is covered in about a second. With base 100 and a gap of 500,
                    // the speed becomes 500, and at 1/60 second per frame the counter moves about
                    // 8.3 per frame.
                    m_treasureValueSpeed = Math.Max(m_treasureValueSpeed, Math.Max(Math.Abs(m_harbor.Treasure.Value - m_treasureValueToPrint), m_treasureValueBaseSpeed));
                    if (m_harbor.Treasure.Value < m_treasureValueToPrint)
                        m_treasureValueToPrint -= m_treasureValueSpeed * deltaTime;
                    else
                        m_treasureValueToPrint += m_treasureValueSpeed * deltaTime;
                }
            }
            else
                m_treasureValueSpeed = m_treasureValueBaseSpeed;


            //Check whether this player is in lead
            float maxTreasure = 0;
            // Only a strictly larger treasure changes the leader, so on a tie the earlier harbor
            // in PlayerHarbors wins. When every harbor holds 0, nobody is leader.
            m_leader = false;
            foreach (HarborIsland harbor in GameSettings.PlayerHarbors)
			{
                if (harbor != null && harbor.Treasure.Value > maxTreasure)
                {
                    maxTreasure = harbor.Treasure.Value;
                    if (harbor.Owner.Equals(m_owner))
                        m_leader = true;
                    else
                        m_leader = false;
                }
                    
			}

            m_goldenFrame.Update(deltaTime);
            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(this.m_background, this.m_backgroundPosition, Color.White);
            // The frame is drawn after the background and before the portrait, flag and text, so
            // it sits between them.
            if (m_leader)
                m_goldenFrame.Draw(spriteBatch, this.m_goldenFramePosition, 0, Vector2.Zero, 1);
            spriteBatch.Draw(this.m_playerTexture, this.m_playerPosition, Color.White);
            spriteBatch.Draw(this.m_flagTexture, this.m_flagPosition, Color.White);
            // The eased value is truncated for display.
            spriteBatch.DrawString(this.m_font, ((int)m_treasureValueToPrint).ToString(), this.m_textPosition, this.m_textColor);
            base.Draw(ref spriteBatch); // call base at the bottom to draw debug
        }

        public bool Leader
        {
            get { return m_leader; }
            set { m_leader = value; }
        }
    }
}
