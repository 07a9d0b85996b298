/*
 * Maps a numeric player slot onto one of three input sources: an Xbox 360 controller slot, a
 * PC-forwarded controller, or one of four keyboard layouts. It then answers queries for
 * directions, face buttons, toggles, back and start. The constructor fixes the type and the
 * per-type index once. Each getter then switches on that type, and either reads GamePad state for
 * the indexed PlayerIndex or calls a private keyboard helper that picks keys by index. PC
 * controllers match no case in any getter and return zero, false or None. Only the toggle helper
 * keeps state between calls, so it expects one call per frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Piratfisk
{
  /// <summary>
  /// Use this class in order to get access to the gamepads of the users
  /// </summary>
  public class Gamepad
  {
    // Related to all gamepads of the same type
    public enum GamepadType
    {
      Keyboard = 0, // One of the keyboards of the player (keyboard but not left or right arrow key)
      Xbox, // A xbox360-gamepad
      PC // A PC-forwarded xbox360-gamepad
    }

    /// <summary>
    /// Possible button configurations for a toggle-left/right-gesture
    /// </summary>
    public enum ToggleType
    {
      None = 0,
      Right,
      Left
    }

    /// <summary>
    /// Shared by all instances; it sets where the PC range ends and the keyboard range begins in
    /// the ID mapping done by the constructor.
    /// </summary>
    private static int mNumPCGamepads = 0; // Number of PC-forwarded xbox360-gamepads

    private GamepadType mGamepadType; // Type of gamepad
    /// <summary>
    /// For Xbox this is cast straight to PlayerIndex, so 0..3 means One..Four; for keyboards it
    /// selects the key layout in the private helpers.
    /// </summary>
    private int mGamepadIndex; // Index corresponding to the number of the gamepad of the same type

    /// <summary>
    /// Holds the keyboard snapshot from this instance's previous GetKeyboardToggle call, compared
    /// with the current one to tell a fresh press from a held key.
    /// </summary>
    private KeyboardState m_oldKeyState; // Used to detect "click"-keyboard events

    /// <param name="pGamepadID">
    /// Used to determine the gamepad type
    /// Xbox360 Gamepads 0..3, followed by the PC Gamepads, followed by the keyboards
    /// </param>
    public Gamepad(int pGamepadID)
    {
      // Determine the number of xbox gamepads

      int numXboxPhysical = 0;

      // Check whether the gamepad 0 is plugged in
      GamePadState tPadState = GamePad.GetState(PlayerIndex.One);
      if (tPadState.IsConnected == true)
        numXboxPhysical++;

      // Check whether the gamepad 1 is plugged in
      tPadState = GamePad.GetState(PlayerIndex.Two);
      if (tPadState.IsConnected == true)
        numXboxPhysical++;

      // Check whether the gamepad 2 is plugged in
      tPadState = GamePad.GetState(PlayerIndex.Three);
      if (tPadState.IsConnected == true)
        numXboxPhysical++;

      // Check whether the gamepad 3 is plugged in
      tPadState = GamePad.GetState(PlayerIndex.Four);
      if (tPadState.IsConnected == true)
        numXboxPhysical++;

      // Always use four gamepad slots
      int numXbox = 4;
      
      // Example with mNumPCGamepads at 0: IDs 0..3 become Xbox indices 0..3, ID 4 becomes keyboard
      // 0 and ID 7 keyboard 3. With 2 PC gamepads, IDs 4 and 5 become PC 0 and 1, and keyboards
      // start at ID 6.
      if (pGamepadID < numXbox)
      {
        mGamepadType = GamepadType.Xbox;
        mGamepadIndex = pGamepadID;
      }
      else if (pGamepadID < numXbox + mNumPCGamepads)
      {
        mGamepadType = GamepadType.PC;
        mGamepadIndex = pGamepadID - numXbox;
      }
      else
      {
        mGamepadType = GamepadType.Keyboard;
        mGamepadIndex = pGamepadID - numXbox - mNumPCGamepads;
      }
    }

    /// <summary>
    /// Returns whether the gamepad is connected
    /// Always returns true for PC and keyboard
    /// </summary>
    public bool IsConnected
    {
      get
      {
        switch (mGamepadType)
        {
          case GamepadType.Xbox:
            // Queried live on every read, so unplugging a controller changes the answer at once.
            return GamePad.GetState((PlayerIndex)mGamepadIndex).IsConnected;
          default: // Always true for keyboard and PCs
            return true;
        }
      }
    }

    public GamepadType Type
    {
      get { return mGamepadType; }
    }
    #region Get Methods

    /// <summary>
    /// Returns the toggle-type of the gamepad
    /// </summary>
    /// <returns>The type of toggling the player just have done</returns>
    public ToggleType GetToggle()
    {
      // Starts at None so PC controllers, and keyboards or Xbox pads with nothing pressed, report
      // no toggle.
      ToggleType result = ToggleType.None;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          result = GetKeyboardToggle();
          break;

        case GamepadType.Xbox:
          // The left trigger is checked first, so holding both triggers reports Left.
          if (GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.LeftTrigger))
          {
            result = ToggleType.Left;
          }
          else
            if (GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.RightTrigger))
          {
            result = ToggleType.Right;
            break;
          }
          break;
      }

      return result;
    }

    public float GetUp()
    {
      // Stays zero for PC, and for a keyboard whose up key is released.
      float result = 0f;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          if (GetKeyboardUp() == true)
            result = -1f;
          break;

        case GamepadType.Xbox:
          // XNA thumbstick Y is positive when pushed up, so negating it gives a negative value for
          // up like the keyboard. Full up gives -0.5 against the keyboard's -1.
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).ThumbSticks.Left.Y * -0.5f;
          break;
      }
      return result;
    }

    public float GetDown()
    {
      float result = 0f;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          if (GetKeyboardDown() == true)
            result = 1f;
          break;

        case GamepadType.Xbox:
          // Uses the same expression as GetUp, so a full push down gives +0.5 and a push up gives
          // a negative value here as well.
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).ThumbSticks.Left.Y * -0.5f;
          break;
      }
      return result;
    }

    public float GetRight()
    {
      float result = 0f;

      switch (mGamepadType)
      {
        case GamepadType.Keyboard:
          if (GetKeyboardRight() == true)
            result = 1f;
          break;

        case GamepadType.Xbox:
          // Full right gives 0.5 and full left gives -0.5, the same value GetLeft returns for the
          // stick.
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).ThumbSticks.Left.X * 0.5f;
          break;
      }
      return result;
    }

    public float GetLeft()
    {
      float result = 0f;

      switch (mGamepadType)
      {
        case GamepadType.Keyboard:
          if (GetKeyboardLeft() == true)
            result = -1f;
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).ThumbSticks.Left.X * 0.5f;
          break;
      }
      return result;
    }

    public bool GetAButton()
    {
      bool result = false;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          // Keyboard fire is a plain key-down test, so it stays true for every frame the key is
          // held, unlike the toggle.
          result = GetKeyboardFire();
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.A);
          break;
      }
      return result;
    }

    public bool GetBButton()
    {
      bool result = false;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          result = GetKeyboardCancel();
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.B);
          break;
      }
      return result;
    }

    public bool GetXButton()
    {
      bool result = false;

      switch (mGamepadType)
      {
        // Keyboards have no X mapping and always report false.
        case GamepadType.Keyboard:
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.X);
          break;

      }
      return result;
    }

    public bool GetYButton()
    {
      bool result = false;

      switch (mGamepadType)
      {

        case GamepadType.Keyboard:
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.Y);
          break;
      }
      return result;
    }

    public bool GetBack()
    {
      bool result = false;

      switch (mGamepadType)
      {

        // Only keyboard layout 0 has an Escape binding; the other layouts always return false.
        case GamepadType.Keyboard:
          result = GetKeyboardEscape();
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.Back);
          break;
      }
      return result;
    }

    public bool GetStart()
    {
      bool result = false;

      switch (mGamepadType)
      {
        case GamepadType.Keyboard:
          result = GetKeyboardStart();
          break;

        case GamepadType.Xbox:
          result = GamePad.GetState((PlayerIndex)mGamepadIndex).IsButtonDown(Buttons.Start);
          break;
      }
      return result;
    }
    #endregion

    #region Private get-methods

    /// <summary>
    /// A keyboard client toggles using RightControl, LeftControl, B or NumPad1
    /// (players 1 to 4); a new press toggles right, holding the key toggles left
    /// </summary>
    /// <returns></returns>
    private ToggleType GetKeyboardToggle()
    {
      // Example for layout 0: the first frame RightControl is down gives Right, each later frame
      // it stays down gives Left, and releasing gives None. The previous state is stored on every
      // call, pressed or not, so a release is seen and the next press reads as fresh.
      ToggleType result = ToggleType.None;
      KeyboardState keyState = Keyboard.GetState();

      if (mGamepadIndex == 0)
      {
        if (keyState.IsKeyDown(Keys.RightControl))
        {
          if (m_oldKeyState.IsKeyDown(Keys.RightControl) == false)
          {
            result = ToggleType.Right;
          }
          else
          {
            result = ToggleType.Left;
          }
        }
        m_oldKeyState = keyState;
      }
      else
      {
        if (mGamepadIndex == 1)
        {
          if (keyState.IsKeyDown(Keys.LeftControl))
          {
            if (m_oldKeyState.IsKeyDown(Keys.LeftControl) == false)
            {
              result = ToggleType.Right;
            }
            else
            {
              result = ToggleType.Left;
            }
          }
          m_oldKeyState = keyState;
        }
        else
        {
          if (mGamepadIndex == 2)
          {
            if (keyState.IsKeyDown(Keys.B))
            {
              if (m_oldKeyState.IsKeyDown(Keys.B) == false)
              {
                result = ToggleType.Right;
              }
              else
              {
                result = ToggleType.Left;
              }
            }
            m_oldKeyState = keyState;
          }
          else
          {
            // Every index other than 0, 1 and 2 lands here and uses NumPad1.
            if (keyState.IsKeyDown(Keys.NumPad1))
            {
              if (m_oldKeyState.IsKeyDown(Keys.NumPad1) == false)
              {
                result = ToggleType.Right;
              }
              else
              {
                result = ToggleType.Left;
              }
            }
            m_oldKeyState = keyState;
          }
        }
      }
      return result;
    }

    private bool GetKeyboardUp()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Up);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.W);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.I);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad8);

      return result;
    }

    private bool GetKeyboardDown()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Down);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.S);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.K);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad5);

      return result;
    }

    private bool GetKeyboardRight()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Right);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.D);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.L);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad6);

      return result;
    }

    private bool GetKeyboardLeft()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Left);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.A);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.J);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad4);

      return result;
    }

    private bool GetKeyboardFire()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.RightShift);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.LeftShift);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.Space);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad0);

      return result;
    }

    private bool GetKeyboardCancel()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      // These are the same keys the toggle helper reads, so a keyboard cancel press also registers
      // as a toggle.
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.RightControl);

      if (mGamepadIndex == 1)
        result = keyState.IsKeyDown(Keys.LeftControl);

      if (mGamepadIndex == 2)
        result = keyState.IsKeyDown(Keys.B);

      if (mGamepadIndex == 3)
        result = keyState.IsKeyDown(Keys.NumPad1);

      return result;
    }

    private bool GetKeyboardEscape()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Escape);

      return result;
    }

    private bool GetKeyboardStart()
    {
      bool result = false;

      KeyboardState keyState = Keyboard.GetState();
      // Only layout 0 has Enter bound; the other layouts always return false.
      if (mGamepadIndex == 0)
        result = keyState.IsKeyDown(Keys.Enter);

      return result;
    }
    #endregion
  }
}
