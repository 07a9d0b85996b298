/*
 * A bird that follows the ship whose harbor holds the most treasure, passing that ship's position
 * to the base steering in Bird.Update.
 */
using Microsoft.Xna.Framework;

namespace Piratfisk.Birds
{
    class LeaderBird : Bird
    {
        private Ship m_targetShip;
        
        public new Vector2 Target
        {
            get { return m_targetPosition; }
            set { m_targetPosition = value; }
        }

        public LeaderBird(Vector2 startPosition, float maxSpeed, float seekPointRadius, float seekPointSpeed, Animation flapAnimation, Animation idleAnimation, float minFlapDelay, float maxFlapDelay)
            : base(maxSpeed, seekPointRadius, seekPointSpeed, flapAnimation, idleAnimation, minFlapDelay, maxFlapDelay)
        {
            m_position = startPosition;
            m_targetPosition = startPosition;
        }

        public override void Update(float deltaTime)
        {
            float highestTreasure = 0;

            // Only a strictly larger treasure replaces the choice, so ties keep the earlier
            // harbor. When every harbor holds 0, m_targetShip keeps its previous ship, or stays
            // null so the bird keeps its last target.
            foreach (HarborIsland hi in GameSettings.PlayerHarbors)
                if (hi != null && hi.Treasure.Value > highestTreasure)
                {
                    m_targetShip = hi.Owner;
                    highestTreasure = hi.Treasure.Value;
                }

            if (m_targetShip != null)
                m_targetPosition = new Vector2(m_targetShip.Position.X, m_targetShip.Position.Y);

            base.Update(deltaTime);
        }
    }
}
