/*
 * Spawns cannon balls from a fixed spot on a ship and fires them sideways relative to the ship's
 * heading. Initialize builds two static prototype balls, a standard one and a flaming one, from
 * named particle systems and loads their content. Fire copies one of them with the cannon's world
 * position, its perpendicular direction, a damage value and a range, then hands the new ball to
 * the current game state. Initialize must have run before Fire, because Fire reads the static
 * prototypes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    /// <summary>
    /// An object representing a cannon on the ship.
    /// </summary>
    class Cannon
    {
        #region constants

        /// <summary>
        /// Multipliers passed as pSide; they flip the sign of the perpendicular firing direction
        /// computed in Fire.
        /// </summary>
        public const float LEFT = -1f;
        public const float RIGHT = 1f;

        #endregion

        /// <summary>
        /// Offset from the ship's origin in the ship's unrotated frame; Fire rotates it by the
        /// ship's current rotation matrix.
        /// </summary>
        private Vector2 mPosition;
        private Ship mShip;
        private float mSide;
        /// <summary>
        /// Passed on as the range of every ball this cannon fires; CannonBall lands the ball once
        /// it has travelled this far.
        /// </summary>
        private float mFireingDistance;


        /// <summary>
        /// Static, so every Cannon shares them, and each call to Initialize replaces both
        /// prototypes for all instances.
        /// </summary>
        private static CannonBall m_standardBallPrototype;
        private static CannonBall m_flamingBallPrototype;

        public Cannon(Ship ship, Vector2 pPositionOffset, float pSide, float pFireingDistance)
        {
            mShip = ship;
            mPosition = pPositionOffset;
            mSide = pSide;
            mFireingDistance = pFireingDistance;
        }

        /// <summary>
        /// Looks up the particle systems by name in ParticleFactory, so the factory must already be
        /// initialized or CreateParticleSystem throws.
        /// </summary>
        public void Initialize(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {            
            // Standard ball
            m_standardBallPrototype = new CannonBall(
                new ImageObject(@"Textures\cannonball", Vector2.Zero, new Vector2(8, 8)),
                8f, // radius
                ParticleFactory.Instance().CreateParticleSystem("CannonSmoke"), // fire
                null, // hit
                ParticleFactory.Instance().CreateParticleSystem("WaterRing"), // waterSplash
                null, // groundSplash
                ParticleFactory.Instance().CreateParticleSystem("CannonBallTrailSmoke")); // trail

            m_flamingBallPrototype = new CannonBall(                
                new ImageObject(@"Textures\cannonball", Vector2.Zero, new Vector2(8, 8)),
                8f, // radius
                ParticleFactory.Instance().CreateParticleSystem("Blast"), // fire
                null, // hit
                ParticleFactory.Instance().CreateParticleSystem("Blast"), // waterSplash
                null, // groundSplash
                ParticleFactory.Instance().CreateParticleSystem("CannonFire")); // trail

            m_standardBallPrototype.LoadContent(graphicsDevice, contentManager);
            m_flamingBallPrototype.LoadContent(graphicsDevice, contentManager);
        }

        #region methods

        public void Fire(ref Vector2 pShipDirection, ref Matrix pRotation, bool useBonus)
        {
            // (-y, x) is the heading turned a quarter turn; for heading (1,0), mSide 1 gives (0,1)
            // and mSide -1 gives (0,-1).
            Vector2 cannonBallDirection = new Vector2(-pShipDirection.Y, pShipDirection.X) * mSide; // rotate vector by 90 degrees in correct direction

            // For an offset (10,0) and a half-turn rotation, the ball starts at the ship position
            // plus (-10,0).
            Vector2 cannonBallOrigin = mShip.Position + Vector2.Transform(mPosition, pRotation);

            CannonBall cannonBall;
            if (useBonus)
            {
                // Both kinds fly at speed 100; the flaming ball deals 3 points of damage and the
                // standard ball 1.
                cannonBall = new CannonBall(m_flamingBallPrototype,
                    cannonBallOrigin, cannonBallDirection, this.mShip, 3, this.mFireingDistance, 100);
            }
            else
            {
                cannonBall = new CannonBall(m_standardBallPrototype,
                    cannonBallOrigin, cannonBallDirection, this.mShip, 1, this.mFireingDistance, 100);
            }

            cannonBall.DrawOrder = (int)GameInitializer.GameLayer.PROTECTED; // Cannonballs in top layer :)

            // From here the state updates and draws the ball until the ball removes itself.
            PiratefishGame.CurrentState.AddObject(cannonBall);
        }


        #endregion
    }
}
