namespace Piratfisk
{
#if WINDOWS || XBOX

    static class Program
    {
        private static void Main(string[] args)
        {
            PiratefishGame game = new PiratefishGame();
            game.Run();
        }
    }
#endif
}
