// Stand-in for Xbox 360 controllers: starts the real game with 1-4 SDL virtual game controllers
// (the number given on the command line, default 2) and plays standard input on them (see PadScript).
using System;

namespace Piratfisk.Pads
{
    static class Program
    {
        private static void Main(string[] args)
        {
            int pads = args.Length > 0 ? int.Parse(args[0]) : 2;
            using (PiratefishGame game = new PiratefishGame())
            {
                game.Components.Add(new PadScript(game, pads, Console.In));
                game.Run();
            }
        }
    }
}
