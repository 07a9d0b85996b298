/*
 * Base screen class that owns a list of game objects and a list of effects and drives their
 * lifecycle. Adds and removes are queued and applied by AddSortRemove at the end of Update, after
 * both update loops. This lets objects add or remove others while the lists are being enumerated
 * without breaking the foreach. Update skips disabled objects and Draw skips invisible ones.
 * Subclasses such as AudioSettingsState call the base versions of the overridden hooks so that
 * contained objects get the same calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Piratfisk.Effects;

namespace Piratfisk
{
    public class State
    {
        #region Fields
        protected GraphicsDevice m_graphicsDevice;
        protected ContentManager m_contentManager;
        protected GamePadState m_currentGPState;
        protected GamePadState m_oldGPState;

        protected List<GameObject> m_objects = new List<GameObject>();
        protected List<EffectObject> m_effects = new List<EffectObject>();
        /// <summary>
        /// Pending additions and removals, drained in order by AddSortRemove.
        /// </summary>
        private Queue<GameObject> m_addQueue = new Queue<GameObject>();
        private Queue<GameObject> m_removeQueue = new Queue<GameObject>();
        private Queue<EffectObject> m_addEffectQueue = new Queue<EffectObject>();
        private Queue<EffectObject> m_removeEffectQueue = new Queue<EffectObject>();
        #endregion

        #region Properties
        public GraphicsDevice GraphicsDevice
        {
            get { return m_graphicsDevice; }
        }
        public ContentManager ContentManager
        {
            get { return m_contentManager; }
        }
        #endregion

        public State(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            m_graphicsDevice = graphicsDevice;
            m_contentManager = contentManager;
        }

        /// <summary>
        /// The request takes effect only at the next AddSortRemove, so the object is not updated or
        /// drawn before then.
        /// </summary>
        public virtual void AddObject(GameObject objectToAdd)
        {
            m_addQueue.Enqueue(objectToAdd);
        }

        public virtual void RemoveObject(GameObject objectToRemove)
        {
            m_removeQueue.Enqueue(objectToRemove);
        }

        public void AddSortRemove()
        {
            // This is recorded before draining, because the sort is needed only when something was
            // added.
            bool added = m_addQueue.Count > 0;
            while (m_addQueue.Count > 0)
            {
                GameObject obj = m_addQueue.Dequeue();
                // Each added object is initialised and loaded before it enters the list, so its
                // first Update already has its content.
                obj.Initialize();
                obj.LoadContent(m_graphicsDevice, m_contentManager);
                m_objects.Add(obj);
            }
            // Removals run after additions, so an object both added and removed in the same frame
            // ends up out of the list. Removal calls no unload hook, and removing an object that
            // is not in the list does nothing.
            while (m_removeQueue.Count > 0)
            {
                m_objects.Remove(m_removeQueue.Dequeue());
            }
            if (added)
            {
                // The sort keeps m_objects in ascending DrawOrder, the order DrawGameObjects draws
                // them in, so higher values land on top.
                m_objects.Sort(new Comparison<GameObject>(GameObject.Compare));
            }

            added = m_addEffectQueue.Count > 0;
            while (m_addEffectQueue.Count > 0)
            {
                EffectObject effect = m_addEffectQueue.Dequeue();
                effect.Initialize();
                effect.LoadContent(m_graphicsDevice, m_contentManager);
                m_effects.Add(effect);
            }
            while (m_removeEffectQueue.Count > 0)
            {
                m_effects.Remove(m_removeEffectQueue.Dequeue());
            }
            if (added)
            {
                m_effects.Sort(new Comparison<EffectObject>(GameObject.Compare));
            }
        }

        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }

        /// <summary>
        /// Re-initialises every object already in the lists each time the state is pushed.
        /// </summary>
        public virtual void OnPush()
        {
            foreach (GameObject obj in m_objects)
            {
                obj.Initialize();
            }
            foreach (EffectObject effect in m_effects)
            {
                effect.Initialize();
            }
        }

        public virtual void OnPop()
        {
        }

        public virtual void LoadContent()
        {
            foreach (GameObject obj in m_objects)
            {
                obj.LoadContent(m_graphicsDevice, m_contentManager);
            }
            foreach (EffectObject effect in m_effects)
            {
                effect.LoadContent(m_graphicsDevice, m_contentManager);
            }
        }

        public virtual void UnloadContent()
        {
            foreach (GameObject obj in m_objects)
            {
                obj.UnloadContent(m_contentManager);
            }
            foreach (EffectObject effect in m_effects)
            {
                effect.UnloadContent(m_contentManager);
            }
        }

        public virtual void Update(float deltaTime)
        {
            foreach (GameObject obj in m_objects)
            {
                if (obj.Enabled)
                {
                    obj.Update(deltaTime);
                }
            }
            foreach (EffectObject effect in m_effects)
            {
                if (effect.Enabled)
                {
                    effect.Update(deltaTime);
                }
            }
            // This runs last so that add and remove requests made during the loops above are
            // applied in the same frame.
            AddSortRemove();
        }

        protected void DrawGameObjects(ref SpriteBatch spriteBatch)
        {
            foreach (GameObject obj in m_objects)
            {
                if (obj.Visible)
                {
                    obj.Draw(ref spriteBatch);
                }
            }
        }

        protected void DrawEffectObjects(ref SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Only game objects are drawn here; subclasses add their own drawing around this call.
        /// </summary>
        public virtual void Draw(ref SpriteBatch spriteBatch)
        {
            DrawGameObjects(ref spriteBatch);
        }
    }
}
