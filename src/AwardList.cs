/*
 * Shows one player's end-of-round panel: a background frame chosen by m_backgroundID, a rank
 * badge, a right-aligned gold total and a scrollable column of award icons. The icons are drawn
 * once into an off-screen render target by GenerateAwardImage. Draw copies only the slice chosen
 * by m_awardRectangle, and the gamepad's up/down input moves that slice in Update. Pressing A
 * switches to the ReadyOrGoBack view, which IsReady reports, and B returns to ShowStats.
 * LoadAnimations must run before any instance is built, because the Position setter and the
 * device-reset handler read the shared static images.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Piratfisk
{
   class AwardList : GameObject
    {
        private static SpriteFont m_font;
        private static Animation m_background;
        private static Animation m_ranks;
        private static Animation m_awards;
        private static ImageObject m_scrollArea;
        private static ImageObject m_scrollButton;
        private static ImageObject m_readyImage;
        private static ImageObject m_backText;
        private static ImageObject m_continueText;
        /// <summary>
        /// The offsets below are in pixels from m_position, the panel's top-left corner. Draw
        /// shifts all of them down by m_rankID * 16.
        /// </summary>
        private static readonly Vector2 c_scrollAreaOffset = new Vector2(12, 97);
        private static readonly Vector2 c_rankOffset = new Vector2(190, -5);
        private static readonly Vector2 c_buttonOffset = new Vector2(217, 105);
        private static readonly Vector2 c_readyOffset = new Vector2(30, 133);
        private static readonly Vector2 c_backTextOffset = new Vector2(40, 245);
        private static readonly Vector2 c_continueTextOffset = new Vector2(32, 245);
        private static readonly Vector2 c_goldtextOffset = new Vector2(230, 38);

        enum State
        {
            ContinueOrSeeStats = 0,
            ShowStats,
            ReadyOrGoBack
        }

        /// <summary>
        /// True only between an A press and the next B press. Update changes the state, so this
        /// reflects the last Update call.
        /// </summary>
        public bool IsReady
        {
            get { return m_currentState == State.ReadyOrGoBack; }
        }

        public Vector2 Position
        {
            get { return m_position; }
            // Moving the panel also moves the scroll track. The button's top limit is the panel Y
            // plus 105. The bottom limit leaves room for the button's height and a 4-pixel margin,
            // so a 100-pixel track and a 20-pixel button give 76 pixels of travel. This reads
            // m_scrollArea and m_scrollButton, so LoadAnimations must have run.
            set 
            { 
                m_position = value; 
                m_buttonPosition = m_position + c_buttonOffset;
                m_minButtonY = m_buttonPosition.Y;
                m_maxButtonY = m_minButtonY + m_scrollArea.Image.Height - m_scrollButton.Image.Height - 4;
            }
        }

        private Animation m_aButton;
        private Animation m_bButton;

        private float m_minButtonY;
        private float m_maxButtonY;

        /// <summary>
        /// Scroll range, in render-target pixels, for the top edge of the visible award slice.
        /// </summary>
        private float m_minAwardRectangleY;
        private float m_maxAwardRectangleY;

        /// <summary>
        /// Off-screen image that holds one award icon per row; it is recreated on every device
        /// reset.
        /// </summary>
        private RenderTarget2D m_aquiredAwards;
        private State m_currentState;
        private Vector2 m_position;
        private Vector2 m_buttonPosition;
        /// <summary>
        /// Source rectangle into m_aquiredAwards. Its Y is an integer copy of m_awardRectangleY,
        /// and the float keeps fractional scroll steps smaller than a pixel from being lost between
        /// frames.
        /// </summary>
        private Rectangle m_awardRectangle;
        private float m_awardRectangleY;

        private int m_backgroundID;
        private int m_rankID;
        private int m_gold;
        private List<Int32> m_awardList;

        //== True if graphics device was reset ==
        private bool m_regenerateImages;

        // == Gamepad variable for controlling the award list ==
        private Gamepad m_gamepad;

        /// <summary>
        /// Orders panels by background ID, ascending. The signature matches
        /// Comparison&lt;AwardList&gt;, so the method can be passed to List.Sort.
        /// </summary>
        public static int Compare(AwardList obj1, AwardList obj2)
        {
            if (obj1.m_backgroundID < obj2.m_backgroundID)
            {
                return -1;
            }
            else if (obj1.m_backgroundID > obj2.m_backgroundID)
            {
                return 1;
            }

            return 0;
        }

        public AwardList(Vector2 position, int backgroundID, int rankID,  int gold, List<Int32> awardList)
        {
            // Position is assigned first because its setter derives the scroll button limits. The
            // static images must already exist at this point.
            Position = position;
            m_backgroundID = backgroundID;
            m_rankID = rankID;
            m_gold = gold;
            m_awardList = awardList;
            // The background ID also selects which gamepad drives this panel.
            m_gamepad = new Gamepad(backgroundID);

            // == Regenerate images ==
            m_regenerateImages = true;
            // Calling the reset handler directly creates the first render target and raises the
            // regenerate flag. Subscribing afterwards rebuilds the target whenever the device is
            // reset.
            OnGraphicsDeviceReset(null, null);
            GameSettings.GraphicsDevice.DeviceReset += OnGraphicsDeviceReset;

            m_currentState = State.ShowStats;

            m_minAwardRectangleY = 0;
            // The scroll limit is the list's total height minus the visible height. For example,
            // five 30-pixel awards (150) in a 102-pixel area (100 visible) give 50. When the list
            // fits, the result would be zero or negative, so it is floored at 0.01, which also
            // keeps the divisor in Update from being zero.
            m_maxAwardRectangleY = Math.Max(0.01f, ((m_awards.Height * m_awardList.Count) - (m_scrollArea.Image.Height - 2)));

            m_awardRectangle.X = 0;
            m_awardRectangle.Y = 0;
            m_awardRectangle.Width = m_aquiredAwards.Width;
            // The slice is 2 pixels shorter than the scroll frame, which matches the one-pixel
            // inset used when it is drawn.
            m_awardRectangle.Height = m_scrollArea.Image.Height - 2;
            m_awardRectangleY = m_awardRectangle.Y;
            m_currentState = State.ShowStats;

            m_aButton = AnimationFactory.GetInstance().GetAnimation("button_a");
            m_bButton = AnimationFactory.GetInstance().GetAnimation("button_b");

            // Draws the icons now, because the regenerate flag was set above.
            GenerateAwardImage();
        }

        /// <summary>
        /// numberLevels only decides whether mipmaps are requested. No depth buffer or
        /// multisampling is used. PreserveContents keeps the drawn icons across frames, so the
        /// image only needs redrawing after it is recreated.
        /// </summary>
        private static RenderTarget2D CreateRenderTarget(GraphicsDevice device, int numberLevels, int width, int height, SurfaceFormat surface)
        {
            return new RenderTarget2D(device, width, height, numberLevels > 1, surface, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Disposes the old target and builds one tall enough to stack every award frame vertically
        /// (frame height times TotalFrames). It also marks the icons for redraw, which happens in
        /// the next GenerateAwardImage call from Update.
        /// </summary>
        private void OnGraphicsDeviceReset(object sender, EventArgs e)
        {
            m_regenerateImages = true;
            if (m_aquiredAwards != null)
                m_aquiredAwards.Dispose();
            m_aquiredAwards = CreateRenderTarget(GameSettings.GraphicsDevice, 1, m_scrollArea.Image.Width - 3, m_awards.Height * m_awards.TotalFrames, SurfaceFormat.Color);
        }


        public override void UnloadContent(ContentManager contentManager)
        {
            // Unsubscribing stops the device from calling back into this panel after it is
            // unloaded.
            GameSettings.GraphicsDevice.DeviceReset -= OnGraphicsDeviceReset;
            base.UnloadContent(contentManager);
        }

        /// <summary>
        /// Fills the shared static font, animations and images used by every AwardList. Call it
        /// before creating any panel.
        /// </summary>
        public static void LoadAnimations(ContentManager contentManager)
        {
            m_font = contentManager.Load<SpriteFont>("AwardFont");
            m_background = AnimationFactory.GetInstance().GetAnimation("Winning_AwardBoxes");
            m_ranks = AnimationFactory.GetInstance().GetAnimation("Winning_Ranks");
            m_awards = AnimationFactory.GetInstance().GetAnimation("Winning_Awards");

            Texture2D scrollArea = contentManager.Load<Texture2D>(@"Textures\Menu\Victory\AwardScrollBackground");
            Texture2D scrollButton = contentManager.Load<Texture2D>(@"Textures\Menu\Victory\AwardScrollButton");
            Texture2D awardReady = contentManager.Load<Texture2D>(@"Textures\Menu\Victory\AwardReady");
            Texture2D goBack = contentManager.Load<Texture2D>(@"Textures\Menu\Victory\GoBack");
            Texture2D continueText = contentManager.Load<Texture2D>(@"Textures\Menu\Victory\Continue");
            m_scrollArea = new ImageObject(scrollArea, Vector2.Zero);
            // The scroll button's origin is its centre, so m_buttonPosition places its midpoint.
            m_scrollButton = new ImageObject(scrollButton, Vector2.Zero, new Vector2(scrollButton.Width / 2, scrollButton.Height / 2));
            m_readyImage = new ImageObject(awardReady, Vector2.Zero);
            m_backText = new ImageObject(goBack, Vector2.Zero);
            m_continueText = new ImageObject(continueText, Vector2.Zero);
        }

        public override void Update(float deltaTime) 
        {
            // == Scroll area ==
            m_awardRectangleY += ((m_gamepad.GetUp() + m_gamepad.GetDown()) * 250.0f) * deltaTime;
            
            
            // The step above moves 250 pixels per second at full deflection, about 5 pixels in a
            // 0.02-second frame. The clamps below keep the slice inside the render target.
            if (m_awardRectangleY < m_minAwardRectangleY)
            {
                m_awardRectangleY = m_minAwardRectangleY;
            }
            if (m_awardRectangleY > m_maxAwardRectangleY)
            {
                m_awardRectangleY = m_maxAwardRectangleY;
            }


            // A shows the ready view and rewinds the list to the top. B is checked after A, so
            // pressing both in the same frame ends in ShowStats.
            if (m_gamepad.GetAButton())
            {
                m_currentState = State.ReadyOrGoBack;

                // == Reset the scroll area position ==
                m_buttonPosition.Y = m_minButtonY;

                // == Reset the scroll area ==
                m_awardRectangleY = m_minAwardRectangleY;
            }
            if (m_gamepad.GetBButton())
            {
                m_currentState = State.ShowStats;
            }

            m_awardRectangle.Y = (int)m_awardRectangleY;

            // == Calculate the precentages to determine y-movement of scrollbar ==
            var currentScrollPrecentage = (m_awardRectangleY - m_minAwardRectangleY) / (m_maxAwardRectangleY - m_minAwardRectangleY);
            // Maps scroll progress onto the track. With a 50-pixel range and m_awardRectangleY at
            // 25, the fraction is 0.5, which places the button halfway between m_minButtonY and
            // m_maxButtonY.
            m_buttonPosition.Y = (m_minButtonY * (1.0f - currentScrollPrecentage)) + (m_maxButtonY * currentScrollPrecentage);

            // == Update the aquired awards image ==
            GenerateAwardImage();

  
            // == Update button animations ==
            m_aButton.Update(deltaTime);
            m_bButton.Update(deltaTime);

            base.Update(deltaTime);
        }

        /// <summary>
        /// Does nothing unless the flag is set, so calling it every Update costs only a check. When
        /// the flag is set, it renders into m_aquiredAwards and draws award i at y = i * award
        /// height; with 30-pixel icons the third award lands at 60. Afterwards it returns drawing
        /// to the back buffer.
        /// </summary>
        private void GenerateAwardImage()
        {
            if (m_regenerateImages)
            {
                m_regenerateImages = false;

                // == Generate award list ==
                GameSettings.GraphicsDevice.SetRenderTarget(m_aquiredAwards);
                // Alpha 0 leaves the area below the last award transparent.
                GameSettings.GraphicsDevice.Clear(new Color(255, 255, 255, 0));
                PiratefishGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                for (int i = 0; i < m_awardList.Count; i++)
                {
                    // Each list entry is an award frame index, so a duplicate entry draws the same
                    // icon twice.
                    m_awards.CurrentFrame = m_awardList[i];
                    m_awards.Draw(PiratefishGame.SpriteBatch, new Vector2(0, m_awards.Height * i), 0, Vector2.Zero, 1);
                }
                PiratefishGame.SpriteBatch.End();

                // == Restore the render target ==
                GameSettings.GraphicsDevice.SetRenderTarget(null);
            }
        }

        /// <summary>
        /// Temporarily shifts m_position down by 16 pixels per rank ID so every element lands in
        /// that row, then restores it from localPos at the end. The restore keeps the shift from
        /// building up across frames.
        /// </summary>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            Vector2 localPos = m_position;
            Vector2 position = new Vector2(0, m_rankID * 16);
            m_position += position;
            
            // == Show children first (under this object) ==
            base.Draw(ref spriteBatch);

            // == Show background image ==
            m_background.CurrentFrame = m_backgroundID;
            m_background.Draw(spriteBatch, m_position, 0, Vector2.Zero, 1);

            // == Show rank image ==
            m_ranks.CurrentFrame = m_rankID;
            m_ranks.Draw(spriteBatch, m_position + c_rankOffset, 0, new Vector2(m_ranks.Width / 2, m_ranks.Height / 2), 1);

            // == Draw gold text ==
            string scoreText = m_gold.ToString();
            // The measured width becomes the origin, with Y zeroed, so the number is right-aligned
            // on c_goldtextOffset: a 40-pixel-wide number starts 40 pixels to the left of that
            // point.
            Vector2 size = m_font.MeasureString(scoreText);
            size.Y = 0;
            Vector2 textPosition = m_position + c_goldtextOffset;
            // Spacing is a property of the shared static font, so every later use of m_font also
            // gets the tighter spacing.
            m_font.Spacing = -3;
            spriteBatch.DrawString(m_font, scoreText, textPosition, Color.White, 0, size, 1, SpriteEffects.None, 0);

            // ShowStats draws the award slice, its scrollbar and the A prompt. ReadyOrGoBack draws
            // the ready image and the B prompt. ContinueOrSeeStats draws neither.
            if (m_currentState == State.ShowStats)
            {
                // == Draw the aquired awards ==
                spriteBatch.Draw(m_aquiredAwards, m_position + c_scrollAreaOffset + Vector2.One, m_awardRectangle, Color.White);

                // == Show scroll area image ==
                m_scrollArea.Position = m_position + c_scrollAreaOffset;
                // The award slice was submitted just before this frame image, offset one pixel
                // inward so it sits inside the frame's border.
                m_scrollArea.Draw(ref spriteBatch);

                // == Scroll button image ==
                m_scrollButton.Position = m_buttonPosition + position;
                // m_buttonPosition does not include the rank shift, so position is added here,
                // just as it was to m_position.
                m_scrollButton.Draw(ref spriteBatch);

                // == Show A animation and continue image ==
                m_aButton.Draw(spriteBatch, m_position + c_continueTextOffset, 0, Vector2.Zero, 1);
                m_continueText.Position = m_position + c_continueTextOffset;
                m_continueText.Draw(ref spriteBatch);
            }
            else if (m_currentState == State.ReadyOrGoBack)
            {
                // == Ready image ==
                m_readyImage.Position = m_position + c_readyOffset;
                m_readyImage.Draw(ref spriteBatch);

                // == Show B animation and back text image ==
                m_bButton.Draw(spriteBatch, m_position + c_backTextOffset, 0, Vector2.Zero, 1);
                m_backText.Position = m_position + c_backTextOffset;
                m_backText.Draw(ref spriteBatch);

            }

            m_position = localPos;
        }
    }
}
