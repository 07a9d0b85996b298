using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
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
        /// <summary>
        /// Counts Play calls per test method. A call's number picks which game process runs it.
        /// </summary>
        private static readonly Dictionary<string, int> s_plays = new Dictionary<string, int>();
        private static int s_playToRun;
        private static bool s_played;

        /// <summary>Skips the splash screens to the main menu.</summary>
        public const string ToMainMenu = "1 A\nwait 0.7\n1 A\nwait 0.7\n";

        /// <summary>
        /// Plays the script on the pads, then runs check in the game's update and ends the game; with
        /// gameEnds, the game must end by itself first and check runs after it. everyFrame runs in
        /// every update of the game.
        /// </summary>
        public static void Play(object test, int pads, string script, Action check, bool gameEnds = false, Action everyFrame = null,
            [CallerMemberName] string method = null)
        {
            int play;
            s_plays.TryGetValue(method, out play);
            s_plays[method] = play + 1;
            if (s_inGameProcess)
            {
                // one game a process: the test's other Play calls have processes of their own
                if (play == s_playToRun)
                {
                    RunGame(pads, script, check, gameEnds, everyFrame);
                    s_played = true;
                }
                return;
            }
            // Starts this test assembly again. Main below takes the test type, the method and the
            // call number.
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(Assembly.GetExecutingAssembly().Location);
            start.ArgumentList.Add(test.GetType().FullName);
            start.ArgumentList.Add(method);
            start.ArgumentList.Add(play.ToString());
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Both streams are read while waiting, so a child that fills a pipe buffer can't
                // stall until the timeout.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                // The limit is three minutes. A longer run is killed and fails with whatever it
                // printed.
                bool exited = process.WaitForExit(180000);
                if (!exited)
                    process.Kill();
                Assert.True(exited && process.ExitCode == 0, "The game run failed:\n" + output.Result + errors.Result);
            }
        }

        private static void RunGame(int pads, string script, Action check, bool gameEnds, Action everyFrame)
        {
            Checker checker;
            using (PiratefishGame game = new PiratefishGame())
            {
                PadScript padScript = new PadScript(game, pads, new StringReader(script));
                game.Components.Add(padScript);
                checker = new Checker(game, padScript, gameEnds ? null : check, everyFrame);
                game.Components.Add(checker);
                // Polled from a background thread every 200 ms. Exit code 2 ends the process even
                // while the game loop is running.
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
            // With gameEnds the Checker gets no check, so Checked must stay false. Otherwise,
            // false means the game stopped before the script finished.
            Assert.True(gameEnds == !checker.Checked, gameEnds ? "The game did not end by itself." : "The game ended before the script was played.");
            if (gameEnds)
                check();
        }

        /// <summary>Once the script has been played, runs the check and ends the game.</summary>
        private class Checker : GameComponent
        {
            private readonly PadScript m_script;
            private readonly Action m_check;
            private readonly Action m_everyFrame;

            public bool Checked { get; private set; }

            public Checker(Game game, PadScript script, Action check, Action everyFrame)
                : base(game)
            {
                m_script = script;
                m_check = check;
                m_everyFrame = everyFrame;
            }

            public override void Update(GameTime gameTime)
            {
                // Runs before the Finished test, so it also runs in the update that does the
                // check.
                if (m_everyFrame != null)
                    m_everyFrame();
                if (!m_script.Finished || m_check == null)
                    return;
                Checked = true;
                try
                {
                    m_check();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    // Ends the process at once with code 1. The exception text on standard error
                    // reaches Play's assertion.
                    Environment.Exit(1);
                }
                Game.Exit();
            }
        }

        /// <summary>A private field of one of the game's objects.</summary>
        public static T Field<T>(object owner, string name)
        {
            // A wrong name makes GetField give null, so this throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>A private static field of one of the game's classes.</summary>
        public static T StaticField<T>(Type owner, string name)
        {
            return (T)owner.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>The game process: runs one test method, whose Play call then runs the game here.</summary>
        public static int Main(string[] args)
        {
            s_inGameProcess = true;
            s_playToRun = int.Parse(args[2]);
            // A name without an assembly resolves only to types in this assembly or the core
            // library, which covers the test classes.
            Type type = Type.GetType(args[0]);
            try
            {
                // Needs a public parameterless constructor and a public method of that name.
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
                return 1;
            }
            // 3 means no Play call in the method had the requested number.
            return s_played ? 0 : 3;
        }
    }
}
