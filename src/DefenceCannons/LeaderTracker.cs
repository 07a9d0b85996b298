/*
 * Chooses, among the ships in the cannon's range, the one whose player's harbor holds the most
 * treasure. It skips players without a harbor and the cannon's owner, and returns null if no ship
 * qualifies.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Piratfisk.DefenceCannons
{
    class LeaderTracker : Tracker
    {
        public override Ship SelectTarget()
        {
            // Starting at -1 lets a harbor with 0 treasure still win. The strict > keeps the first
            // ship on ties.
            float max = -1;
            List<Ship> ships = m_cannon.GetShipsInRange();
            Ship target = null;
            foreach (Ship item in ships)
            {
                // PlayerID is 1-based, hence the -1.
                HarborIsland harbor = GameSettings.PlayerHarbors[item.PlayerID - 1];
                if (harbor == null)
                    continue;
                float tmpTreasure = harbor.Treasure.Value;

                // The cannon never targets its own owner.
                if(tmpTreasure > max && item != m_cannon.Owner)
                {
                    target = item;
                    max = tmpTreasure;
                }
            }
            return target;
        }
    }
}
