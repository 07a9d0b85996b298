namespace Piratfisk.DefenceCannons
{
    /// <summary>
    /// A strategy class used by the defence canon to select a target to track within range
    /// </summary>
    abstract partial class Tracker
    {
        /// <summary>
        /// Write-only. It sets the cannon this tracker steers.
        /// </summary>
        public DefenceCannon WatchTower 
        {
            set { m_cannon = value; } 
        }
    }
}
