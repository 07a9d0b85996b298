using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Piratfisk.Pads;
using Xunit;

namespace Piratfisk.Tests
{
    /// <summary>
    /// Runs the game as Program.Main does, with the controller stand-in's pads playing a script, then
    /// checks the game inside its own update. The game keeps its state in statics and MonoGame runs one
    /// game at a time, so each run has a process of its own: this test assembly, started again.
    /// </summary>
    static class GameHost
    {
        private static bool s_inGameProcess;

        public static void Play(object test, int pads, string script, Action check, [CallerMemberName] string method = null)
        {
            if (s_inGameProcess)
            {
                RunGame(pads, script, check);
                return;
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(Assembly.GetExecutingAssembly().Location);
            start.ArgumentList.Add(test.GetType().FullName);
            start.ArgumentList.Add(method);
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string output = "";
                Thread errors = new Thread(() => output += process.StandardError.ReadToEnd());
                errors.Start();
                output = process.StandardOutput.ReadToEnd() + output;
                bool exited = process.WaitForExit(180000);
                if (!exited)
                    process.Kill();
                errors.Join();
                Assert.True(exited && process.ExitCode == 0, "The game run failed:\n" + output);
            }
        }

        private static void RunGame(int pads, string script, Action check)
        {
            using (PiratefishGame game = new PiratefishGame())
            {
                PadScript padScript = new PadScript(game, pads, new StringReader(script));
                game.Components.Add(padScript);
                game.Components.Add(new Checker(game, padScript, check));
                FieldInfo exceptionShown = typeof(PiratefishGame).GetField("m_exception", BindingFlags.NonPublic | BindingFlags.Instance);
                Thread watch = new Thread(() =>
                {
                    while (!(bool)exceptionShown.GetValue(game))
                        Thread.Sleep(200);
                    Console.Error.WriteLine("The game shows an exception screen.");
                    Environment.Exit(2);
                });
                watch.IsBackground = true;
                watch.Start();
                game.Run();
            }
        }

        /// <summary>Once the script has been played, runs the check and ends the game.</summary>
        private class Checker : GameComponent
        {
            private readonly PadScript m_script;
            private readonly Action m_check;

            public Checker(Game game, PadScript script, Action check)
                : base(game)
            {
                m_script = script;
                m_check = check;
            }

            public override void Update(GameTime gameTime)
            {
                if (!m_script.Finished)
                    return;
                try
                {
                    m_check();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Environment.Exit(1);
                }
                Game.Exit();
            }
        }

        /// <summary>The game process: runs one test method, whose Play call then runs the game here.</summary>
        public static int Main(string[] args)
        {
            s_inGameProcess = true;
            Type type = Type.GetType(args[0]);
            type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
            return 0;
        }
    }
}
