/*
 * State whose Enter closes the game through the stored Game's Exit, without calling the base
 * Enter.
 */
using Piratfisk;

namespace Piratfisk
{
    public class RootState : State
    {
        private Microsoft.Xna.Framework.Game m_game;

        public RootState(Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice, Microsoft.Xna.Framework.Content.ContentManager contentManager, Microsoft.Xna.Framework.Game game)
            : base(graphicsDevice, contentManager)
        {
            m_game = game;
        }

        public override void Enter()
        {
            m_game.Exit();
        }
    }
}
