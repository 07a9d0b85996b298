/*
 * A turret that sweeps its barrel back and forth inside a firing arc, or spins freely when the arc
 * is a full turn, and fires cannon balls along the barrel. The long constructor builds a template
 * that holds the settings, and each placed cannon is made with the copy constructor, which adds
 * position, start angle and owner and derives the arc limits. Each Update advances the reload
 * timer and the angle, either sweeping or turning toward a target given by SetTargetAngle, and
 * raises OnAimedAtTarget when close enough. GetShipsInRange picks living player ships inside the
 * arc and range, and Fire spawns a ball once reloaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk.DefenceCannons
{
    class DefenceCannon : GameObject
    {
        public delegate void CannonEvent(DefenceCannon cannon);
        /// <summary>
        /// Raised from Update on every frame that the barrel stays within the allowed difference of
        /// the target, not just once, so a handler can be called many frames in a row.
        /// </summary>
        public event CannonEvent OnAimedAtTarget;

        ImageObject m_base, m_cannon;

        string m_cannonImageName, m_fireSoundName;

        // Start position of the projectile
        float m_spawnOffset;
        
        Vector2 m_position;
        public Vector2 Position { get { return m_position; } }

        /// <summary>
        /// The point where a ball appears is the mount pushed out along the barrel by the spawn
        /// offset: position (100,100), direction (1,0) and offset 20 give (120,100).
        /// </summary>
        public Vector2 BallStartPosition { get { return m_position + (m_direction * m_spawnOffset); } }

        float m_turnSpeed;
        float m_range;
        /// <summary>
        /// Full width of the firing arc in radians, centred on the start angle; 2pi or more means
        /// unrestricted rotation.
        /// </summary>
        float m_arc;

        // seconds between two shots
        float m_reloadTime;

        int m_damage;
        float m_projectileSpeed;

        /// <summary>
        /// Template ball handed to every CannonBall that Fire creates.
        /// </summary>
        CannonBall m_projectile;

        // defined in radians
        float m_minAngle, m_maxAngle;
        Vector2 m_direction;
        public Vector2 Direction { get { return m_direction; } }
        float m_angle;
        float m_timeSinceLastFire;

        Ship m_owner;

        /// <summary>
        /// Set for a full-turn arc: the angle wraps instead of being clamped, and the sight-cone
        /// test is skipped.
        /// </summary>
        bool m_360arc;

        /// <summary>
        /// Arc wider than pi, which InsideSightCone handles by testing the uncovered gap instead of
        /// the arc.
        /// </summary>
        bool m_moreThan180Arc;

        bool m_hasTarget;
        float m_targetAngle;
        /// <summary>
        /// Allowed distance in radians between the barrel angle and the target for OnAimedAtTarget
        /// to be raised.
        /// </summary>
        float m_maxTargetAngleDelta;

        public float ProjectileSpeed { get { return m_projectileSpeed; } }

        public float TurnSpeed { get { return m_turnSpeed; } }

        public float Range { get { return m_range; } }


        float m_currentTurnSpeed;
        /// <summary>
        /// Signed turn rate in radians per second; the sign gives the sweep direction, and Update
        /// flips it at the arc limits.
        /// </summary>
        public float CurrentTurnSpeed { get { return m_currentTurnSpeed; } set { m_currentTurnSpeed = value; } }

        public float MinAngle { get { return m_minAngle; } }
        public float MaxAngle { get { return m_maxAngle; } }

        public float CurrentAngle { get { return m_angle; } }

        float m_requestedAngleDifference;
        public float RequestedAngleDifference
        {
            get { return m_requestedAngleDifference; }
            set { m_requestedAngleDifference = value; }
        }

        public Ship Owner { get { return m_owner; } }

        public ImageObject CannonImage { get { return m_cannon; } }

        /// <summary>
        /// Stores the settings only; position, angle, owner and arc limits are set by the copy
        /// constructor below.
        /// </summary>
        public DefenceCannon(ImageObject baseImage, 
            ImageObject cannonImage, 
            string fireSoundName, 
            float spawnOffset, 
            float turnSpeed, 
            float range, 
            float arc, 
            float reloadTime, 
            int damage, 
            float projectileSpeed, 
            CannonBall projectile)
        {
            m_base = baseImage;
            m_cannon = cannonImage;
            m_fireSoundName = fireSoundName;
            m_spawnOffset = spawnOffset;
            m_turnSpeed = turnSpeed;
            m_range = range;
            m_arc = arc;
            m_reloadTime = reloadTime;
            m_damage = damage;
            m_projectileSpeed = projectileSpeed;
            m_projectile = projectile;
        }

        /// <summary>
        /// Clones the template's base image and the given barrel image, so each placed cannon
        /// positions its own images, while sound, projectile template and numbers are copied over.
        /// Limits are centred on startAngle without wrapping: start 0 with arc pi/2 gives min -pi/4
        /// and max pi/4.
        /// </summary>
        public DefenceCannon(DefenceCannon sourceObject, Vector2 position, float startAngle, Ship owner, ImageObject cannonImage)
            : this(sourceObject.m_base.Clone(), cannonImage.Clone(), sourceObject.m_fireSoundName, sourceObject.m_spawnOffset, sourceObject.m_turnSpeed, sourceObject.m_range, sourceObject.m_arc, sourceObject.m_reloadTime, sourceObject.m_damage, sourceObject.m_projectileSpeed, sourceObject.m_projectile)
        {


            m_position = position;
            m_angle = startAngle;

            m_owner = owner;
            m_base.Position = m_position;
            m_cannon.Position = m_position;

            if (m_arc >= MathHelper.TwoPi)
            {
                m_360arc = true;
                m_maxAngle = MathHelper.TwoPi; // the angle wraps in 0..2pi: the tracker aims within it
            }
            else
            {
                m_360arc = false;
                if (m_arc > MathHelper.Pi)
                {
                    m_moreThan180Arc = true;
                }
                else
                {
                    m_moreThan180Arc = false;
                }
                m_minAngle = m_angle - (m_arc / 2);
                m_maxAngle = m_angle + (m_arc / 2);
            }

            m_direction.X = (float)Math.Cos(m_angle);
            m_direction.Y = (float)Math.Sin(m_angle);

            // Starting the timer at the reload time lets the first Fire call shoot at once.
            m_timeSinceLastFire = m_reloadTime;
            m_currentTurnSpeed = m_turnSpeed;

            m_targetAngle = 0.0f;
            m_maxTargetAngleDelta = 0.0f;
        }

        /// <summary>
        /// Update compares targetAngle directly with the barrel angle, with no wrapping, and the
        /// turn direction still comes from CurrentTurnSpeed, not from this call.
        /// </summary>
        public void SetTargetAngle(float targetAngle, float maxDifference)
        {
            m_targetAngle = targetAngle;
            m_maxTargetAngleDelta = maxDifference;
            m_hasTarget = true;
        }

        public void ClearTarget()
        {
            m_hasTarget = false;
        }

        /// <summary>
        /// Called only with UnitX here, for which the result is (cos angle, sin angle), the unit
        /// vector at that angle.
        /// </summary>
        Vector2 Rotate(Vector2 source, float angle)
        {
            return new Vector2(source.X * (float)Math.Cos(angle) - source.Y * (float)Math.Sin(angle),
                            source.X * (float)Math.Sin(angle) - source.Y * (float)Math.Cos(angle));
        }

        /// <summary>
        /// Each arc edge yields a normal pointing into the cone: the min edge turned by +90 degrees
        /// and the max edge by -90 degrees, and a point is in the wedge when it is on the inner
        /// side of both. That test covers wedges only up to pi wide, so for wider arcs the edges
        /// are flipped, the test then selects the gap outside the arc, and the result is inverted.
        /// </summary>
        public bool InsideSightCone(Vector2 localPosition)
        {
            Vector2 min, max;

            min = Rotate(Vector2.UnitX, m_minAngle);
            max = Rotate(Vector2.UnitX, m_maxAngle);

            if (m_moreThan180Arc)
            {
                min.X = -min.X;
                min.Y = -min.Y;
                max.X = -max.X;
                max.Y = -max.Y;
            }

            Vector2 minNormal = Vector2.Zero, maxNormal = Vector2.Zero;
            minNormal.X = -min.Y;
            minNormal.Y = min.X;
            maxNormal.X = max.Y;
            maxNormal.Y = -max.X;


            if (Vector2.Dot(localPosition, minNormal) >= 0 &&
                Vector2.Dot(localPosition, maxNormal) >= 0)
            {
                return !m_moreThan180Arc;
            }
            else
            {
                return m_moreThan180Arc;
            }
        }

        /// <summary>
        /// Checks the four player slots and keeps living ships that are inside the sight cone,
        /// measured from the mount, and within range, measured from BallStartPosition; a full-turn
        /// cannon skips the cone test.
        /// </summary>
        public System.Collections.Generic.List<Ship> GetShipsInRange()
        {
            System.Collections.Generic.List<Ship> shipsInRange = new System.Collections.Generic.List<Ship>();
            for (int i = 0; i < 4; i++)
            {
                if (GameSettings.ActivePlayers[i])
                {
                    // The ship is reached through the owner of the slot's harbour.
                    Ship player = GameSettings.PlayerHarbors[i].Owner;
                    if (player.Health > 0)
                    {
                        Vector2 localPosition = player.Position - m_position;

                        if (m_360arc || InsideSightCone(localPosition))
                        {
                            
                            float distance = Vector2.Distance(BallStartPosition, player.Position);

                            if (distance <= m_range)
                            {
                                shipsInRange.Add(player);
                            }
                        }
                    }
                }
            }
            return shipsInRange;
        }

        public void Fire()
        {
            // Time beyond the reload is dropped when the timer resets, so the cannon fires at most
            // once per reload time.
            if (m_timeSinceLastFire >= m_reloadTime)
            {
                CannonBall ball = new CannonBall(m_projectile, m_position + (m_direction * m_spawnOffset), m_direction, m_owner, m_damage, m_range, m_projectileSpeed);
                // The ball gets a DrawOrder one below the cannon's own.
                ball.DrawOrder = DrawOrder - 1;
                PiratefishGame.CurrentState.AddObject(ball);
                m_timeSinceLastFire = 0.0f;
                AudioManager.Instance().PlaySound(m_fireSoundName);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            base.LoadContent(graphicsDevice, contentManager);
            m_base.LoadContent(graphicsDevice, contentManager);
            m_cannon.LoadContent(graphicsDevice, contentManager);
        }

        public override void UnloadContent(ContentManager contentManager)
        {
            base.UnloadContent(contentManager);
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            m_timeSinceLastFire += deltaTime;

            if (m_hasTarget)
            {
                // With a target, a step that would carry the angle past it in the current turning
                // direction is cut short, so the barrel stops on it: angle 1.0, target 1.1, speed
                // 0.5 and deltaTime 0.5 would give 1.25, so the angle is set to 1.1.
                if (m_currentTurnSpeed < 0.0f)
                {
                    if (m_angle + m_currentTurnSpeed * deltaTime < m_targetAngle)
                    {
                        m_angle = m_targetAngle;
                    }
                    else
                    {
                        m_angle += m_currentTurnSpeed * deltaTime;
                    }
                }
                else
                {
                    if (m_angle + m_currentTurnSpeed * deltaTime > m_targetAngle)
                    {
                        m_angle = m_targetAngle;
                    }
                    else
                    {
                        m_angle += m_currentTurnSpeed * deltaTime;
                    }
                }
            }
            else
            {
                // Without a target the barrel sweeps freely, and the clamping below turns it back
                // at the arc limits.
                m_angle += m_currentTurnSpeed * deltaTime;
            }

            if (m_360arc)
            {
                // One correction per frame keeps the angle within 0..2pi as long as a single step
                // is less than a full turn.
                if (m_angle > MathHelper.TwoPi)
                {
                    m_angle -= MathHelper.TwoPi;
                }
                if (m_angle < 0)
                {
                    m_angle += MathHelper.TwoPi;
                }
            }
            else
            {
                // Reaching a limit clamps the angle and points the speed back into the arc, so the
                // barrel sweeps between the limits: with turn speed 1, passing max sets the angle
                // to max and the speed to -1.
                if (m_angle < m_minAngle)
                {
                    m_angle = m_minAngle;
                    m_currentTurnSpeed = m_turnSpeed;
                }
                else if (m_angle > m_maxAngle)
                {
                    m_angle = m_maxAngle;
                    m_currentTurnSpeed = -m_turnSpeed;
                }
            }
            // Direction is refreshed only after this check, so a handler that fires sees the
            // direction from before this update's turn.
            if (m_hasTarget && Math.Abs(m_angle - m_targetAngle) <= m_maxTargetAngleDelta)
            {
                if(OnAimedAtTarget != null)
                    OnAimedAtTarget(this);
            }
            m_direction.X = (float)Math.Cos(m_angle);
            m_direction.Y = (float)Math.Sin(m_angle);
        }

        /// <summary>
        /// The base is drawn first, then the barrel over it, rotated by the current angle.
        /// </summary>
        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            m_base.Draw(ref spriteBatch);
            m_cannon.Draw(ref spriteBatch, m_angle, 1.0f);
        }
    }
}
