/*
 * Holds a reference to an Input System action asset, nothing else.
 */
using UnityEngine.InputSystem;

public class MainInputActions
{
    public InputActionAsset asset;
}
