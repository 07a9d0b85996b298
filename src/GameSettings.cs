/*
 * Static settings and shared game-wide state that menus and gameplay both read and write: which of
 * four players are active, their chosen countries, the match length, rematch and game-over flags,
 * per-player harbors and ships, and engine services such as the quad tree and content manager. The
 * four-element arrays are indexed by gamepad ID, since the menus and the pause check look players
 * up that way. Menus set values here before the game state starts, and gameplay objects read them
 * afterwards; nothing here enforces that order.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
	public class GameSettings
	{
		static bool[] s_activePlayers = new bool[4];
		public static bool[] ActivePlayers { get { return s_activePlayers; } set { s_activePlayers = value; } }

		static string[] s_playerCountries = new string[4] { "", "", "", "" };	//Empty strings mean player has no selected country
		public static string[] PlayerCountries { get { return s_playerCountries; } set { s_playerCountries = value; } }

		#region Time

		static float s_gameTime = 1 * 60;
		/// <summary>
		/// Match length in seconds as last chosen in the time menu; a rematch rebuilds GameTime
		/// from it, e.g. 3 minutes is stored as 180.
		/// </summary>
		static float s_setGameTime;
		static TimeSpan s_tsGameTime = TimeSpan.FromSeconds(s_gameTime);
		public static TimeSpan GameTime = TimeSpan.FromSeconds(s_gameTime);
		internal static float SetGameTime { get { return s_setGameTime; } set { s_setGameTime = value; } }

		#endregion
		#region Game Settings

		static bool s_rematch = false;
		static bool s_gameOver = false;

		public static bool Rematch { get { return s_rematch; } set { s_rematch = value; } }
		public static bool GameOver { get { return s_gameOver; } set { s_gameOver = value; } }

		#endregion
		#region Harbors / State

		static HarborIsland[] s_playerHarbors = new HarborIsland[4];
		internal static HarborIsland[] PlayerHarbors { get { return s_playerHarbors; } }

		static Ship[] s_ships = new Ship[4];
		internal static Ship[] Ships { get { return s_ships; } }

		private static string s_nextLevel = "";
		public static string NextLevel { get { return s_nextLevel; } set { s_nextLevel = value; } }

		private static bool s_isTrial = false;
		public static bool IsTrial { get { return s_isTrial; } set { s_isTrial = value; } }

		#endregion
		#region Variables

		internal static QuadTree.QuadTree QuadTree;
                    internal static BasicEffect RenderEffect;
				    internal static ContentManager ContentManager;
			        internal static GraphicsDevice GraphicsDevice;

		private static float s_effectVolume = 1f;
		public static float EffectVolume { get { return s_effectVolume; } set { s_effectVolume = value; } }

		private static float s_musicVolume = 1f;
		public static float MusicVolume { get { return s_musicVolume; } set { s_musicVolume = value; } }
		#endregion
		#region Constructor / Methods
		/// <summary>
		/// Private so the class is only used through its static members.
		/// </summary>
		private GameSettings()
		{
		}
		#endregion
	}
}
