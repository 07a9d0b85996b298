/*
 * Turns collision callbacks for one object into a Collision event, raised with that object first
 * and the other second; the no-collision callback does nothing.
 */
namespace Piratfisk
{
    class SimpleResponse : ICollisionResponse
    {
        public event CollisionEvent Collision;

        private CollisionObject m_object;

        public SimpleResponse(CollisionObject obj)
        {
            m_object = obj;
        }

        public void CollisionWith(CollisionObject obj)
        {
            if (Collision != null)
            {
                Collision(m_object, obj);
            }
        }

        public void NoCollisionWith(CollisionObject collisionObject)
        {
        }
    }
}
