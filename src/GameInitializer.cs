namespace Piratfisk
{
    /// <summary>
    /// Draw layers that the code names.
    /// </summary>
    static class GameInitializer
    {
        public enum GameLayer
        {
            // Above the ships (ship.xml layer), below TransferLoot (47), StatusBar (48) and the cloud shadows (49)
            PROTECTED = 46,
        }
    }
}
