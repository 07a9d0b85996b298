/*
 * Partitions a fixed rectangle into a quad tree of circular collision objects. Objects are kept
 * only in leaves, and each object's ActiveNodes records which leaves hold it. The root splits into
 * four leaves when built. Objects are added with AddObject, moved with ObjectChanged after their
 * circle changes, tested pairwise per leaf by RunCollisionTest, and queried by the TestCollosion
 * overloads. Every hit test compares circles, while rectangles only decide which nodes to visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Piratfisk.QuadTree
{
    class QuadTreeNode
    {
        /// <summary>
        /// Pairs a collision object with its optional response; a null response means the object is
        /// still tested but gets no callbacks.
        /// </summary>
        public class CollisionData
        {
            public CollisionObject Object;
            public ICollisionResponse Response;
            public CollisionData(CollisionObject obj, ICollisionResponse response)
            {
                this.Object = obj;
                this.Response = response;
            }
        }

        /// <summary>
        /// Null on inner nodes, since Split drops both lists; only leaves hold objects.
        /// </summary>
        private List<CollisionData> m_dynamicObjects;
        private List<CollisionData> m_staticObjects;

        private Rectangle m_area;

        /// <summary>
        /// Null for a leaf; otherwise four children indexed by the Node values.
        /// </summary>
        private QuadTreeNode[] m_nodes;
        private QuadTreeNode m_parent;

        /// <summary>
        /// The order matters: Split puts child i at column i % 2 and row i / 2, giving top-left,
        /// top-right, bottom-left, bottom-right.
        /// </summary>
        private enum Node
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
            NumberOfNodes = 4
        }

        private int m_id;

        // Recursively runs collision test with current node and all childnodes.
        public void RunCollisionTest()
        {
            // Inner nodes only delegate; all pairs are tested inside leaves.
            if (m_nodes != null)
            {
                for (int i = 0; i < (int)Node.NumberOfNodes; i++)
                    m_nodes[i].RunCollisionTest();
                return;
            }
            
            // Walks a copy, so responses that change this leaf's dynamic list during callbacks do
            // not shift the indices being walked.
            List<CollisionData> temp_dynamicObjects = new List<CollisionData>(m_dynamicObjects);
            for (int i = 0; i < temp_dynamicObjects.Count; i++)
            {
                CollisionData CurA = temp_dynamicObjects[i];
                if (CurA.Object.Enabled)
                {
                    // Dont check collision if we're at the last dynamic object in this node.
                    if(i < temp_dynamicObjects.Count - 1){
                        // Starting j after i visits each unordered pair in the leaf once.
                        for (int j = i + 1; j < temp_dynamicObjects.Count; j++)
                        {
                            CollisionData CurB = temp_dynamicObjects[j];
                            if (CurB.Object.Enabled)
                            {
                                // Objects of the same group are skipped except ships, so SHIP-SHIP
                                // and SHIP-POWERUP pairs are tested but POWERUP-POWERUP pairs are
                                // not.
                                if (CurA != CurB && (CurA.Object.Group != CurB.Object.Group || CurA.Object.Group == CollisionObject.CollisionGroup.SHIP))
                                {
                                    if (CurB.Object.m_circle.Overlaps(CurA.Object.m_circle))
                                    {
                                        
                                        // Both sides are told, B first; either response may be
                                        // null.
                                        if (CurB.Response != null)
                                            CurB.Response.CollisionWith(CurA.Object);

                                        if (CurA.Response != null)
                                            CurA.Response.CollisionWith(CurB.Object);
                                    }
                                    else
                                    {
                                        // Pairs that pass the group filter but do not overlap get
                                        // NoCollisionWith on both sides; pairs in different leaves
                                        // get no call at all.
                                        if (CurB.Response != null)
                                            CurB.Response.NoCollisionWith(CurA.Object);

                                        if (CurA.Response != null)
                                            CurA.Response.NoCollisionWith(CurB.Object);
                                    }
                                }
                            }
                        }
                    }

                    // Every enabled static object is tested against each enabled dynamic one with
                    // no group filter; static-static pairs are never tested.
                    foreach (CollisionData CurB in m_staticObjects)
                    {
                        if (CurB.Object.Enabled)
                        {
                            if (CurB.Object.m_circle.Overlaps(CurA.Object.m_circle))
                            {
                                if (CurB.Response != null)
                                    CurB.Response.CollisionWith(CurA.Object);

                                if (CurA.Response != null)
                                    CurA.Response.CollisionWith(CurB.Object);
                            }
                            else
                            {
                                if (CurB.Response != null)
                                    CurB.Response.NoCollisionWith(CurA.Object);

                                if (CurA.Response != null)
                                    CurA.Response.NoCollisionWith(CurB.Object);
                            }
                        }
                    }
                }
            }
        }

        // Counts the number of childnodes
        public int NodeCount
        {
            get
            {
                // Counts leaves, not all nodes: a leaf returns 1 and an inner node the sum over
                // its children, so a root split once reports 4.
                if (m_nodes == null)
                    return 1;

                int nr = 0;
                foreach (QuadTreeNode node in m_nodes)
                    nr += node.NodeCount;
                return nr;
            }
        }

        public QuadTreeNode[] Nodes
        {
            get { return m_nodes; }
        }

        public QuadTreeNode Parent
        {
            get { return m_parent; }
        }

        public Rectangle Area
        {
            get { return m_area; }
        }
        
        public bool IsLeaf
        {
            get { return m_nodes == null; }
        }

        public int NrDynamic
        {
            get { return m_dynamicObjects.Count; }
        }

        public int NrStatic
        {
            get { return m_staticObjects.Count; }
        }

        public int NrTotalDynamic
        {
            get
            {
                // Sums leaf list entries, so an object stored in two leaves is counted twice.
                if (m_nodes == null)
                    return m_dynamicObjects.Count;

                int nr = 0;
                foreach (QuadTreeNode node in m_nodes)
                    nr += node.NrTotalDynamic;
                return nr;
            }
        }

        public int NrTotalStatic
        {
            get
            {
                if (m_nodes == null)
                    return m_staticObjects.Count;

                int nr = 0;
                foreach (QuadTreeNode node in m_nodes)
                    nr += node.NrTotalStatic;
                return nr;
            }
        }

        public QuadTreeNode(Rectangle area, int id, QuadTreeNode parent)
        {
            m_area = area;
            m_parent = parent;
            m_id = id;

            // A root splits at once; its children get empty lists and stay leaves until Split is
            // called on them.
            if (m_parent == null)
                Split();
            else
            {
                m_dynamicObjects = new List<CollisionData>();
                m_staticObjects = new List<CollisionData>();
            }
        }

        // splits current node into 4 (new) child nodes.
        public void Split()
        {
            // Objects already listed here are discarded, not handed to the new children.
            m_dynamicObjects = null;
            m_staticObjects = null;

            m_nodes = new QuadTreeNode[(int)Node.NumberOfNodes];
            for (int i = 0; i < (int)Node.NumberOfNodes; i++)
            {
                // Halves the area by integer division; for example, area (0,0,1280,720) gives
                // child 3 at (640,360,640,360).
                int x = m_area.X + (i % 2) * (m_area.Width / 2);
                int y = m_area.Y + (i / 2) * (m_area.Height / 2);

                int id;
                if (m_parent == null)
                    id = m_id + (i * 4);    // Level 2
                else
                    id = m_id + i;          // Level 1 and 3

                // Children have this node as parent, so they build their own lists and do not
                // split on construction.
                m_nodes[i] = new QuadTreeNode(new Rectangle(x, y, m_area.Width / 2, m_area.Height / 2), id, this);
            }
        }

        // Adds GameObject to node (and matching childnodes).
        // The bool 'dynamic' specifies if it is a moving and needs re-testing
        // whenever it moves.
        public void AddObject(CollisionData data, bool dynamic)
        {
            // A leaf stores the entry and records itself in the object's ActiveNodes, which
            // ObjectChanged uses to find every copy.
            if (m_nodes == null)
            {
                if (dynamic)
                    m_dynamicObjects.Add(data);
                else
                    m_staticObjects.Add(data);

                data.Object.ActiveNodes.Add(this);
                return;
            }

            // The circle's bounding square, truncated to ints; for example, centre (100,50) and
            // radius 15 give (85,35,30,30).
            Rectangle objectArea = new Rectangle((int)(data.Object.Position.X - data.Object.Radius),
                                                (int)(data.Object.Position.Y - data.Object.Radius),
                                                (int)(data.Object.Radius * 2.0f),
                                                (int)(data.Object.Radius * 2.0f));

            // A square that meets no child is stored nowhere and adds nothing to ActiveNodes.
            for (int i = 0; i < (int)Node.NumberOfNodes; i++)
            {
                Rectangle area = m_nodes[i].Area;
                // An object straddling several children is stored in each, with its own
                // CollisionData sharing the same object and response.
                if (area.Intersects(objectArea) == true)
                {
                    m_nodes[i].AddObject(new CollisionData(data.Object, data.Response), dynamic);                    
                    // Once a child contains the whole square, no later child can intersect it, so
                    // the search stops.
                    if (m_nodes[i].Area.Contains(objectArea))
                        break;
                }
            }
        }

        public void RemoveObject(CollisionObject obj)
        {
            // Searches only the dynamic list and removes the first matching entry; the object's
            // ActiveNodes is left as it is.
            for (int i = 0; i < m_dynamicObjects.Count; i++)
            {
                if (m_dynamicObjects[i].Object == obj)
                {
                    m_dynamicObjects.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Same search, but hands back the removed entry so ObjectChanged can re-add it; data stays
        /// null if the object is not found.
        /// </summary>
        private void RemoveObject(CollisionObject obj, out CollisionData data)
        {
            data = null;
            for (int i = 0; i < m_dynamicObjects.Count; i++)
            {
                if (m_dynamicObjects[i].Object == obj)
                {
                    data = m_dynamicObjects[i];
                    m_dynamicObjects.RemoveAt(i);
                    return;
                }
            }
        }

        // removes object from tree and re-adds it.
        // moves 'o' upwards in the tree as long as the collision object
        // contains it (starting with it's leaf node).
        public void ObjectChanged(CollisionObject obj)
        {
            // Same bounding square as AddObject, built from the object's current position and
            // radius.
            Rectangle objectArea = new Rectangle((int)(obj.Position.X - obj.Radius),
                                                (int)(obj.Position.Y - obj.Radius),
                                                (int)(obj.Radius * 2.0f),
                                                (int)(obj.Radius * 2.0f));

            // Climbs to the nearest ancestor whose area holds the whole square, or to the root,
            // and re-places the object from there.
            if (m_area.Contains(objectArea) == false &&
                m_parent != null)
            {
                // No need to check siblings (it will already have been checked in parent)
                m_parent.ObjectChanged(obj);
                return;
            }
            
            // The bulk of the code. Removes the object, including its sibling-occurences,
            // and re-adds it, moving it one level down the tree IF needed.
            CollisionData data = null;
            // Only the entry from the first recorded leaf is kept for re-adding; entries in the
            // other recorded leaves are removed.
            obj.ActiveNodes[0].RemoveObject(obj, out data);
            // remove siblings
            for (int i = 1; i < obj.ActiveNodes.Count; i++)
                obj.ActiveNodes[i].RemoveObject(obj);

            // If the object sat in one leaf that still holds its whole square, it goes back into
            // that same leaf.
            if (obj.ActiveNodes.Count == 1 && obj.ActiveNodes[0].m_area.Contains(objectArea))
            {
                // can go one level down
                QuadTreeNode node = obj.ActiveNodes[0];
                obj.ActiveNodes.Clear();
                node.AddObject(data, true);
            }
            else
            {
                // reset old value
                obj.ActiveNodes.Clear();
                // Otherwise the entry is added to each child of this node that the square meets,
                // so this node must have children here; AddObject rebuilds ActiveNodes.
                for (int i = 0; i < (int)Node.NumberOfNodes; i++)
                {
                    if (this.m_nodes[i].m_area.Intersects(objectArea))
                        this.m_nodes[i].AddObject(data, true);
                }
            }
        }

        /// <summary>
        /// Reports whether obj's circle overlaps any stored object whose group shares a bit with
        /// collideAgainst. It visits only nodes whose area meets objArea, stops at the first hit
        /// and skips obj itself; obj need not be in the tree.
        /// </summary>
        public bool TestCollosion(CollisionObject obj, Rectangle objArea, uint collideAgainst)
        {
            if(m_nodes != null)
            {
                foreach(QuadTreeNode node in m_nodes)
                {
                    if (node.Area.Intersects(objArea))
                    {
                        if (node.TestCollosion(obj, objArea, collideAgainst))
                            return true;
                    }
                }
            }
            else
            {
                foreach (QuadTreeNode.CollisionData col in m_dynamicObjects)
                {
                    // Groups act as bit flags: an entry is considered only when its group's bits
                    // meet collideAgainst.
                    if (obj == col.Object || (collideAgainst & (uint)col.Object.Group) == 0)
                        continue;
                    if (col.Object.m_circle.Overlaps(obj.m_circle))
                        return true;
                }

                foreach (QuadTreeNode.CollisionData col in m_staticObjects)
                {
                    if (obj == col.Object || (collideAgainst & (uint)col.Object.Group) == 0)
                        continue;
                    if (col.Object.m_circle.Overlaps(obj.m_circle))
                        return true;
                }
            }
                // Reached when no visited leaf had a hit, including when objArea meets no child.
                return false;

        }

        // The SHIP-powerup trigger (along with a few others)
        // are solved by checking more than one collisiongroup named 'collideAgainst' instead
        // of just SHIP. This has made all other areas of the game work similar to before,
        // but has introduced a new oppurtunity to return already triggered objects.
        // We therefore use an ignoreobj to simulate that these will not trigger again.
        public void TestCollosion(CollisionObject obj, Rectangle objArea, uint collideAgainst, CollisionObject ignoreObject, List<CollisionObject> result)
        {
            // Same walk as the bool overload, but every overlap is appended to result instead of
            // stopping at the first; result is not cleared here.
            if (m_nodes != null)
            {
                foreach (QuadTreeNode node in m_nodes)
                {
                    if (node.Area.Intersects(objArea))
                        node.TestCollosion(obj, objArea, collideAgainst, ignoreObject, result);
                }
                return;
            }
            foreach (QuadTreeNode.CollisionData col in m_dynamicObjects)
            {
                if (obj == col.Object || 
                    ignoreObject == col.Object || 
                    (collideAgainst & (uint)col.Object.Group) == 0)
                        continue;
                if (col.Object.m_circle.Overlaps(obj.m_circle))
                    result.Add(col.Object);
            }

            foreach (QuadTreeNode.CollisionData col in m_staticObjects)
            {
                if (obj == col.Object ||
                    ignoreObject == col.Object ||
                    (collideAgainst & (uint)col.Object.Group) == 0)
                    continue;
                if (col.Object.m_circle.Overlaps(obj.m_circle))
                    result.Add(col.Object);
            }
        }
    }
}
