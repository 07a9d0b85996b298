/*
 * Defines the calls every game state exposes: lifecycle hooks, content loading, object add and
 * remove, and per-frame update and draw.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk.States
{
    interface IGameState
    {
        void internalEnter(); 
        void internalExit();
        void AddObject(GameObject objectToAdd);
        void Draw(ref SpriteBatch spriteBatch);
        void Enter();
        void Exit();
        void LoadContent();
        void OnPop();
        void OnPush();
        void RemoveObject(GameObject objectToRemove);
        void UnloadContent();
        void Update(float deltaTime);
    }
}
