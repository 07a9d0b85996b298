/*
 * Wraps a root node that covers the world rectangle and routes every add, query, removal and
 * collision pass through it. Objects go in flagged passive or active, and queries turn an object's
 * circle into a square of bounds before passing it down. Removal works from the object's own
 * ActiveNodes list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Piratfisk.QuadTree
{
	class QuadTree
	{
		private QuadTreeNode m_root;

		public QuadTreeNode Root
		{
			get
			{
				return m_root;
			}
		}

		public int NodeCount
		{
			get
			{
				return m_root.NodeCount;
			}
		}

		public QuadTree(Rectangle worldArea)
		{
			m_root = new QuadTreeNode(worldArea, 0, null);

			// Splits the root area for faster testing.
			foreach(QuadTreeNode node in m_root.Nodes)
			{
				node.Split();
			}
		}

		public void AddObject(CollisionObject obj, ICollisionResponse response)
		{
			// Determine if this node is a passive node or not
			bool passive = false;
			// Triggers never become passive. A ship or any non-solid object is passive, so a solid
			// ship is passive while a non-solid trigger stays active.
			if(obj.Group == CollisionObject.CollisionGroup.SHIP || !obj.Solid)
			{
				if(obj.Group != CollisionObject.CollisionGroup.TRIGGER)
				{
					passive = true;
				}
			}

			// Add the object
			m_root.AddObject(new QuadTreeNode.CollisionData(obj, response), passive);
		}

		public bool TestCollision(CollisionObject obj, uint collideAgainst)
		{
			// Square around the circle: a position of (100,50) with radius 10 gives (90,40,20,20),
			// with fractions truncated by the casts.
			Rectangle objRectangle = new Rectangle((int)(obj.Position.X - obj.Radius), (int)(obj.Position.Y - obj.Radius), (int)(obj.Radius * 2f), (int)(obj.Radius * 2f));
			return m_root.TestCollosion(obj, objRectangle, collideAgainst);
		}

		public List<CollisionObject> TestCollision(CollisionObject obj, uint collideAgainst, CollisionObject ignoreObject)
		{
			List<CollisionObject> returnList = new List<CollisionObject>();

			Rectangle objRectangle = new Rectangle((int)(obj.Position.X - obj.Radius), (int)(obj.Position.Y - obj.Radius), (int)(obj.Radius * 2f), (int)(obj.Radius * 2f));
			m_root.TestCollosion(obj, objRectangle, collideAgainst, ignoreObject, returnList);

			return returnList;
		}

		public void RemoveObject(CollisionObject obj)
		{
			foreach(QuadTreeNode node in obj.ActiveNodes)
			{
				node.RemoveObject(obj);
			}
			
			// Cleared after detaching, so a second call finds no nodes and does nothing.
			obj.ActiveNodes.Clear();
		}

		public void RunCollisionTest()
		{
			m_root.RunCollisionTest();
		}
	}
}
