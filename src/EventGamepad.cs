/*
 * Turns polled Gamepad readings into events. Each EventGamepad owns one controller index from 0 to
 * 3 and is kept as a per-index singleton in a static array. Update, or UpdateGamepads for every
 * created pad, polls a fresh GamepadState and compares it with the previous one. It then raises
 * StickMove, then Toggle, then one ButtonPress, ButtonRelease or Disconnected event per changed
 * button. Stick directions also become virtual Left/Right/Up/Down buttons once they pass a
 * threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Piratfisk
{
    /// <summary>
    /// The one-argument constructor is used for stick and toggle events, so their ButtonInfo reads
    /// None for both action and button.
    /// </summary>
    public class InputEventArgs : EventArgs
    {
        public GamepadState State;
        public readonly ButtonEventInfo ButtonInfo; // applicable if action not stick movement or toggle type specified

        public InputEventArgs(GamepadState state)
        {
            this.State = state;
            ButtonInfo = new ButtonEventInfo();
            ButtonInfo.Action = ButtonAction.None;
            ButtonInfo.Button = ButtonType.None;
        }

        public InputEventArgs(GamepadState state, ButtonEventInfo buttonInfo)
        {
            this.State = state;
            this.ButtonInfo = buttonInfo;
        }

    }

    /// <summary>
    /// GetState's thresholds treat Up and Left as negative when pushed and Down and Right as
    /// positive.
    /// </summary>
    public struct StickState
    {
        public Single Up;
        public Single Down;
        public Single Left;
        public Single Right;

        /// <summary>
        /// Summing each opposite pair gives a signed axis. For example, Left -0.6 with Right 0
        /// yields X = -0.6, and Y grows as the stick is pushed down.
        /// </summary>
        public Vector2 ToVector2()
        {
            return new Vector2(this.Right + this.Left,
                               this.Down + this.Up);
        }

        public override bool Equals(object obj)
        {
            if (obj is StickState)
                return this.Equals((StickState)obj);

            return false;

        }

        /// <summary>
        /// Compares all four directions exactly as floats, so any change, however small, counts as
        /// stick movement in Update.
        /// </summary>
        public bool Equals(StickState obj)
        {
            if (this.Up != obj.Up) return false;
            if (this.Down != obj.Down) return false;
            if (this.Left != obj.Left) return false;
            if (this.Right != obj.Right) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class EventGamepad
    {
        /// <summary>
        /// GetState halves this value, so the default 0.5 turns a direction into a button press at
        /// 0.25 deflection.
        /// </summary>
        public static float StickButtonThreshold = .5f;

        /// <summary>
        /// One slot per controller index. A filled slot means that index already has its
        /// EventGamepad.
        /// </summary>
        private static EventGamepad[] mCached = new EventGamepad[4];

        /// <summary>
        /// The constructor is private, so instances come only through FromGamepadID. Field
        /// initializers run before this body, so _emptyDelegate already exists when RemoveAllEvents
        /// fills the events. The old and new states both start from the first poll, so the first
        /// Update reports only changes made after creation.
        /// </summary>
        private EventGamepad(int pGamepadID)
        {
            if ((mCached[pGamepadID]) != null)
                throw new ArgumentException("Gamepad already intialized!");
            mCached[pGamepadID] = this;
            RemoveAllEvents();
            this.mGamepad = new Gamepad(pGamepadID);
            this.mGamepadID = pGamepadID;
            this.mOldState = this.GetState();
            this.mNewState = this.GetState();
        }

        public GamepadState State
        {
            get { return this.mNewState; }
        }

        /// <summary>
        /// Validates the index, then returns the cached instance or creates a new one. Repeated
        /// calls with the same index share one object and its handlers.
        /// </summary>
        public static EventGamepad FromGamepadID(int pGamepadID)
        {
            ThrowIfOutOfRange(pGamepadID);
            if (mCached[pGamepadID] == null)
                return new EventGamepad(pGamepadID);
            else
                return mCached[pGamepadID];
        }

        //vars
        private int mGamepadID;
        private Gamepad mGamepad;
        private GamepadState mOldState;
        private GamepadState mNewState;


        //events
        private InputEvent Toggle_;
        /// <summary>
        /// Handlers are combined onto the backing field after the no-op delegate. Removing every
        /// handler therefore leaves the no-op in place.
        /// </summary>
        public event InputEvent Toggle
        {
            add { Toggle_ += value; }
            remove { Toggle_ -= value; }
        }

        private InputEvent ButtonPress_;
        public event InputEvent ButtonPress
        {
            add { ButtonPress_ += value; }
            remove { ButtonPress_ -= value; }
        }

        private InputEvent ButtonRelease_;
        public event InputEvent ButtonRelease
        {
            add { ButtonRelease_ += value; }
            remove { ButtonRelease_ -= value; }
        }

        private InputEvent StickMove_;
        public event InputEvent StickMove
        {
            add { StickMove_ += value; }
            remove { StickMove_ -= value; }
        }

        private InputEvent Disconnected_;
        public event InputEvent Disconnected
        {
            add { Disconnected_ += value; }
            remove { Disconnected_ -= value; }
        }

        //used to maintain invocation lists
        private InputEvent _emptyDelegate = new InputEvent((sender, e) => { return; });

        /// <summary>
        /// Resets every input event to an empty invocation list.
        /// </summary>
        /// <remarks>
        /// _emptyDelegate is used to maintain an empty invocation list of the selected delegate,
        /// so the events can be raised without checking for null.
        /// </remarks>
        public void RemoveAllEvents()
        {
            Toggle_ = _emptyDelegate;
            ButtonPress_ = _emptyDelegate;
            ButtonRelease_ = _emptyDelegate;
            StickMove_ = _emptyDelegate;
            Disconnected_ = _emptyDelegate;
        }

        /// <summary>
        /// Events are raised in a fixed order (stick, toggle, buttons), and mOldState is replaced
        /// only afterwards. During handlers, State already returns the new reading. Changes are
        /// measured between consecutive calls, so call this once per frame.
        /// </summary>
        public void Update()
        {
            this.mNewState = this.GetState();

            List<ButtonEventInfo> buttons = new List<ButtonEventInfo>();
            this.BuildButtons(buttons);


            //PERF:gross object creation. (not that much really, just the button arg obj).
            //This is for code readability, filth.
            bool stickMoved = !(this.mNewState.Stick.Equals(this.mOldState.Stick));
            bool buttonChanged = (buttons.Count > 0);
            bool toggled = !(this.mNewState.ToggleType == this.mOldState.ToggleType);

            if (stickMoved)
                this.RaiseStick(mNewState.Stick);

            if (toggled)
                this.RaiseToggle(this.mNewState.ToggleType);

            if (buttonChanged)
                this.RaiseButtons(buttons);

            this.mOldState = this.mNewState;
        }

        /// <summary>
        /// Updates only pads created through FromGamepadID; empty slots are skipped.
        /// </summary>
        public static void UpdateGamepads()
        {
            foreach (EventGamepad gp in mCached)
            {
                if (gp != null)
                {
                    gp.Update();
                }
            }
        }

        private GamepadState GetState()
        {
            GamepadState gpd = new GamepadState();
            gpd.AButton = mGamepad.GetAButton();
            gpd.BButton = mGamepad.GetBButton();
            gpd.XButton = mGamepad.GetXButton();
            gpd.YButton = mGamepad.GetYButton();
            gpd.StartButton = mGamepad.GetStart();
            gpd.BackButton = mGamepad.GetBack();
            gpd.GamepadType = mGamepad.Type;

            gpd.Stick.Down = mGamepad.GetDown();
            gpd.Stick.Up = mGamepad.GetUp();
            gpd.Stick.Left = mGamepad.GetLeft();
            gpd.Stick.Right = mGamepad.GetRight();

            gpd.ToggleType = mGamepad.GetToggle();

            // With the default 0.5, Left at -0.3 sets LeftButton, but Left at -0.2 does not.
            float stickButtonThreshold = StickButtonThreshold / 2;

            gpd.LeftButton = (gpd.Stick.Left <= -stickButtonThreshold);
            gpd.RightButton = (gpd.Stick.Right >= stickButtonThreshold);

            gpd.UpButton = (gpd.Stick.Up <= -stickButtonThreshold);
            gpd.DownButton = (gpd.Stick.Down >= stickButtonThreshold);


            gpd.GamepadID = this.mGamepadID;


            gpd.IsConnected = this.mGamepad.IsConnected;
            return gpd;

        }

        /// <summary>
        /// Handlers find the new toggle type in the State.ToggleType of the args.
        /// </summary>
        private void RaiseToggle(Gamepad.ToggleType toggleType)
        {
            Toggle_(this, new InputEventArgs(this.mNewState));
        }

        /// <summary>
        /// Handlers read the stick values from State.Stick of the args.
        /// </summary>
        private void RaiseStick(StickState stickState)
        {
            StickMove_(this, new InputEventArgs(this.mNewState));
        }

        /// <summary>
        /// Raises events in the order BuildButtons collected them: A through Down, then the
        /// connection change.
        /// </summary>
        private void RaiseButtons(List<ButtonEventInfo> buttons)
        {
            foreach (ButtonEventInfo button in buttons)
            {
                switch (button.Action)
                {
                    case ButtonAction.Release:
                        ButtonRelease_(this, new InputEventArgs(mNewState, button));
                        break;
                    case ButtonAction.Press:
                        ButtonPress_(this, new InputEventArgs(mNewState, button));
                        break;
                    case ButtonAction.ControllerDisconnected:
                        Disconnected_(this, new InputEventArgs(mNewState, button));
                        break;
                    default:
                        throw new InvalidOperationException("Unknown button action!");
                }


            }
        }

        //Build ButtonEventInfo from the given fields
        private static void BuildButtonEventInfo(bool newState, bool oldState, ButtonType buttonType, List<ButtonEventInfo> list)
        {
            // Adds an entry only when the value changed. A value that is now true means Press, and
            // one that is now false means Release.
            if (newState != oldState)
            {
                ButtonEventInfo btn = new ButtonEventInfo();
                btn.Button = buttonType;
                btn.Action = newState == true ? ButtonAction.Press : ButtonAction.Release;

                // The connection flag overrides that choice: both losing and regaining the
                // controller report ControllerDisconnected, so handlers tell the two apart by
                // State.IsConnected.
                if (buttonType == ButtonType.ControllerDisconnected)
                {
                    btn.Action = ButtonAction.ControllerDisconnected;
                }

                list.Add(btn);
            }
        }

        private void BuildButtons(List<ButtonEventInfo> buttons)
        {
            BuildButtonEventInfo(this.mNewState.AButton, this.mOldState.AButton, ButtonType.A, buttons);
            BuildButtonEventInfo(this.mNewState.BButton, this.mOldState.BButton, ButtonType.B, buttons);
            BuildButtonEventInfo(this.mNewState.XButton, this.mOldState.XButton, ButtonType.X, buttons);
            BuildButtonEventInfo(this.mNewState.YButton, this.mOldState.YButton, ButtonType.Y, buttons);
            BuildButtonEventInfo(this.mNewState.StartButton, this.mOldState.StartButton, ButtonType.Start, buttons);
            BuildButtonEventInfo(this.mNewState.BackButton, this.mOldState.BackButton, ButtonType.Back, buttons);
            BuildButtonEventInfo(this.mNewState.LeftButton, this.mOldState.LeftButton, ButtonType.Left, buttons);
            BuildButtonEventInfo(this.mNewState.RightButton, this.mOldState.RightButton, ButtonType.Right, buttons);
            BuildButtonEventInfo(this.mNewState.UpButton, this.mOldState.UpButton, ButtonType.Up, buttons);
            BuildButtonEventInfo(this.mNewState.DownButton, this.mOldState.DownButton, ButtonType.Down, buttons);
            BuildButtonEventInfo(this.mNewState.IsConnected, this.mOldState.IsConnected, ButtonType.ControllerDisconnected, buttons);
        }

        /// <summary>
        /// The range 0 to 3 matches the four slots of mCached.
        /// </summary>
        private static void ThrowIfOutOfRange(int pGamepadID)
        {
            if (pGamepadID < 0 || pGamepadID > 3)
                throw new ArgumentOutOfRangeException("pGamepadID", "Invalid range for gamepad identifer. Expected 0-3.");
        }
    }
}
