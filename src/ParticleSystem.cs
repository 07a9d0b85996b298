/*
 * Groups particle emitters under one position, rotation angle, alpha and draw layer, and forwards
 * update, draw, reset, start and stop calls to each emitter in list order. Each Update first
 * rebuilds Transformation from the current position and angle, then updates the emitters. Stop and
 * Start only flip the running flags. After Finishup, the system keeps updating until every emitter
 * reports zero particles. It then removes itself from PiratefishGame.CurrentState and reports
 * Finished.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class ParticleSystem:GameObject
    {
        protected List<ParticleEmitter> m_emitters = new List<ParticleEmitter>();
        protected Vector2 m_position;

        public Vector2 Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }

        protected float m_angle = 0.0f;
        public float Angle
        {
            get
            {
                return m_angle;
            }
            set
            {
                m_angle = value;
            }
        }

        protected Matrix m_transformation = Matrix.Identity;
        public Matrix Transformation
        {
            get
            {
                return m_transformation;
            }
            set
            {
                m_transformation = value;
            }
        }

        /// <summary>
        /// m_finishup is set only by Finishup, and m_allCleanedUp only once self-removal has
        /// happened, so Finished stays false after a plain Stop.
        /// </summary>
        protected bool m_finishup = false;
        protected bool m_allCleanedUp = false;
        public bool Finished
        {
            get
            {
                return m_allCleanedUp;
            }
        }

        protected bool m_running = true;
        public bool IsRunning
        {
            get
            {
                return m_running;
            }
        }

        /// <summary>
        /// Passed to every emitter's Draw call, so one value fades all emitters together.
        /// </summary>
        float m_alpha = 1.0f;
        public ParticleSystem(int layer)
        {
            DrawOrder = layer;
            m_angle = 0;
            m_finishup = false;
            m_allCleanedUp = false;
            m_running = true;
        }

        public float Alpha
        {
            set
            {
                m_alpha = value;
            }
            get
            {
                return m_alpha;
            }
        }

        /// <summary>
        /// This body copies only the angle and clones each emitter with the new system as its
        /// owner. It also resets the finish and running flags, so a copy of a finishing system
        /// starts out running.
        /// </summary>
        public ParticleSystem(ParticleSystem sourceSystem)
            : base(sourceSystem)
        {
            m_angle = sourceSystem.m_angle;
            foreach (ParticleEmitter emitter in sourceSystem.m_emitters)
            {
                m_emitters.Add(emitter.Clone(this));
            }
            m_finishup = false;
            m_allCleanedUp = false;
            m_running = true;
        }

        /// <summary>
        /// Appends in the given order with no duplicate check, so adding the same list twice makes
        /// each emitter update and draw twice per frame.
        /// </summary>
        public void AddEmitters(List<ParticleEmitter> emitters)
        {
            foreach (ParticleEmitter emitter in emitters)
            {
                m_emitters.Add(emitter);
            }
        }

        /// <summary>
        /// Holds the name for CheckEmitter, because List.FindIndex takes a one-argument predicate.
        /// GetEmitterIndex must set it immediately before searching.
        /// </summary>
        string m_emitterToSearchFor;
        private bool CheckEmitter(ParticleEmitter emitter)
        {
            return m_emitterToSearchFor == emitter.Name;
        }

        /// <summary>
        /// Returns the index of the first emitter whose Name matches, or -1 when none does,
        /// following List.FindIndex.
        /// </summary>
        public int GetEmitterIndex(string emitterName)
        {
            m_emitterToSearchFor = emitterName;
            return m_emitters.FindIndex(CheckEmitter);
        }
        /// <summary>
        /// The index is not checked here, so -1 from GetEmitterIndex makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ParticleEmitter GetEmitter(int index)
        {
            return m_emitters[index];
        }

        public override void Update(float deltaTime)
        {
            Vector3 offset = new Vector3(m_position, 0.0f);
            // Create an altogheter new matrix
            m_transformation = Matrix.CreateTranslation(-offset)  * Matrix.CreateRotationZ(m_angle)* Matrix.CreateTranslation(offset);
            foreach (ParticleEmitter emitter in m_emitters)
            {
                emitter.Update(deltaTime);
            }

            // Completion is checked only after Stop or Finishup has cleared m_running.
            if (!m_running)
            {
                // check if all particles have finished
                bool allFinished = true;
                foreach (ParticleEmitter emitter in m_emitters)
                {
                    if (emitter.ParticleCount > 0)
                    {
                        allFinished = false;
                        break;
                    }
                }

                // Both conditions are needed, so a system stopped without Finishup stays in the
                // state even when it has no particles left.
                if (allFinished && m_finishup)
                {
                    // Removes itself during its own Update, then flags Finished for any owner that
                    // polls it.
                    PiratefishGame.CurrentState.RemoveObject(this);
                    m_allCleanedUp = true;
                }
            }
        }

        public override void Draw(ref SpriteBatch spriteBatch)
        {
            foreach (ParticleEmitter emitter in m_emitters)
            {
                emitter.Draw(ref spriteBatch, m_alpha);
            }
        }

        /// <summary>
        /// Only the emitters are reset; m_running and the finish flags are left unchanged, which is
        /// why Restart also calls Start.
        /// </summary>
        public void Reset()
        {
            foreach (ParticleEmitter emitter in m_emitters)
            {
                emitter.Reset();
            }
        }

        //Stops the emitters
        public void Stop()
        {
            m_running = false;
            foreach(ParticleEmitter emitter in m_emitters)
            {
                emitter.Running = false;
            }
        }

        //Starts the emitters
        public void Start()
        {
            m_running = true;
            foreach (ParticleEmitter emitter in m_emitters)
            {
                emitter.Running = true;
            }
        }

        public void Restart()
        {
            Reset();
            Start();
        }

        /// <summary>
        /// Sets the flag before stopping, so Update removes the system once its last particles are
        /// gone rather than leaving it idle.
        /// </summary>
        public void Finishup()
        {
            m_finishup = true;
            Stop();
        }
    }
}
