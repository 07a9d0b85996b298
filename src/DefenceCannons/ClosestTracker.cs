/*
 * Picks the in-range ship nearest to its cannon, skipping the cannon's owner, and returns null
 * when no ship qualifies.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Piratfisk.DefenceCannons
{
    class ClosestTracker : Tracker
    {
        public override Ship SelectTarget()
        {
            List<Ship> inSight = m_cannon.GetShipsInRange();
            float closest = float.PositiveInfinity;
            Ship target = null;

            float distSq;
            foreach (Ship s in inSight)
            {
                // Squared distances keep the same order as real distances without needing a square
                // root.
                distSq = Vector2.DistanceSquared(s.Position, m_cannon.Position);
                if (distSq < closest && s != m_cannon.Owner)
                {
                    target = s;
                    closest = distSq;
                }
            }

            return target;
        }
    }
}
