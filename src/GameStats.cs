/*
 * Keeps per-player counters for a match in a fixed array of four slots indexed by PlayerID - 1,
 * where PlayerID starts at 1. Gameplay code feeds it through the manipulation methods, ResetStats
 * clears every slot for a new match, and the award getters scan all four slots and return the
 * 1-based id of the slot with the highest value, or for worst aim the lowest. Slots never
 * registered with AddPlayer still take part, with zero counters.
 */
namespace Piratfisk
{
    static class GameStats
    {
        public struct Stats
        {
            public int ShootsFired;
            public int ShootsHit;
            public int StolenGold;
            public int MinedGold;
            public int Kills;
            public int GoldStolenFromBase;
            public int PickupsCollected;
            public int TakenDamage;
            public int TotalHealed;

            public Ship Player;
        }
        /// <summary>
        /// Four slots; a PlayerID outside 1..4 throws IndexOutOfRangeException in every method that
        /// indexes this array.
        /// </summary>
        static Stats[] m_stats = new Stats[4];

        public static Stats GetPlayerStats(int playerID)
        {
            // Human readable PlayerID starting at 1 not 0!
            return m_stats[playerID - 1];
        }

        public static void ResetStats()
        {
            for (int i = 0; i < m_stats.Length; i++)
            {
                m_stats[i].ShootsFired = 0;
                m_stats[i].ShootsHit = 0;
                m_stats[i].StolenGold = 0;
                m_stats[i].MinedGold = 0;
                m_stats[i].Kills = 0;
                m_stats[i].GoldStolenFromBase = 0;
                m_stats[i].PickupsCollected = 0;
                m_stats[i].TakenDamage = 0;
                m_stats[i].TotalHealed = 0;
                // Clearing Player also drops the ship reference left from the previous match.
                m_stats[i].Player = null;
            }
        }

        /// <summary>
        /// Only records the ship; its counters are left as they are, and ResetStats is what clears
        /// them.
        /// </summary>
        public static void AddPlayer(Ship player)
        {
            m_stats[player.PlayerID - 1].Player = player;
        }

        #region Stat manipulation methods
        public static void Fire(Ship player, int amountOfShoots)
        {
            m_stats[player.PlayerID - 1].ShootsFired += amountOfShoots;
        }

        public static void ShootHit(Ship player)
        {
            m_stats[player.PlayerID - 1].ShootsHit++;
        }

        /// <summary>
        /// One theft updates two slots by the same amount: the thief's StolenGold and the base
        /// owner's GoldStolenFromBase.
        /// </summary>
        public static void StealGold(Ship theif, Ship baseOwner, int goldStolen)
        {
            m_stats[theif.PlayerID - 1].StolenGold += goldStolen;
            m_stats[baseOwner.PlayerID - 1].GoldStolenFromBase += goldStolen;
        }

        public static void MineGold(Ship player, int goldMined)
        {
            m_stats[player.PlayerID - 1].MinedGold += goldMined;
        }

        public static void KilledOnePlayer(Ship killer)
        {
            m_stats[killer.PlayerID - 1].Kills++;
        }

        public static void TakePickup(Ship player)
        {
            m_stats[player.PlayerID - 1].PickupsCollected++;
        }

        public static void TakeDamage(Ship player, int damage)
        {
            m_stats[player.PlayerID - 1].TakenDamage += damage;
        }

        public static void Heal(Ship player, int healthHealed)
        {
            m_stats[player.PlayerID - 1].TotalHealed += healthHealed;
        }
        #endregion

        #region Awards
        /// <summary>
        /// Accuracy is hits divided by shots as a float. A slot with no shots gives 0/0 = NaN,
        /// which fails every comparison and is never picked. Starting at -1 lets a real accuracy of
        /// 0 win, and if every slot is NaN, slot 1 is returned. Strict &gt; leaves ties with the
        /// lowest slot.
        /// </summary>
        public static int GetBestAim()
        {
            // PlayerIndex
            int playerIndex = 1;
            float bestAim = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                float currentAim = (float)m_stats[i].ShootsHit / m_stats[i].ShootsFired;
                if (currentAim > bestAim)
                {
                    bestAim = currentAim;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        public static int GetWorstAim()
        {
            int playerIndex = 1;
            // 2 starts above any ratio where hits do not exceed shots, so the first slot with a
            // real accuracy replaces it; NaN slots are skipped as in GetBestAim.
            float worstAim = 2;
            for (int i = 0; i < m_stats.Length; i++)
            {
                float currentAim = (float)m_stats[i].ShootsHit / m_stats[i].ShootsFired;
                if (currentAim < worstAim)
                {
                    worstAim = currentAim;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        /// <summary>
        /// Starting at -1 means the first slot always takes the lead, so when all counters are 0,
        /// slot 1 is returned; every getter below follows the same pattern. The winner can be a
        /// slot with no active player, in which case GameOverState stores the award under that slot
        /// and no AwardList receives it.
        /// </summary>
        public static int GetMostSneaky()
        {
            int playerIndex = 1;
            int mostGoldSteal = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentGoldSteal = m_stats[i].StolenGold;
                if (currentGoldSteal > mostGoldSteal)
                {
                    mostGoldSteal = currentGoldSteal;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        public static int GetMostDeadly()
        {
            int playerIndex = 1;
            int mostDeaths = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentKills = m_stats[i].Kills;
                if (currentKills > mostDeaths)
                {
                    mostDeaths = currentKills;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        public static int GetMostMinedGold()
        {
            int playerIndex = 1;
            int mostMinedGold = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentMinedGold = m_stats[i].MinedGold;
                if (currentMinedGold > mostMinedGold)
                {
                    mostMinedGold = currentMinedGold;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        /// <summary>
        /// Highest GoldStolenFromBase, the total that other players took from this player's base.
        /// </summary>
        public static int GetBiggestChump()
        {
            int playerIndex = 1;
            int biggestChump = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentStolen = m_stats[i].GoldStolenFromBase;
                if (currentStolen > biggestChump)
                {
                    biggestChump = currentStolen;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        public static int GetBiggestHogger()
        {
            int playerIndex = 1;
            int biggestHog = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentHog = m_stats[i].PickupsCollected;
                if (currentHog > biggestHog)
                {
                    biggestHog = currentHog;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        public static int GetBiggestTarget()
        {
            int playerIndex = 1;
            int mostDamage = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentMost = m_stats[i].TakenDamage;
                if (currentMost > mostDamage)
                {
                    mostDamage = currentMost;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }

        /// <summary>
        /// Highest TotalHealed, summed from the amounts passed to Heal.
        /// </summary>
        public static int GetBiggestCoward()
        {
            int playerIndex = 1;
            int mostHealth = -1;
            for (int i = 0; i < m_stats.Length; i++)
            {
                int currentMost = m_stats[i].TotalHealed;
                if (currentMost > mostHealth)
                {
                    mostHealth = currentMost;
                    playerIndex = i + 1;
                }
            }
            return playerIndex;
        }
        #endregion
    }
}
