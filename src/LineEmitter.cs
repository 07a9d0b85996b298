/*
 * Particle emitter that places particles in rows along a straight segment read from a <Line>
 * element. The constructor turns the segment's end point into a unit direction, a step size and a
 * point count. SpawnLineParticle puts one particle at each step, starting from the line start.
 * Update emits whole rows at the emission rate, capping continuous emitters by the rows alive and
 * one-shot emitters by the rows spawned so far. Clone copies the line settings into a new emitter
 * owned by a given particle system.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace Piratfisk
{
    /// <summary>
    /// This emitter defines a line from which all particles will be emittet.
    /// </summary>
    class LineEmitter : ParticleEmitter
    {
        protected Vector2 m_lineStart;
        protected Vector2 m_endDirection;
        protected int m_iterations = 0;
        protected float m_iterationStepSize;
        protected int m_currentIteration;

        public LineEmitter(GraphicsDevice graphicsDevice, XmlElement emitterElement,
            string name, ParticleSprite sprite, int maxParticles, float emissionRate,
            bool relativePositions, bool continuous)
            : base(graphicsDevice, emitterElement, name, sprite,
            maxParticles, emissionRate, relativePositions, continuous)
        {
            XmlNode lineNode = emitterElement.SelectSingleNode("Line");
            if (lineNode == null)
            {
                // A LINE emitter without a <Line> child stops loading with this exception.
                throw new Exception("Error loading particle.xml! A <Line> node could not be found for a LineEmitter!");
            }
            XmlElement lineElement = (XmlElement)lineNode;

            m_lineStart.X = float.Parse(lineElement.GetAttribute("startX"), FileParsing.Culture);
            m_lineStart.Y = float.Parse(lineElement.GetAttribute("startY"), FileParsing.Culture);
            m_endDirection.X = float.Parse(lineElement.GetAttribute("endX"), FileParsing.Culture);
            m_endDirection.Y = float.Parse(lineElement.GetAttribute("endY"), FileParsing.Culture);
            m_iterations = int.Parse(lineElement.GetAttribute("iterations"), FileParsing.Culture);

            // From here m_endDirection holds the vector from start to end; it is normalized below,
            // after its length has been used.
            m_endDirection -= m_lineStart; // that's all we need...

            // An iteration count of zero or less means one point per unit of length, rounded.
            // Example: start (0,0), end (10,0), iterations 0 gives step 1 and points at x = 0..9;
            // iterations 5 gives step 2 and points at 0, 2, 4, 6, 8. The end point itself is never
            // included.
            if (m_iterations <= 0)
            {
                m_iterationStepSize = 1f; // step size statically set to 1
                m_iterations = (int)(m_endDirection.Length() + 0.5f); // calculated
            }
            else
            {
                m_iterationStepSize = m_endDirection.Length() / m_iterations; // calculated
            }
            m_endDirection.Normalize();

            m_currentIteration = 0;
        }

        /// <summary>
        /// Copies the parsed line settings without reading XML again and restarts the iteration
        /// index.
        /// </summary>
        private LineEmitter(LineEmitter sourceEmitter)
            : base(sourceEmitter)
        {
            this.m_lineStart = sourceEmitter.m_lineStart;
            this.m_endDirection = sourceEmitter.m_endDirection;
            this.m_iterations = sourceEmitter.m_iterations;
            this.m_iterationStepSize = sourceEmitter.m_iterationStepSize;

            this.m_currentIteration = 0;
        }

        #region methods

        public override ParticleEmitter Clone(ParticleSystem owner)
        {
            // The owner set here is the system whose position SpawnLineParticle adds when
            // positions are not relative.
            return new LineEmitter(this) { m_owner = owner };
        }

        /// <summary>
        /// Spawns one particle on each point in the line.
        /// </summary>
        public void SpawnLineParticle()
        {
            Vector2 baseLoc;

            // With relative positions the row is placed from the emitter's own offset alone;
            // otherwise the owner system's position is added.
            if (m_relativePositions)
            {
                baseLoc = m_position;
            }
            else
            {
                baseLoc = this.m_owner.Position + m_position;
            }

            // capable of spawning several particles when they appear

            for (int i = 0; i < m_iterations; i++)
            {
                Vector2 particleLoc = baseLoc + m_lineStart + i * m_iterationStepSize * m_endDirection;
                this.SpawnParticle(particleLoc);
            }
        }

        #endregion

        #region ParticleEmitter (overrides)


        public override void Update(float deltaTime)
        {
            if (m_running)
            {
                this.m_timeSinceLastParticle += deltaTime;

                // Example: emission rate 4 gives an interval of 0.25, so a 0.6 step emits two rows
                // and carries 0.1 over to the next frame.
                while (this.m_timeSinceLastParticle >= 1f / m_emissionRate)
                {
                    this.m_timeSinceLastParticle -= 1f / m_emissionRate;

                    if (this.m_continuous)
                    {
                        // m_particles holds single particles, so dividing by the points per row
                        // gives whole rows. With 10 points and 35 live particles that is 3 rows,
                        // so for a line emitter maxParticles limits rows.
                        if (this.m_particles.Count / m_iterations < this.m_maxParticles)
                        {
                            SpawnLineParticle();
                        }
                    }
                    else
                    {
                        if (!this.m_paused)
                        {
                            SpawnLineParticle();
                            // One-shot emitters count rows and pause after m_maxParticles rows.
                            this.m_particlesSpawned++;

                            if (this.m_particlesSpawned >= this.m_maxParticles)
                            {
                                this.m_paused = true;
                            }
                        }
                    }
                }
            }
            // Runs even when the emitter is stopped, so live particles keep aging and are removed.
            UpdateAndRemoveDeadParticles(deltaTime);
        }

        #endregion
    }
}
