/*
 * Base class for particle emitters. It holds spawn ranges read from XML, the list of live
 * particles, and helpers to spawn, update, draw and reset them, while each subclass decides in
 * Update when to spawn. Every starting value of a particle is baseValue plus a uniform random
 * value between randMin and randMax. The XML constructor builds a template with no owner and no
 * particle list. The protected copy constructor, used through a subclass's Clone, gives each copy
 * an empty list, and Clone then sets the owning ParticleSystem. Spawning, drawing, counting and
 * resetting all touch the list, and the particle positions rely on the owner, so only clones are
 * used for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Piratfisk
{
    abstract class ParticleEmitter
    {
        /// <summary>
        /// One Random instance shared by every emitter of every type.
        /// </summary>
        protected static Random s_generator = new Random();

        // An emitter uses these variables in the creation of new particles
        protected Microsoft.Xna.Framework.Graphics.GraphicsDevice m_graphicsDevice;
        protected ParticleSprite m_sprite;
        protected string m_name;
        /// <summary>
        /// Subclasses use this as either a cap on live particles or a total spawn budget, depending
        /// on m_continuous.
        /// </summary>
        protected int m_maxParticles;
        /// <summary>
        /// Particles per second; subclasses spawn one particle per 1 / m_emissionRate seconds of
        /// accumulated time.
        /// </summary>
        protected float m_emissionRate;
        /// <summary>
        /// When true, particles store positions relative to the owning system and are offset when
        /// drawn; when false, they are fixed in transformed space when spawned.
        /// </summary>
        protected bool m_relativePositions;
        protected bool m_continuous;

        // These variables are used to establish the ranges for random starting values of created particles
        protected RandomData m_colorR;
        protected RandomData m_colorG;
        protected RandomData m_colorB;
        protected RandomData m_colorA;
        protected RandomData m_colorSpeedR;
        protected RandomData m_colorSpeedG;
        protected RandomData m_colorSpeedB;
        protected RandomData m_colorSpeedA;
        protected RandomData m_startPositionX;
        protected RandomData m_startPositionY;
        protected RandomData m_velocityX;
        protected RandomData m_velocityY;
        protected RandomData m_accelerationX;
        protected RandomData m_accelerationY;
        protected RandomData m_angle;
        protected RandomData m_angleSpeed;
        protected RandomData m_scale;
        protected RandomData m_scaleSpeed;
        protected RandomData m_lifetime;

        // The position is used to fix the relative position from the owning system
        protected Microsoft.Xna.Framework.Vector2 m_position;

        // These variables are used internally during run-time
        protected float m_timeSinceLastParticle;
        /// <summary>
        /// Counts spawns toward the budget in one-shot mode; when it reaches the cap, m_paused is
        /// set, and Reset clears both.
        /// </summary>
        protected int m_particlesSpawned;
        protected bool m_paused;
        protected bool m_running;
        protected ParticleSystem m_owner;
        protected List<Particle> m_particles;

        /// <summary>
        /// Builds a working copy bound to the given owner; the template itself has no particle
        /// list.
        /// </summary>
        public abstract ParticleEmitter Clone(ParticleSystem owner);

        public abstract void Update(float deltaTime);

        public Piratfisk.ParticleSprite Sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public int MaxParticles
        {
            get { return m_maxParticles; }
            set { m_maxParticles = value; }
        }

        public float EmissionRate
        {
            get { return m_emissionRate; }
            set { m_emissionRate = value; }
        }

        public bool RelativePositions
        {
            get { return m_relativePositions; }
            set { m_relativePositions = value; }
        }

        public bool Continuous
        {
            get { return m_continuous; }
            set { m_continuous = value; }
        }

        public RandomData ColorR
        {
            get { return m_colorR; }
            set { m_colorR = value; }
        }

        public RandomData ColorG
        {
            get { return m_colorG; }
            set { m_colorG = value; }
        }

        public RandomData ColorB
        {
            get { return m_colorB; }
            set { m_colorB = value; }
        }

        public RandomData ColorA
        {
            get { return m_colorA; }
            set { m_colorA = value; }
        }

        public RandomData ColorSpeedR
        {
            get { return m_colorSpeedR; }
            set { m_colorSpeedR = value; }
        }

        public RandomData ColorSpeedG
        {
            get { return m_colorSpeedG; }
            set { m_colorSpeedG = value; }
        }

        public RandomData ColorSpeedB
        {
            get { return m_colorSpeedB; }
            set { m_colorSpeedB = value; }
        }

        public RandomData ColorSpeedA
        {
            get { return m_colorSpeedA; }
            set { m_colorSpeedA = value; }
        }

        public RandomData StartPositionX
        {
            get { return m_startPositionX; }
            set { m_startPositionX = value; }
        }

        public RandomData StartPositionY
        {
            get { return m_startPositionY; }
            set { m_startPositionY = value; }
        }

        public RandomData VelocityX
        {
            get { return m_velocityX; }
            set { m_velocityX = value; }
        }

        public RandomData VelocityY
        {
            get { return m_velocityY; }
            set { m_velocityY = value; }
        }

        public RandomData AccelerationX
        {
            get { return m_accelerationX; }
            set { m_accelerationX = value; }
        }

        public RandomData AccelerationY
        {
            get { return m_accelerationY; }
            set { m_accelerationY = value; }
        }

        public RandomData Angle
        {
            get { return m_angle; }
            set { m_angle = value; }
        }

        public RandomData AngleSpeed
        {
            get { return m_angleSpeed; }
            set { m_angleSpeed = value; }
        }

        public RandomData Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public RandomData ScaleSpeed
        {
            get { return m_scaleSpeed; }
            set { m_scaleSpeed = value; }
        }

        public RandomData Lifetime
        {
            get { return m_lifetime; }
            set { m_lifetime = value; }
        }

        public Microsoft.Xna.Framework.Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Reads the list directly, so it is only meaningful on a cloned emitter; the XML-built
        /// template has a null list.
        /// </summary>
        public int ParticleCount
        {
            get { return m_particles.Count; }
        }



        public ParticleSystem Owner
        {
            get { return m_owner; }
        }

        public bool Running
        {
            get { return m_running; }
            set { m_running = value; }
        }

        public ParticleEmitter(Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice,
                                      XmlElement emitterElement,
                                      string name,
                                      ParticleSprite sprite,
                                      int maxParticles,
                                      float emissionRate,
                                      bool relativePositions,
                                      bool continuous)
        {
            m_graphicsDevice = graphicsDevice;
            m_sprite = sprite;
            m_name = name;
            m_maxParticles = maxParticles;
            m_emissionRate = emissionRate;
            m_relativePositions = relativePositions;
            m_continuous = continuous;

            // Each RandomData field is filled by EmitterParser from the entry of the same name in
            // the emitter's XML element.
            EmitterParser.ParseVariable(emitterElement, "colorR", ref m_colorR);
            EmitterParser.ParseVariable(emitterElement, "colorG", ref m_colorG);
            EmitterParser.ParseVariable(emitterElement, "colorB", ref m_colorB);
            EmitterParser.ParseVariable(emitterElement, "colorA", ref m_colorA);
            EmitterParser.ParseVariable(emitterElement, "colorSpeedR", ref m_colorSpeedR);
            EmitterParser.ParseVariable(emitterElement, "colorSpeedG", ref m_colorSpeedG);
            EmitterParser.ParseVariable(emitterElement, "colorSpeedB", ref m_colorSpeedB);
            EmitterParser.ParseVariable(emitterElement, "colorSpeedA", ref m_colorSpeedA);
            EmitterParser.ParseVariable(emitterElement, "startPositionX", ref m_startPositionX);
            EmitterParser.ParseVariable(emitterElement, "startPositionY", ref m_startPositionY);
            EmitterParser.ParseVariable(emitterElement, "velocityX", ref m_velocityX);
            EmitterParser.ParseVariable(emitterElement, "velocityY", ref m_velocityY);
            EmitterParser.ParseVariable(emitterElement, "accelerationX", ref m_accelerationX);
            EmitterParser.ParseVariable(emitterElement, "accelerationY", ref m_accelerationY);
            EmitterParser.ParseVariable(emitterElement, "angle", ref m_angle);
            EmitterParser.ParseVariable(emitterElement, "angleSpeed", ref m_angleSpeed);
            EmitterParser.ParseVariable(emitterElement, "scale", ref m_scale);
            EmitterParser.ParseVariable(emitterElement, "scaleSpeed", ref m_scaleSpeed);
            EmitterParser.ParseVariable(emitterElement, "lifetime", ref m_lifetime);

            // Starting the accumulator at one full interval lets the first Update with any
            // positive time spawn at once, without waiting.
            m_timeSinceLastParticle = 1.0f / m_emissionRate;
            m_particlesSpawned = 0;
            m_paused = false;
            m_position = Microsoft.Xna.Framework.Vector2.Zero;
            m_running = true;
            m_owner = null;
            // The template keeps no particles; the copy constructor is where the list is created.
            m_particles = null;
        }

        /// <summary>
        /// Copies the configuration and the position offset from the source, but starts with fresh
        /// runtime state: a new empty list, zeroed counters, running and not paused, and no owner
        /// until Clone sets one.
        /// </summary>
        protected ParticleEmitter(ParticleEmitter sourceEmitter)
        {
            m_graphicsDevice = sourceEmitter.m_graphicsDevice;
            m_sprite = sourceEmitter.m_sprite;
            m_name = sourceEmitter.m_name;
            m_maxParticles = sourceEmitter.m_maxParticles;
            m_emissionRate = sourceEmitter.m_emissionRate;
            m_relativePositions = sourceEmitter.m_relativePositions;
            m_continuous = sourceEmitter.m_continuous;

            m_colorR = sourceEmitter.m_colorR;
            m_colorG = sourceEmitter.m_colorG;
            m_colorB = sourceEmitter.m_colorB;
            m_colorA = sourceEmitter.m_colorA;
            m_colorSpeedR = sourceEmitter.m_colorSpeedR;
            m_colorSpeedG = sourceEmitter.m_colorSpeedG;
            m_colorSpeedB = sourceEmitter.m_colorSpeedB;
            m_colorSpeedA = sourceEmitter.m_colorSpeedA;
            m_startPositionX = sourceEmitter.m_startPositionX;
            m_startPositionY = sourceEmitter.m_startPositionY;
            m_velocityX = sourceEmitter.m_velocityX;
            m_velocityY = sourceEmitter.m_velocityY;
            m_accelerationX = sourceEmitter.m_accelerationX;
            m_accelerationY = sourceEmitter.m_accelerationY;
            m_angle = sourceEmitter.m_angle;
            m_angleSpeed = sourceEmitter.m_angleSpeed;
            m_scale = sourceEmitter.m_scale;
            m_scaleSpeed = sourceEmitter.m_scaleSpeed;
            m_lifetime = sourceEmitter.m_lifetime;

            m_position = sourceEmitter.m_position;

            // Same one-interval head start as the XML constructor, so a fresh clone emits on its
            // first Update.
            m_timeSinceLastParticle = 1.0f / m_emissionRate;
            m_particlesSpawned = 0;
            m_paused = false;
            m_running = true;
            m_owner = null;
            m_particles = new List<Particle>();
        }

        /// <summary>
        /// Draws a new random number in [0, 1) for each component, so components vary
        /// independently. For example, baseValue 10, randMin -2, randMax 2 and r 0.25 give 10 + (-2
        /// + 4 * 0.25) = 9. The colour Vector4 holds R, G, B, A in X, Y, Z, W, and colour speed
        /// follows the same layout.
        /// </summary>
        protected void SpawnParticle(Microsoft.Xna.Framework.Vector2 basePosition)
        {
            Microsoft.Xna.Framework.Vector4 color = Microsoft.Xna.Framework.Vector4.Zero;
            float randomValue = (float)s_generator.NextDouble();
            color.X = (m_colorR.baseValue + (m_colorR.randMin + (m_colorR.randMax - m_colorR.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            color.Y = (m_colorG.baseValue + (m_colorG.randMin + (m_colorG.randMax - m_colorG.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            color.Z = (m_colorB.baseValue + (m_colorB.randMin + (m_colorB.randMax - m_colorB.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            color.W = (m_colorA.baseValue + (m_colorA.randMin + (m_colorA.randMax - m_colorA.randMin) * randomValue));

            Microsoft.Xna.Framework.Vector4 colorSpeed = Microsoft.Xna.Framework.Vector4.Zero;
            randomValue = (float)s_generator.NextDouble();
            colorSpeed.X = (m_colorSpeedR.baseValue + (m_colorSpeedR.randMin + (m_colorSpeedR.randMax - m_colorSpeedR.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            colorSpeed.Y = (m_colorSpeedG.baseValue + (m_colorSpeedG.randMin + (m_colorSpeedG.randMax - m_colorSpeedG.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            colorSpeed.Z = (m_colorSpeedB.baseValue + (m_colorSpeedB.randMin + (m_colorSpeedB.randMax - m_colorSpeedB.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            colorSpeed.W = (m_colorSpeedA.baseValue + (m_colorSpeedA.randMin + (m_colorSpeedA.randMax - m_colorSpeedA.randMin) * randomValue));

            Microsoft.Xna.Framework.Vector2 newPosition = Microsoft.Xna.Framework.Vector2.Zero;
            randomValue = (float)s_generator.NextDouble();
            newPosition.X = (m_startPositionX.baseValue + (m_startPositionX.randMin + (m_startPositionX.randMax - m_startPositionX.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            newPosition.Y = (m_startPositionY.baseValue + (m_startPositionY.randMin + (m_startPositionY.randMax - m_startPositionY.randMin) * randomValue));

            Microsoft.Xna.Framework.Vector2 newVelocity = Microsoft.Xna.Framework.Vector2.Zero;
            randomValue = (float)s_generator.NextDouble();
            newVelocity.X = (m_velocityX.baseValue + (m_velocityX.randMin + (m_velocityX.randMax - m_velocityX.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            newVelocity.Y = (m_velocityY.baseValue + (m_velocityY.randMin + (m_velocityY.randMax - m_velocityY.randMin) * randomValue));

            Microsoft.Xna.Framework.Vector2 newAcceleration = Microsoft.Xna.Framework.Vector2.Zero;
            randomValue = (float)s_generator.NextDouble();
            newAcceleration.X = (m_accelerationX.baseValue + (m_accelerationX.randMin + (m_accelerationX.randMax - m_accelerationX.randMin) * randomValue));
            randomValue = (float)s_generator.NextDouble();
            newAcceleration.Y = (m_accelerationY.baseValue + (m_accelerationY.randMin + (m_accelerationY.randMax - m_accelerationY.randMin) * randomValue));

            randomValue = (float)s_generator.NextDouble();
            float newAngle = (m_angle.baseValue + (m_angle.randMin + (m_angle.randMax - m_angle.randMin) * randomValue));

            randomValue = (float)s_generator.NextDouble();
            float newAngleSpeed = (m_angleSpeed.baseValue + (m_angleSpeed.randMin + (m_angleSpeed.randMax - m_angleSpeed.randMin) * randomValue));

            randomValue = (float)s_generator.NextDouble();
            float newScale = (m_scale.baseValue + (m_scale.randMin + (m_scale.randMax - m_scale.randMin) * randomValue));

            randomValue = (float)s_generator.NextDouble();
            float newScaleSpeed = (m_scaleSpeed.baseValue + (m_scaleSpeed.randMin + (m_scaleSpeed.randMax - m_scaleSpeed.randMin) * randomValue));

            randomValue = (float)s_generator.NextDouble();
            float newLifetime = (m_lifetime.baseValue + (m_lifetime.randMin + (m_lifetime.randMax - m_lifetime.randMin) * randomValue));

            // In relative mode the position is stored untransformed, and Draw adds the owner's
            // transformed position later, so existing particles move with the system.
            if (m_relativePositions)
            {
                m_particles.Add(new Particle(m_sprite,
                                                    color,
                                                    colorSpeed,
                                                    basePosition + newPosition,
                                                    newVelocity,
                                                    newAcceleration,
                                                    newAngle,
                                                    newAngleSpeed,
                                                    newScale,
                                                    newScaleSpeed,
                                                    newLifetime));
            }
            else
            {
                // Otherwise the spawn position goes through the owner's Transformation now, so
                // these particles stay where they were born even if the system later moves; this
                // needs m_owner to be set.
                Microsoft.Xna.Framework.Vector2 transformedPosition = Microsoft.Xna.Framework.Vector2.Transform(basePosition + newPosition, m_owner.Transformation);
                m_particles.Add(new Particle(m_sprite,
                                                    color,
                                                    colorSpeed,
                                                    transformedPosition,
                                                    newVelocity,
                                                    newAcceleration,
                                                    newAngle,
                                                    newAngleSpeed,
                                                    newScale,
                                                    newScaleSpeed,
                                                    newLifetime));
            }
        }

        protected bool IsParticleDead(Particle particle)
        {
            return particle.IsDead();
        }

        /// <summary>
        /// Updates each particle once, then drops it if dead, so no particle is drawn after the
        /// frame it dies. After RemoveAt the next element shifts into the current slot, and index--
        /// makes the loop visit that slot again; for example, removing index 2 of 5 moves the old
        /// index 3 to 2, and it is checked next.
        /// </summary>
        protected void UpdateAndRemoveDeadParticles(float deltaTime)
        {
            for (int index = 0; index < m_particles.Count; index++)
            {
                m_particles[index].Update(deltaTime);
                if (m_particles[index].IsDead())
                {
                    m_particles.RemoveAt(index);
                    index--;
                }
            }
        }

        public void Draw(ref Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // In relative mode every particle gets the same offset: the owner's position passed
            // through its Transformation.
            if (m_relativePositions)
            {
                Microsoft.Xna.Framework.Vector2 transformedPosition = Microsoft.Xna.Framework.Vector2.Transform(m_owner.Position, m_owner.Transformation);
                // Walks the list backwards, so the newest particles, at the end of the list, are
                // drawn first and the oldest last.
                for (int index = m_particles.Count - 1; index >= 0; index--)
                {
                    m_particles[index].Draw(ref spriteBatch, transformedPosition);
                }
            }
            else
            {
                for (int index = m_particles.Count - 1; index >= 0; index--)
                {
                    m_particles[index].Draw(ref spriteBatch);
                }
            }
        }

        /// <summary>
        /// Predicate that matches every particle, so RemoveAll with it empties the list.
        /// </summary>
        protected bool AlwaysTrue(Particle particle)
        {
            return true;
        }

        /// <summary>
        /// Restores the counters and accumulator to their starting values and clears all particles,
        /// so a one-shot emitter can emit its full budget again. m_running is left unchanged.
        /// </summary>
        public void Reset()
        {
            m_paused = false;
            m_particlesSpawned = 0;
            m_timeSinceLastParticle = 1.0f / m_emissionRate;
            m_particles.RemoveAll(AlwaysTrue);
        }

        /// <summary>
        /// Same as the other Draw, including the backward order and relative offset, but passes an
        /// alpha value on to each particle.
        /// </summary>
        public void Draw(ref Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float alpha)
        {
            if (m_relativePositions)
            {
                Microsoft.Xna.Framework.Vector2 transformedPosition = Microsoft.Xna.Framework.Vector2.Transform(m_owner.Position, m_owner.Transformation);
                for (int index = m_particles.Count - 1; index >= 0; index--)
                {
                    m_particles[index].Draw(ref spriteBatch, transformedPosition, alpha);
                }
            }
            else
            {
                for (int index = m_particles.Count - 1; index >= 0; index--)
                {
                    m_particles[index].Draw(ref spriteBatch, alpha);
                }
            }
        }
    }
}
