/*
 * Steps through the frames of a sprite sheet laid out in rows of equal-sized cells, and draws the
 * current cell. Update adds up elapsed time and, once a frame's duration has passed, advances the
 * frame index. It then recomputes the source-rectangle corner (mCurrentX, mCurrentY) from that
 * index, as the CurrentFrame setter and UpdateFrame also do. The copy constructor shares the
 * texture and layout but starts its own frame and timer at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Piratfisk
{
    class Animation
    {
        private Texture2D mTexture;

        private int mCurrentX;
        private int mCurrentY;
        private int mCurrentFrame;
        private int mNumFrames;
        private int mFramesHorizontal;
        private int mFramesVertical;
        private int mFrameSize;
        private int mWidth;
        private int mHeight;

        private float mTimeSinceLastFrame;
        private float mFrameTime;

        private bool mPaused;
        public bool Paused
        {
            get 
            {
                return mPaused;
            }
            set
            {
                mPaused = value;
            }
        }

        public Animation(int pWidth, int pHeight, uint pFrames, float pFPS, Texture2D pTexture)
        {
            mTexture = pTexture;
            mFrameSize = pTexture.Width / (int)pFrames;
            mFrameTime = 1.0f/pFPS;
            mWidth = pWidth;
            mHeight = pHeight;
            mNumFrames = (int)pFrames;
            // Columns per sheet row, used to map a frame index to its cell; integer division drops
            // any partial column.
            mFramesHorizontal = pTexture.Width/pWidth;
            mFramesVertical = pTexture.Height/pHeight;
        }
        /// <summary>
        /// Copies only layout and timing; frame, timer and pause flag keep their defaults, so the
        /// copy starts at the first cell.
        /// </summary>
        public Animation(Animation pAnimation)
        {
            mTexture = pAnimation.mTexture;
            mFrameSize = pAnimation.mFrameSize;
            mFrameTime = pAnimation.mFrameTime;
            mFramesHorizontal = pAnimation.mFramesHorizontal;
            mFramesVertical = pAnimation.mFramesVertical;
            mNumFrames = pAnimation.mNumFrames;
            mWidth = pAnimation.mWidth;
            mHeight = pAnimation.mHeight;
        }

        public void Draw(SpriteBatch pSpriteBatch, Vector2 pPosition, float pAngle, Vector2 pOrigin, float pScale)
        {
            pSpriteBatch.Draw(mTexture, pPosition, new Rectangle(mCurrentX, mCurrentY, mWidth, mHeight), Color.White, pAngle, pOrigin, pScale, SpriteEffects.None, 0.0f);
        }

        public void Draw(SpriteBatch pSpriteBatch, Vector2 pPosition, float pAngle, Vector2 pOrigin, float pScale, Color pColor)
        {
            pSpriteBatch.Draw(mTexture, pPosition, new Rectangle(mCurrentX, mCurrentY, mWidth, mHeight), pColor, pAngle, pOrigin, pScale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Time is added only while it is below the frame duration. Once it exceeds that, the frame
        /// advances (unless paused) and the timer restarts at zero, dropping any overshoot. For
        /// example, at 0.1 s per frame and 0.016 s steps, the seventh call reaches 0.112 and
        /// advances.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mFrameTime > mTimeSinceLastFrame)
            {
                mTimeSinceLastFrame += deltaTime;
            }
            if(mTimeSinceLastFrame > mFrameTime)
            {
                if (!Paused)
                {
                    UpdateFrame();
                }
                UpdateClipCursor();
                mTimeSinceLastFrame = 0.0f;
            }
        }

        public int CurrentFrame
        {
            get
            {
                return mCurrentFrame;
            }
            // A negative value steps back from the current frame and wraps; a non-negative one is
            // an absolute index taken modulo the frame count. With 8 frames at frame 2, setting -5
            // gives 5 and setting 10 gives 2.
            set
            {
                if (value < 0)
                {
                    mCurrentFrame += value;
                    while (mCurrentFrame < 0)
                    {
                        mCurrentFrame += TotalFrames;
                    }
                }
                else
                {
                    mCurrentFrame = value % TotalFrames;
                }
                UpdateClipCursor();
            }
        }

        /// <summary>
        /// Row-major lookup: with 4 columns, frame 5 is in column 1, row 1, so X = mWidth and Y =
        /// mHeight.
        /// </summary>
        private void UpdateClipCursor()
        {
            mCurrentX = (mCurrentFrame % mFramesHorizontal) * mWidth;
            mCurrentY = (mCurrentFrame / mFramesHorizontal) * mHeight;
        }

        public void UpdateFrame()
        {
            mCurrentFrame = NextFrame;

            UpdateClipCursor();
        }

        /// <summary>
        /// Wraps to 0 after the last frame, so NextFrame == 0 tells a caller the current frame is
        /// the last one.
        /// </summary>
        public int NextFrame
        {
            get
            {
                return (mCurrentFrame + 1) % TotalFrames;
            }
        }

        public int TotalFrames
        {
            get
            {
                return mNumFrames;
            }
        }

        public int Width
        {
            get { return mWidth; }
        }

        public int Height
        {
            get { return mHeight; }
        }
    }
}
