/*
 * Declares types shared across the game: a delegate for collisions between two objects, interfaces
 * for collision responses and island behaviour, and the gamepad input types: button actions,
 * button identifiers, a button event pair and a per-pad snapshot of buttons, stick and connection
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Piratfisk.States;
using Piratfisk.Pickups;

namespace Piratfisk
{
    delegate void CollisionEvent(CollisionObject collided, CollisionObject collidedWith);

    /// <summary>
    /// IslandTrigger implements this by reacting only to the first CollisionWith and to a
    /// NoCollisionWith for objects it has recorded, so repeated calls are tolerated.
    /// </summary>
    interface ICollisionResponse
    {
        void CollisionWith(CollisionObject collisionObject);
        void NoCollisionWith(CollisionObject collisionObject);
    }

    /// <summary>
    /// IslandTrigger passes its strategy to OnTrigger handlers on entry, and passes null in its
    /// place on exit.
    /// </summary>
    interface IslandStrategy
    {
        Vector2 Position { get; }
        void DoAction(Ship ship);
        void InArea(Ship ship, float deltaTime);
    }

    public enum ButtonAction
    {
        None,
        Release,
        Press,
        ControllerDisconnected,
    }

    public enum ButtonType
    {
        /// <summary>
        /// Values are explicit, from 0 to 15. ControllerDisconnected also appears in ButtonAction,
        /// so a disconnect can be carried by either field.
        /// </summary>
        None = 0,
        A = 1,
        B = 2,
        X = 3,
        Y = 4,
        Start = 5,
        Back = 6,
        Up = 7,
        Left = 8,
        Right = 9,
        Down = 10,
        LB = 11,
        RB = 12,
        LT = 13,
        RT = 14,
        ControllerDisconnected = 15,
    }

    public struct ButtonEventInfo
    {
        public ButtonType Button;
        public ButtonAction Action;
    }

    public struct GamepadState
    {
        public bool BButton;
        public bool AButton;
        public bool XButton;
        public bool YButton;
        public bool BackButton;
        public bool StartButton;
        public bool LeftButton;
        public bool RightButton;
        public bool UpButton;
        public bool DownButton;
        public bool IsConnected;
        public StickState Stick;
        public int GamepadID;
        public Gamepad.ToggleType ToggleType;
        public Gamepad.GamepadType GamepadType;
    }

    public delegate void InputEvent(object sender, InputEventArgs e);
}
