namespace Piratfisk.DefenceCannons
{
    /// <summary>
    /// A strategy class used by the defence canon to select a target to track within range
    /// </summary>
    abstract class Tracker
    {
        protected DefenceCannon m_cannon;

        /// <summary>
        /// Selects a target among the ships within range of the defence canon
        /// </summary>
        /// <returns>A ship instance representing the target, null if no ship is within range</returns>
        abstract public Ship SelectTarget();

        public DefenceCannon WatchTower 
        {
            set { m_cannon = value; } 
        }
    }
}
