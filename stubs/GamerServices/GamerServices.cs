// Stand-in for Microsoft.Xna.Framework.GamerServices: Xbox LIVE sign-in and the Marketplace,
// which MonoGame does not have. Only the members the game calls. The game is always a trial
// (unpaid); only a test's own call may switch that. Nobody is signed in, and the sign-in and
// Marketplace screens open nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        private static bool s_trial = true;

        public static bool IsTrialMode
        {
            get { return s_trial; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>For tests only: switch the trial off (or on again).</summary>
        public static bool SimulateTrialMode
        {
            set { s_trial = value; }
        }

        /// <summary>How often a sign-in was asked for; there is no one to sign in.</summary>
        public static int SignInRequests { get; private set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            SignInRequests++;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class SignedInGamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
    }

    public static class Gamer
    {
        public static readonly List<SignedInGamer> SignedInGamers = new List<SignedInGamer>();
    }
}
