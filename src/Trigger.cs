/*
 * Tracks which collision objects are currently inside the trigger. OnTrigger fires on an object's
 * first contact and OffTrigger when that contact ends. Repeated CollisionWith calls for an object
 * already inside raise nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class Trigger : ICollisionResponse
    {
        public delegate void TriggerEvent(Trigger trigger, CollisionObject collisionObject);
        public event TriggerEvent OnTrigger;
        public event TriggerEvent OffTrigger;

        private List<CollisionObject> m_Collisions = new List<CollisionObject>();

        public Trigger()
        {
        }

        /// <summary>
        /// Holds the object being looked up, because Eval is passed to List.Exists as a predicate
        /// and cannot take it as an argument; each caller sets it first.
        /// </summary>
        private CollisionObject m_eval;

        public void CollisionWith(CollisionObject collisionObject)
        {
            m_eval = collisionObject;
            if (!m_Collisions.Exists(Eval))
            {
                m_Collisions.Add(collisionObject);

                if (OnTrigger != null)
                { OnTrigger(this, collisionObject); }
            }
        }

        private bool Eval(CollisionObject collisionObject)
        {
            // Matches by reference, so two distinct objects that compare equal still count
            // separately.
            return CollisionObject.ReferenceEquals(collisionObject, m_eval);
        }

        public void NoCollisionWith(CollisionObject collisionObject)
        {
            m_eval = collisionObject;
            if (m_Collisions.Exists(Eval))
            {
                m_Collisions.Remove(collisionObject);

                if (OffTrigger != null)
                { OffTrigger(this, collisionObject); }
            }
        }
    }
}
