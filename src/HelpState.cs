/*
 * Menu state that pages through a fixed set of help slides using gamepad buttons. OnPush loads the
 * slide textures and arrow animations and resets to the first slide. Enter subscribes the button
 * handler on four gamepads and Exit removes it again. Left and Right change the slide and advance
 * the matching arrow animation one frame; Update advances it once more when a 0.2 countdown runs
 * out. B or Back returns to the previous state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    internal class HelpState : State
    {
        Texture2D m_background;

        Animation m_next;
        Animation m_prev;

        Vector2 m_nextPos;
        Vector2 m_prevPos;

        /// <summary>
        /// While a timer is positive, its arrow is in its pressed frame, and Update advances it
        /// again once the timer reaches zero.
        /// </summary>
        float m_nextTimer = 0;
        float m_prevTimer = 0;

        int m_currentSlide;

        /// <summary>
        /// Index of the last slide, not a count: 3 means slides 0 to 3.
        /// </summary>
        int m_maxSlides;

        List<Texture2D> m_Slides = new List<Texture2D>();

        public HelpState(GraphicsDevice graphicsDevice, ContentManager contentManager) :
            base(graphicsDevice, contentManager)
        {
        }

        public override void Enter()
        {
            base.Enter();

            for (int i = 0; i < 4; i++)
            {
                // Covers gamepads 0 to 3; Exit removes a new delegate for the same method, which
                // C# matches by target and method.
                EventGamepad.FromGamepadID(i).ButtonPress += new InputEvent(Input);
            }
        }

        public override void Exit()
        {
            for (int i = 0; i < 4; i++)
            {
                EventGamepad.FromGamepadID(i).ButtonPress -= new InputEvent(Input);
            }

            base.Exit();
        }

        public override void OnPush()
        {
            base.OnPush();

            m_currentSlide = 0;
            m_maxSlides = 3;
            // The loop is inclusive, so it loads four textures, Help_Slide0_BG through
            // Help_Slide3_BG.
            for (int i = m_currentSlide; i <= m_maxSlides; i++)
            {
                m_Slides.Add(m_contentManager.Load<Texture2D>("Textures\\Menu\\Help_Slide" + i + "_BG"));
            }

            m_background = m_contentManager.Load<Texture2D>("Textures\\Menu\\MenuBackground");

            m_next = AnimationFactory.GetInstance().GetAnimation("next");
            m_prev = AnimationFactory.GetInstance().GetAnimation("previous");

            m_nextPos = new Vector2(695, 622);
            m_prevPos = new Vector2(407, 622);

        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(float deltaTime)
        {
            if (m_nextTimer > 0)
            {
                m_nextTimer -= deltaTime;
                if (m_nextTimer <= 0)
                {
                    // Ends the pressed look that InputNext started; the prev arrow below works the
                    // same way.
                    m_next.UpdateFrame();
                }
            }
            if (m_prevTimer > 0)
            {
                m_prevTimer -= deltaTime;
                if (m_prevTimer <= 0)
                {
                    m_prev.UpdateFrame();
                }
            }

            base.Update(deltaTime);
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_background, Vector2.Zero, Color.White);
            spriteBatch.Draw(m_Slides[m_currentSlide], Vector2.Zero, Color.White);

            // The prev arrow is hidden on the first slide, except while its timer runs; moving
            // from slide 1 to 0 still shows the pressed arrow for 0.2.
            if (m_currentSlide != 0 || m_prevTimer > 0)
                m_prev.Draw(spriteBatch, m_prevPos, 0.0f, Vector2.Zero, 1.0f);

            if (m_currentSlide != m_maxSlides || m_nextTimer > 0)
                m_next.Draw(spriteBatch, m_nextPos, 0.0f, Vector2.Zero, 1.0f);

            base.Draw(ref spriteBatch);
        }

        private void Input(Object sender, InputEventArgs e)
        {
            // Buttons other than these four are ignored.
            switch (e.ButtonInfo.Button)
            {
                case ButtonType.B:      InputEscape();   break;
                case ButtonType.Back:   InputEscape();   break;
                case ButtonType.Left:   InputPrev();     break;
                case ButtonType.Right:   InputNext();     break;
            }
        }

        private void InputEscape()
        {
            PiratefishGame.PreviousState();
            AudioManager.Instance().PlaySound("Menu_Back");
        }

        private void InputNext()
        {
            // A press at the last slide does nothing: no sound and no arrow change.
            if (m_currentSlide >= m_maxSlides)
                return;                     // out of bounds

            m_currentSlide += 1;

            // The frame is advanced only when the arrow is not already pressed; repeated presses
            // within 0.2 just restart the timer, so the arrow gets one advance in and one out.
            if (m_nextTimer <= 0)
                m_next.UpdateFrame();

            m_nextTimer = 0.2f;

            AudioManager.Instance().PlaySound("Menu_Select");
        }

        private void InputPrev()
        {
            if (m_currentSlide <= 0)
                return;                     // out of bounds

            m_currentSlide -= 1;


            if (m_prevTimer <= 0)
                m_prev.UpdateFrame();

            m_prevTimer = 0.2f;

            AudioManager.Instance().PlaySound("Menu_Select");
        }

    }
}
