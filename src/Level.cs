/*
 * Stores each player's spawn position and start direction in two static four-slot arrays. AddSpawn
 * creates the arrays on first use, so it must run before either getter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Piratfisk
{
    class Level
    {
        private static Vector2[] mSpawns;
        private static Vector2[] mStartDirections;

        public static void AddSpawn(int playerID, Vector2 position, Vector2 direction)
        {
            if (mSpawns == null)
                mSpawns = new Vector2[4];

            if (mStartDirections == null)
                mStartDirections = new Vector2[4];

            // Player IDs are 1-based: player 1 uses slot 0, so only IDs 1 to 4 fit.
            mSpawns[playerID - 1] = position;
            mStartDirections[playerID - 1] = direction;
        }

        public static Vector2 GetSpawn(int playerID)
        {
            return mSpawns[playerID - 1];
        }

        public static Vector2 GetStartDirection(int playerID)
        {
            return mStartDirections[playerID - 1];
        }
    }
}
