/*
 * Shows a blinking warning that a gamepad has disconnected, as a texture and a text line at a
 * fixed screen spot. The constructor builds the image, Initialize builds the message text and
 * LoadContent loads the font; Draw needs all three. Update drives the blink through Visible and
 * passes time on to the image.
 */
using System;

namespace Piratfisk.Objects
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    class DisconnectedControllerNotification : GameObject
    {
        GameObject m_image;

        // Should be public
        public int GamePadID;

        SpriteFont m_font;

        string m_message;

        // Time
        float m_timer;

        /// <summary>
        /// Static, so every notification draws at the same spot and the text is offset from it.
        /// </summary>
        static Vector2 m_position = new Vector2(50, 50);

        public DisconnectedControllerNotification(int gamePadID)
        {
            m_image = new ImageObject("Textures\\ControllerDisconnected", m_position);
            GamePadID = gamePadID;
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            if (Visible)
            {
                m_image.Draw(ref spriteBatch);
                spriteBatch.DrawString(m_font, m_message, m_position + new Vector2(30, 28), Color.White);
            }
        }

        public override void Initialize()
        {
            // Pad indices start at zero, so pad 0 is shown as Controller 1.
            m_message = String.Format("Controller {0} disconnected!", GamePadID + 1);

            m_image.Initialize();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_image.LoadContent(graphicsDevice, contentManager);

            m_font = contentManager.Load<SpriteFont>("HUDFont");
        }

        public override void UnloadContent(ContentManager contentManager)
        {
            m_image.UnloadContent(contentManager);

            m_font = null;
        }

        public override void Update(float deltaTime)
        {
            m_timer += deltaTime;

            // The timer wraps about once a second. With the check below, the notification shows
            // for the first 0.8 s of each cycle and hides for the rest; for example, it is hidden
            // at 0.9 s.
            if (m_timer > 1.0f)
            {
                m_timer = 0;
            }

            if (m_timer > 0.8f)
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }

            m_image.Update(deltaTime);
        }
    }
}
