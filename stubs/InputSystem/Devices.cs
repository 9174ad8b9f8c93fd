// Stand-in for the Unity Input System's devices: a keyboard and a mouse whose keys, buttons and position hold what code sets (nothing pressed by default; a key pressed between frames was pressed in the next one); no gamepad unless code makes one current; a reset of the engine puts fresh devices back.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        static InputDevice() => Engine.Resetting += () =>
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = null;
        };

        public InputDevice() => displayName = GetType().Name;

        public string displayName { get; set; }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; set; } = new Keyboard();

        public ButtonControl shiftKey { get; } = new ButtonControl();
        public ButtonControl ctrlKey { get; } = new ButtonControl();
        public ButtonControl spaceKey { get; } = new ButtonControl();
        public ButtonControl qKey { get; } = new ButtonControl();
        public ButtonControl aKey { get; } = new ButtonControl();
    }

    public class Pointer : InputDevice
    {
        public static Pointer current => Mouse.current;

        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; }
        public static IReadOnlyList<Gamepad> all => current == null ? Array.Empty<Gamepad>() : new[] { current };
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool _isPressed;
        private int _pressedFrame = -1;

        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;

        public bool isPressed
        {
            get => _isPressed;
            set
            {
                if (value && !_isPressed) _pressedFrame = Time.frameCount + 1;
                _isPressed = value;
            }
        }
    }

    public class Vector2Control
    {
        public Vector2 value { get; set; }

        public Vector2 ReadValue() => value;
    }
}
