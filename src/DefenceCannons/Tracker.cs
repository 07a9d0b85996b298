/*
 * Base for cannon aiming logic. Every third Update it asks the subclass for a target, then either
 * clears the cannon's target or computes a lead angle for it. SetCannon must be called before
 * Update, since both read m_cannon. SetCannon also subscribes the handler that fires whenever the
 * cannon reports it is aimed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Piratfisk.DefenceCannons
{
    abstract partial class Tracker : GameObject
    {
        private int m_skippUpdates;
        private Ship m_target;
        protected DefenceCannon m_cannon;
        // This method should be overwritten so that an intelligent target selecting algorith can be implemented.
        public abstract Ship SelectTarget();

        public Tracker()
        {
            m_skippUpdates = 0;
        } 

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            if (m_skippUpdates <= 0)
            {
                // Setting 2 here and decrementing on the next two calls means selection runs on
                // one update in three.
                m_skippUpdates = 2;
                m_target = SelectTarget();
                if (m_target == null)
                {
                    m_cannon.ClearTarget();
                }
                else
                {
                    CalculateTargetAngle();
                }
            }
            else
            {
                m_skippUpdates--;
            }
            
        }

        public void SetCannon(DefenceCannon cannon)
        {
            m_cannon = cannon;
            m_cannon.OnAimedAtTarget += new DefenceCannon.CannonEvent(AimedAtTarget);
        }

        private void AimedAtTarget(DefenceCannon cannon)
        {
            cannon.Fire();
        }

        private void CalculateTargetAngle()
        {
            Vector2 dirToTargetNow = Vector2.Normalize(m_target.Position - m_cannon.BallStartPosition);
            // The target's velocity minus the projectile's velocity along the line to the target
            // gives the closing speed used to estimate flight time. The predicted point is where
            // the target will be after that time.
            Vector2 tangentialSpeed = m_target.Velocity - dirToTargetNow * m_cannon.ProjectileSpeed;
            Vector2 targetPosition = m_target.Position - m_cannon.Position;
            float time = targetPosition.Length() / tangentialSpeed.Length();

            Vector2 prediction = m_target.Position + m_target.Velocity * time;
            // If the players prediction isn't in our field of view, we aim at the player instead.
            if (!m_cannon.InsideSightCone(prediction - m_cannon.Position))
            {
                prediction = m_target.Position;
            }
            Vector2 direction = prediction - m_cannon.Position;
            float length = direction.Length();

            direction /= length;

            #region Calculate with uncertainty

            float requestedAngle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX, direction));
            if (Vector2.Dot(Vector2.UnitY, direction) < 0)
            {
                requestedAngle = -requestedAngle;
            }

            // Acos with the y sign gives -π to π. Shifting by 2π moves the angle into the cannon's
            // MinAngle to MaxAngle range when it lies just outside it on the other side.
            if (requestedAngle < m_cannon.MinAngle)
            {
                requestedAngle += MathHelper.TwoPi;
            }
            else if (requestedAngle > m_cannon.MaxAngle)
            {
                requestedAngle -= MathHelper.TwoPi;
            }

            float center = length;
            float edge = m_target.Collidable.Radius / 2.0f;
            // This is the half-angle that half the target's radius subtends at that distance,
            // equal to atan(edge/center). At distance 100 with radius 20, edge is 10 and the angle
            // is about 0.0997 radians.
            float uncertaintyAngle = (float)Math.Acos(center / Math.Sqrt(center * center + edge * edge));
            if (requestedAngle - m_cannon.CurrentAngle > 0)
            {
                m_cannon.CurrentTurnSpeed = m_cannon.TurnSpeed;
            }
            else
            {
                m_cannon.CurrentTurnSpeed = -m_cannon.TurnSpeed;
            }
            // The dot product is clamped because rounding can push it just past ±1, where Acos
            // returns NaN.
            m_cannon.RequestedAngleDifference = (float)Math.Acos(MathHelper.Clamp(Vector2.Dot(direction, m_cannon.Direction), -1f, 1f));
            m_cannon.SetTargetAngle(requestedAngle, uncertaintyAngle);

            #endregion
        }

    }
}
