/*
 * Two-value enum that tells mouse input apart from gamepad input.
 */
namespace Agents.UI.ScreenHelpers
{
    public enum InputScheme
    {
        Mouse,
        Gamepad
    }
}
