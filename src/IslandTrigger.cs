/*
 * Tracks which collision objects currently overlap an island, turning the collision system's
 * repeated CollisionWith and NoCollisionWith calls into single enter and leave events. On the
 * first contact with an object, it records the object and raises OnTrigger with the island's
 * strategy. NoCollisionWith for a recorded object removes it and raises OffTrigger with a null
 * strategy; an object that was never recorded is ignored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class IslandTrigger : ICollisionResponse
    {
        // Objects currently colliding
        private List<CollisionObject> m_Collisions = new List<CollisionObject>();

        // Delegate declarations
        public delegate void TriggerEvent(IslandTrigger trigger, CollisionObject collisionObject, IslandStrategy strategy);
        public event TriggerEvent OnTrigger;
        public event TriggerEvent OffTrigger;

        // Class variables
        private IslandStrategy m_strategy;
        private CollisionObject m_eval;

        public IslandTrigger(IslandStrategy strategy)
        {
            m_strategy = strategy;
        }

        public void CollisionWith(CollisionObject collisionObject)
        {
            // m_eval holds the object that Eval compares against with ==. It must be set before
            // each Exists call that uses Eval as its predicate.
            m_eval = collisionObject;

            if (!m_Collisions.Exists(Eval))
            {
                m_Collisions.Add(collisionObject);

                if (OnTrigger != null)
                {
                    OnTrigger(this, collisionObject, m_strategy);
                }
            }
        }

        private bool Eval(CollisionObject collisionObject)
        {
            return collisionObject == m_eval;
        }

        public void NoCollisionWith(CollisionObject collisionObject)
        {
            m_eval = collisionObject;

            if (m_Collisions.Exists(Eval))
            {
                m_Collisions.Remove(collisionObject);

                if (OffTrigger != null)
                {
                    OffTrigger(this, collisionObject, null);
                }
            }
        }
    }
}
