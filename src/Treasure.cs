using System;
using System.Linq;

namespace Piratfisk
{
    /// <summary>
    /// Keeps track of the value of the treasure that the atoll has, or that a ship has been carrying.
    /// </summary>
    class Treasure
    {
        /// <summary>
        /// A capacity of 0 or less means no limit. Only the upper bound is kept: a negative value
        /// is stored as given.
        /// </summary>
        private int m_value;
        private int m_capacity;

        /// <summary>
        /// Gets or sets the value of the treasure.
        /// If the capacity is > 0 the value cannot be larger than the capacity.
        /// </summary>
        public int Value
        {
            get { return m_value; }
            set { m_value = value; Clamp(); }
        }

        /// <summary>
        /// Gets or sets the maximum value the treasure can hold.
        /// </summary>
        public int Capacity
        {
            get { return m_capacity; }
            // Lowering the capacity cuts the value, and raising it later doesn't give it back:
            // value 80 with capacity set to 50 and then 100 leaves 50.
            set { m_capacity = value; Clamp(); }
        }

        /// <summary>
        /// Gets the free space in the treasure instance; int.MaxValue if the capacity is 0 or less.
        /// </summary>
        public int FreeSpace
        {
            get
            {
                // Capacity 100 with value 30 gives 70.
                return m_capacity > 0 ? m_capacity - m_value : int.MaxValue;
            }
        }
        
        /// <summary>
        /// Initializes a new treasure instance.
        /// </summary>
        /// <param name="value">The value of the instance.</param>
        /// <param name="capacity">The initial capacity of the instance.
        /// If the capacity is 0 or less, the treasure can hold infinite amounts of treasure.</param>
        public Treasure(int value, int capacity)
        {
            m_value = value;
            m_capacity = capacity;
            // Clamp runs after both fields are set, so the starting value is cut to the given
            // capacity: Treasure(80, 50) holds 50.
            Clamp();
        }

        /// <summary>
        /// If the capacity is > 0 the treasure cannot hold more than the capacity.
        /// </summary>
        private void Clamp()
        {
            if (m_capacity > 0)
                m_value = Math.Min(m_value, m_capacity);
        }
        
        /// <summary>
        /// Empties the treasure and sets the value to 0. 
        /// </summary>
        /// <returns>The amount of treasure that was in the instance.</returns>
        public int Empty()
        {
            int retVal = m_value;
            m_value = 0;
            return retVal;
        }
    }
}
