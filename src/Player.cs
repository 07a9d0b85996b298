/*
 * Turns one gamepad's or the keyboard's input each frame into commands on a single ship: movement,
 * firing, and an action triggered by toggles.
 */
using System;
using Microsoft.Xna.Framework;

namespace Piratfisk
{
    class Player : GameObject
    {
		#region Variables
		public Ship Ship { get { return mShip; } }

		Ship mShip;
        Gamepad mController;
		float mTimeSinceToggle;
		Gamepad.ToggleType mLastToggle;

		#region Constructor
		public Player(Ship pPlayerShip, int pGamepadID)
        {
            mShip = pPlayerShip;
            mController = new Gamepad(pGamepadID);
        }
		#endregion
		#endregion
		#region Methods
		void HandleInput()
        {
            float vertical = mController.GetUp() + mController.GetDown();
            float horizontal = mController.GetRight() + mController.GetLeft();
			Vector2 input = new Vector2(horizontal, vertical);
			float range;

			if(mController.Type == Gamepad.GamepadType.Keyboard)
			{
				range = 1.0f;
			}
			else
			{
				// Sticks steer with their deflection capped at 1, e.g. (0.3, 0.4) gives 0.5 and
				// (0.6, 0.8) gives 1, while keys always give full range; the direction itself is
				// normalised separately.
				range = Math.Min(input.Length(), 1.0f);
			}

            if(input != Vector2.Zero) 
			{
				input.Normalize();
				mShip.Move(input, range);
			}

            if (mController.GetAButton())
            {
				mShip.Fire();
            }

			Gamepad.ToggleType newToggle = mController.GetToggle();
			if(newToggle != Gamepad.ToggleType.None)
			{
				mTimeSinceToggle = 0;
				// The action fires on the first toggle or when the toggle switches side; repeating
				// the same side does nothing until 0.5 s pass with no toggle and Update clears
				// mLastToggle.
				if (mLastToggle == Gamepad.ToggleType.None || mLastToggle == Gamepad.ToggleType.Left && newToggle == Gamepad.ToggleType.Right  || mLastToggle == Gamepad.ToggleType.Right && newToggle == Gamepad.ToggleType.Left )
				{
					mLastToggle = newToggle;
					mShip.DoAction();
				}
			} 
        }
		#endregion
		#region Update

		public override void Update(float deltaTime)
        {
            HandleInput();
			mTimeSinceToggle += deltaTime;
			if (mTimeSinceToggle > 0.5f && mLastToggle != Gamepad.ToggleType.None)
			{
				mLastToggle = Gamepad.ToggleType.None;
			}
        }
		#endregion
	}
}
