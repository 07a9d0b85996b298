using Microsoft.Xna.Framework;
using Piratfisk.QuadTree;
using System.Collections.Generic;

namespace Piratfisk
{
    /// <summary>
    /// Bounding circle with a group flag, tracked by the quad tree nodes it currently sits in.
    /// </summary>
    class CollisionObject
    {
        /**
         * CollisionGroup is the collision object's 'collision type.'
         */
        public enum CollisionGroup : int
        {
            /// <summary>
            /// Groups are single bits so a collideAgainst mask can combine them. ALL sets the low
            /// 16 bits.
            /// </summary>
            SHIP = 1 << 0,
            TRIGGER = 1 << 1,
            CANNON_BALL = 1 << 2,
            CARGO = 1 << 3,
            POWERUP = 1 << 4,
            SOLID = 1 << 5,
            ALL = 65535,
        }

        /**
         * Bounding information.
         */
        public BoundingCircle m_circle;

        /**
         * Collision type of this object.
         */
        private CollisionGroup m_collisionGroup;

        /**
         * Specifies if the object should repel other collision objects.
         */
        private bool m_solid;

        /**
         * Specifies if the collision is enabled.
         */
        private bool m_enabled;

        /// <summary>
        /// The quad tree fills this list. It is empty until the object has been inserted.
        /// </summary>
        public List<QuadTreeNode> ActiveNodes
        {
            get { return m_activeNodes; }
            set { m_activeNodes = value; }
        }

        protected List<QuadTreeNode> m_activeNodes = new List<QuadTreeNode>();

        public CollisionObject(CollisionGroup group) : this(Vector2.Zero, 1, group)
        {
            m_enabled = true;
        }

        /**
         * CONSTRUCTOR.
         * position (Vector2) is the position of the object.
         * radius (float) is the radiance of the object.
         * group (CollisionType) defines what kind of collision the object has.
         */
        public CollisionObject(Vector2 position, float radius, CollisionGroup group)
        {
            m_circle = new BoundingCircle(position, radius);
            m_collisionGroup = group;
            m_solid = true;
            m_enabled = true;
        }

        /// <summary>
        /// Tests the circle's bounding square against every node it occupies. It returns false when
        /// it is in no node. For example, position (10, 20) with radius 5 gives the rect (5, 15,
        /// 10, 10); the casts truncate toward zero.
        /// </summary>
        public bool CollidesWithNeighbor(uint collideAgainst)
        {
            if (m_activeNodes.Count == 0)
            {
                return false;
            }

            Rectangle rect = new Rectangle((int) (this.Position.X - this.Radius), (int) (this.Position.Y - this.Radius), (int) (this.Radius*2), (int) (this.Radius*2)); //maxY-minY
            foreach (QuadTreeNode node in m_activeNodes)
            {
                if (node.TestCollosion(this, rect, collideAgainst))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the parent of the first active node is told. Nothing happens before insertion.
        /// </summary>
        private void NotifyQuadTree()
        {
            if (m_activeNodes.Count > 0)
                m_activeNodes[0].Parent.ObjectChanged(this);
        }

        private object mTag;
        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }
        
        /**
         * Gets or sets if the collision should be enabled. An collision object
         * that is disabled will not collide at all.
         */
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /**
         * Gets the collision group that this object belongs to.
         */
        public CollisionGroup Group
        {
            get { return m_collisionGroup; }
        }

        /**
         * Get or sets the radiance of the collision object's bounding circle.
         */
        public float Radius
        {
            get { return m_circle.Radius; }
            set
            {
                m_circle.Radius = value;

                // Changing the size can move the object across node bounds, so the tree is told.
                // Writing m_circle directly skips this.
                NotifyQuadTree();
            }
        }

        /**
         * Gets or sets the position of the collision object's bounding circle.
         */
        public Vector2 Position
        {
            get { return m_circle.Position; }
            set 
            { 
                m_circle.Position = value; 

                // Moving can change which nodes hold the object, so the tree is told.
                NotifyQuadTree();
            }
        }

        /**
         * Gets or sets whether or not the object repels other collision objects.
         */
        public bool Solid
        {
            get { return m_solid; }
            set { m_solid = value; }
        }
    }
}
