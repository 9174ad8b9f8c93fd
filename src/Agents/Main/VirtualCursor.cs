/*
 * Draws a software cursor as a UI image on a canvas and moves it with the mouse each frame.
 * InitCursor builds the image object under the given canvas, replacing any earlier one, and
 * applies a style's sprite and pivot. SetCursorMode stores visibility and follow flags, which are
 * reapplied when the cursor is rebuilt, and sets the system cursor's lock state. Update moves the
 * image only while following is on and the mouse has moved since the previous frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.Main
{
    public class VirtualCursor : MonoBehaviour
    {
        private RectTransform _cursor;
        private Image _image;
        private bool _visible = true;
        private bool _followMouse = true;
        private Vector2 _lastMousePosition;

        public void InitCursor(Canvas canvas, MainControl.CursorStyle style)
        {
            DestroyCurrentCursor();
            var cursorObject = new GameObject("VirtualCursor", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            // With raycasts off, the cursor image does not catch pointer events aimed at UI
            // beneath it.
            cursorObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
            _cursor = (RectTransform)cursorObject.transform;
            _cursor.SetParent(canvas.transform, false);
            _image = cursorObject.GetComponent<Image>();
            ChangeCursor(style);
            cursorObject.SetActive(_visible);
        }

        public void DestroyCurrentCursor()
        {
            if (_cursor != null) Destroy(_cursor.gameObject);
            _cursor = null;
            _image = null;
        }

        public void ChangeCursor(MainControl.CursorStyle style)
        {
            // Does nothing before InitCursor or after DestroyCurrentCursor, because no image
            // exists then.
            if (_image == null) return;
            _image.sprite = style.image;
            _cursor.pivot = style.pivot;
        }

        public void SetCursorMode(bool visible = true, bool followMouse = true, bool unlocked = true)
        {
            _visible = visible;
            _followMouse = followMouse;
            Cursor.lockState = unlocked ? CursorLockMode.None : CursorLockMode.Locked;
            if (_cursor != null) _cursor.gameObject.SetActive(visible);
        }

        public void SetCursorPosition(Vector2 position)
        {
            if (_cursor != null) _cursor.position = position;
        }

        private void Update()
        {
            var mousePosition = Mouse.current.position.ReadValue();
            if (_followMouse && mousePosition != _lastMousePosition) SetCursorPosition(mousePosition);
            // Recorded even while following is off, so turning following back on waits for the
            // next mouse move instead of jumping at once.
            _lastMousePosition = mousePosition;
        }
    }
}
