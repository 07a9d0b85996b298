// Stand-in for Xbox 360 controllers (a device; these machines have none): attaches SDL virtual game
// controllers to the running game and plays input lines on them, inside the game's own update.
// Lines, each started when the one before it has finished:
//   <pad> <control> [seconds]       hold A, B, X, Y, Start, Back, LB, RB, LT, RT, or Up, Down, Left, Right
//                                   (the left stick fully over) on pad 1-4, then let go (default: a short press)
//   <pad> stick <x> <y> [seconds]   hold the left stick at x, y (-1..1, y up)
//   <pad> unplug | <pad> plug       detach or re-attach the pad
//   wait <seconds>
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Piratfisk.Pads
{
    public class PadScript : DrawableGameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_NumJoysticks();
        [DllImport(Sdl)] static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        // SDL game controller buttons and axes
        static readonly string[] Buttons = { "A", "B", "X", "Y", "Back", "Guide", "Start", "LS", "RS", "LB", "RB" };
        const int LeftX = 0, LeftY = 1, LeftTrigger = 4, RightTrigger = 5;
        const float ReleaseTime = 0.1f;

        private readonly IntPtr[] m_pads;
        private readonly ConcurrentQueue<string> m_lines = new ConcurrentQueue<string>();
        private bool m_endOfInput;
        private Action m_release;
        private float m_holdLeft, m_waitLeft;
        // SDL hands pad changes to the game once a frame, and a slow frame runs several updates:
        // a change stays at least until the next frame has been drawn
        private int m_frame, m_changedFrame;

        /// <summary>True once every line has been played.</summary>
        public bool Finished { get; private set; }

        public PadScript(Game game, int pads, TextReader input)
            : base(game)
        {
            m_pads = new IntPtr[pads];
            for (int i = 0; i < pads; i++)
                Plug(i);
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    m_lines.Enqueue(line);
                m_endOfInput = true;
            });
            reader.IsBackground = true;
            reader.Start();
        }

        private void Plug(int pad)
        {
            int index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            m_pads[pad] = SDL_JoystickOpen(index);
        }

        private void Unplug(int pad)
        {
            int id = SDL_JoystickInstanceID(m_pads[pad]);
            SDL_JoystickClose(m_pads[pad]);
            for (int i = 0; i < SDL_NumJoysticks(); i++)
                if (SDL_JoystickGetDeviceInstanceID(i) == id)
                    SDL_JoystickDetachVirtual(i);
            m_pads[pad] = IntPtr.Zero;
        }

        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_release != null)
            {
                m_holdLeft -= deltaTime;
                if (m_holdLeft > 0 || m_frame <= m_changedFrame)
                    return;
                m_release();
                m_release = null;
                m_changedFrame = m_frame;
                m_waitLeft = ReleaseTime;
            }
            m_waitLeft -= deltaTime;
            if (m_waitLeft > 0 || m_frame <= m_changedFrame)
                return;
            string line;
            while (m_lines.TryDequeue(out line))
            {
                if (Play(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)))
                    return;
            }
            Finished = m_endOfInput && m_lines.IsEmpty;
        }

        public override void Draw(GameTime gameTime)
        {
            m_frame++;
        }

        // Starts one line; false when it took no time.
        private bool Play(string[] words)
        {
            if (words.Length == 0)
                return false;
            m_changedFrame = m_frame;
            if (words[0] == "wait")
            {
                m_waitLeft = Number(words[1]);
                return true;
            }
            int pad = int.Parse(words[0]) - 1;
            string control = words[1];
            if (control == "unplug" || control == "plug")
            {
                if (control == "unplug")
                    Unplug(pad);
                else
                    Plug(pad);
                m_waitLeft = ReleaseTime;
                return true;
            }
            IntPtr joystick = m_pads[pad];
            int seconds = control == "stick" ? 4 : 2;
            m_holdLeft = words.Length > seconds ? Number(words[seconds]) : ReleaseTime;
            int button = Array.IndexOf(Buttons, control);
            if (button >= 0)
            {
                SDL_JoystickSetVirtualButton(joystick, button, 1);
                m_release = () => SDL_JoystickSetVirtualButton(joystick, button, 0);
                return true;
            }
            // Up, Down, Left and Right move the left stick, not a D-pad. The virtual pad has no
            // hat and the script names no D-pad button, while an Xbox 360 pad has a D-pad.
            int axisX = LeftX, axisY = LeftY;
            float x = 0, y = 0;
            switch (control)
            {
                case "stick": x = Number(words[2]); y = Number(words[3]); break;
                case "Up": y = 1; break;
                case "Down": y = -1; break;
                case "Left": x = -1; break;
                case "Right": x = 1; break;
                case "LT": axisX = LeftTrigger; x = 1; break;
                case "RT": axisX = RightTrigger; x = 1; break;
                default: throw new ArgumentException("Unknown control '" + control + "'");
            }
            SDL_JoystickSetVirtualAxis(joystick, axisX, (short)(x * short.MaxValue));
            if (axisX == LeftX)
                SDL_JoystickSetVirtualAxis(joystick, axisY, (short)(-y * short.MaxValue));
            m_release = () =>
            {
                // a trigger rests at the bottom of its range, a stick in the middle
                SDL_JoystickSetVirtualAxis(joystick, axisX, axisX == LeftX ? (short)0 : short.MinValue);
                if (axisX == LeftX)
                    SDL_JoystickSetVirtualAxis(joystick, axisY, 0);
            };
            return true;
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
