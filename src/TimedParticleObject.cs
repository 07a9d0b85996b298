/*
 * Wraps a ParticleSystem as a game object with a lifetime in seconds. Once the time runs out it
 * asks the system to finish, and once the system reports Finished the object removes itself from
 * the current state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Piratfisk
{
    class TimedParticleObject : GameObject
    {
        #region Fields
        private ParticleSystem m_particle;
        private float m_timeLeft;
        #endregion

        #region Properties
        public ParticleSystem Particle
        {
            get { return m_particle; }
        }
        public float TimeLeft
        {
            get { return m_timeLeft; }
            // Setting this extends or shortens the remaining lifetime while the object runs.
            set { m_timeLeft = value; }
        }
        #endregion

        public TimedParticleObject(ParticleSystem particle, float timeToLive)
        {
            m_particle = particle;
            m_timeLeft = timeToLive;
        } 


        #region Overrides

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            // The system keeps updating after the time is up, so particles already emitted can
            // play out before Finished is set. Finishup is called again on every such frame.
            m_particle.Update(deltaTime);
            m_timeLeft -= deltaTime;
            if (m_timeLeft <= 0)
            {
                m_particle.Finishup();
            }
            if (m_particle.Finished)
            {
                PiratefishGame.CurrentState.RemoveObject(this);
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            base.Draw(ref spriteBatch);
            m_particle.Draw(ref spriteBatch);
        }
        #endregion
    }
}
