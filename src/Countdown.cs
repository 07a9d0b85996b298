/*
 * Shows one countdown marker. With no ship, the Start graphic stays at (640, 360). With a ship,
 * that player's marker shrinks from scale 6 to 1 while flying from (640, 360) to the player's
 * spawn, both within 0.75 s. Nothing moves or is drawn until Activate, which also plays the beep
 * or go sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Piratfisk
{
    class Countdown
    {
        bool m_active;
        Texture2D m_texture;
        Vector2 m_position;
        Vector2 m_origin;
        Vector2 m_target;
        Vector2 m_direction;
        float m_timeLeft;
        float m_scale;
        float m_positionSpeed;
        float m_scaleSpeed;
        string m_sound;

        public Countdown(Ship targetShip, State state)
        {
            m_position = new Vector2(640.0f, 360.0f);
            if (targetShip == null)
            {
                m_texture = state.ContentManager.Load<Texture2D>("Textures\\Start");
                m_target = m_position;
                m_sound = "Countdown_Go";
            }
            else
            {
                m_texture = state.ContentManager.Load<Texture2D>("Textures\\Player\\Player" + (targetShip.GamePadID + 1).ToString() + "_marker");
                m_target = Level.GetSpawn(targetShip.PlayerID);
                m_sound = "Countdown_Beep";
            }
            m_position = new Vector2(640.0f, 360.0f);
            m_origin = new Vector2(m_texture.Width / 2, m_texture.Height / 2);
            m_direction = m_target - m_position;
            m_timeLeft = 0.75f;
            m_scale = 6.0f;
            // Both speeds are derived so that movement and shrinking finish together. A spawn 500
            // pixels away gives 500 / 0.75 ≈ 667 px/s, and the scale drops by 5 / 0.75 ≈ 6.67 per
            // second.
            m_positionSpeed = m_direction.Length() / m_timeLeft;
            m_scaleSpeed = (m_scale - 1.0f) / m_timeLeft;

            // The Start case has a zero offset, and normalising a zero-length vector would divide
            // by zero, so it gets Vector2.Zero instead.
            if (targetShip == null)
                m_direction = Vector2.Zero;
            else
                m_direction.Normalize();
        }

        public void Update(float time)
        {
            if (m_timeLeft > 0 && m_active)
            {
                m_timeLeft -= time;
                m_position += m_direction * (time * m_positionSpeed);
                // Once the scale falls below 1, the next update pins it to 1.
                if (m_scale > 1)
                {
                    m_scale -= time * m_scaleSpeed;
                }
                else
                {
                    m_scale = 1.0f;
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            if (m_active)
            {
                sb.Draw(m_texture, m_position, null, Color.White, 0, m_origin, m_scale, SpriteEffects.None, 0.5f);
            }
        }

        public void Activate()
        {
            m_active = true;
            AudioManager.Instance().PlaySound(m_sound);
        }
    }
}
