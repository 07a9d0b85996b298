/*
 * Emits every particle from a single point: the owner's position plus the emitter's offset, or in
 * relative mode the offset alone, since the owner's position is added when drawing. Clone produces
 * a copy bound to the given system. Update adds the frame time and spawns one particle for each
 * full 1 / rate seconds that have built up. For example, at a rate of 20 the interval is 0.05, and
 * an accumulator of 0.12 yields two spawns with 0.02 carried over. Existing particles are updated
 * even while the emitter is stopped, so they finish their lifetimes.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class PointEmitter :  ParticleEmitter
    {
        public PointEmitter(GraphicsDevice graphicsDevice, XmlElement emitterElement, string name, ParticleSprite sprite, int maxParticles, float emissionRate, bool relativePositions, bool continuous)
            : base(graphicsDevice, emitterElement, name, sprite, maxParticles, emissionRate, relativePositions, continuous)
        {
        }

        private PointEmitter(PointEmitter sourceEmitter)
            : base(sourceEmitter)
        {
        }

        public override ParticleEmitter Clone(ParticleSystem owner)
        {
            return new PointEmitter(this) { m_owner = owner };
        }

        public override void Update(float deltaTime)
        {
            if (m_running)
            {
                m_timeSinceLastParticle += deltaTime;
                Vector2 positionVector;
                if (m_relativePositions)
                {
                    positionVector = m_position;
                }
                else
                {
                    positionVector = m_owner.Position + m_position;
                }
                
                while (m_timeSinceLastParticle >= 1.0f / m_emissionRate)
                {
                    m_timeSinceLastParticle -= 1.0f / m_emissionRate;
                    // Continuous mode caps the number of live particles. An interval used up while
                    // at the cap is simply lost, so no backlog of spawns builds up.
                    if (m_continuous)
                    {
                        if (m_particles.Count < m_maxParticles)
                        {
                            SpawnParticle(positionVector);
                        }
                    }
                    else if (!m_paused)
                    {
                        SpawnParticle(positionVector);
                        m_particlesSpawned++;
                        if (m_particlesSpawned >= m_maxParticles)
                        {
                            m_paused = true;
                        }
                    }
                }
            }
            // Runs whether or not m_running is set, so stopping only halts new spawns.
            UpdateAndRemoveDeadParticles(deltaTime);
        }
    }
}
