// Stand-in for the Unity Input System's PlayerInput and UI input module: the player's action asset, control scheme and current action map; switching the scheme raises onControlsChanged; the UI input module sends UI/Submit to the selected object, moves the selection on UI/Navigate and sends pointer enter, exit, down and click to the graphic (or 2D collider) under the mouse.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultControlScheme;
        public string defaultActionMap;
        private string _currentControlScheme;
        private InputActionMap _currentActionMap;

        public event Action<PlayerInput> onControlsChanged;

        public string currentControlScheme => _currentControlScheme ?? defaultControlScheme;

        public InputActionMap currentActionMap
        {
            get => _currentActionMap;
            set
            {
                _currentActionMap?.Disable();
                _currentActionMap = value;
                _currentActionMap?.Enable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId, true);

        /// <summary>
        /// Any string is accepted and no devices are paired, whereas the Input System looks the
        /// scheme up in the asset and pairs matching devices.
        /// </summary>
        public void SwitchCurrentControlScheme(string controlScheme)
        {
            if (controlScheme == currentControlScheme) return;
            _currentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
        }

        private void OnEnable()
        {
            if (actions != null && !string.IsNullOrEmpty(defaultActionMap)) SwitchCurrentActionMap(defaultActionMap);
        }

        private void OnDisable() => _currentActionMap?.Disable();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public InputActionAsset actionsAsset;
        [NonSerialized] private List<GameObject> _hovered = new List<GameObject>();
        [NonSerialized] private Vector2? _pointer;

        private void OnEnable() => Subscribe(true);

        private void OnDisable() => Subscribe(false);

        private void Subscribe(bool on)
        {
            if (actionsAsset == null) return;
            foreach (var (name, handler) in new (string, Action<InputAction.CallbackContext>)[] { ("UI/Submit", Submit), ("UI/Navigate", Navigate), ("UI/Click", Click), ("UI/RightClick", RightClick) })
            {
                var action = actionsAsset.FindAction(name, true);
                if (on) action.performed += handler;
                else action.performed -= handler;
            }
        }

        private void Update()
        {
            if (_pointer != Mouse.current.position.ReadValue()) Hover();
        }

        private void Submit(InputAction.CallbackContext context)
        {
            var system = EventSystem.current;
            if (system != null) ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.submitHandler);
        }

        private void Navigate(InputAction.CallbackContext context)
        {
            var system = EventSystem.current;
            var selected = system == null || system.currentSelectedGameObject == null ? null : system.currentSelectedGameObject.GetComponent<Selectable>();
            if (selected == null) return;
            var move = context.ReadValue<Vector2>();
            var next = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                ? move.x > 0 ? selected.FindSelectableOnRight() : selected.FindSelectableOnLeft()
                : move.y > 0 ? selected.FindSelectableOnUp() : move.y < 0 ? selected.FindSelectableOnDown() : null;
            if (next != null) system.SetSelectedGameObject(next.gameObject);
        }

        private void Click(InputAction.CallbackContext context) => Press(PointerEventData.InputButton.Left);

        private void RightClick(InputAction.CallbackContext context) => Press(PointerEventData.InputButton.Right);

        private void Press(PointerEventData.InputButton button)
        {
            var system = EventSystem.current;
            if (system == null) return;
            Hover();
            var under = _hovered.FirstOrDefault();
            var data = new PointerEventData(system) { button = button };
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(under) != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
            // Pointer down and click are both sent in this one call, with no pointer up, whereas
            // Unity's module sends down on press and up and click on release.
            var press = ExecuteEvents.ExecuteHierarchy(under, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(under);
            if (press != null && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(under)) ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
        }

        private void Hover()
        {
            var system = EventSystem.current;
            _pointer = Mouse.current.position.ReadValue();
            var under = Under(_pointer.Value);
            var chain = new List<GameObject>();
            for (var t = under == null ? null : under.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            var data = new PointerEventData(system);
            foreach (var left in _hovered.Except(chain)) ExecuteEvents.Execute(left, data, ExecuteEvents.pointerExitHandler);
            foreach (var entered in chain.Except(_hovered)) ExecuteEvents.Execute(entered, data, ExecuteEvents.pointerEnterHandler);
            _hovered = chain;
        }

        private static GameObject Under(Vector2 position)
        {
            var corners = new Vector3[4];
            // The last active graphic in hierarchy order whose rectangle holds the point wins,
            // with no check of raycastTarget or canvas sort order, whereas Unity's graphic
            // raycaster sorts hits by canvas order and depth.
            var graphic = Drawn(GameObject.All.Where(g => g.transform.parent == null).ToList()).SelectMany(g => g.GetComponents<Graphic>())
                .LastOrDefault(g => g.isActiveAndEnabled && g.transform is RectTransform rect && Contains(rect, position, corners) && Raycastable(g.transform));
            if (graphic != null) return graphic.gameObject;
            var camera = Camera.main;
            var collider = camera == null ? null : Physics2D.Raycast(camera.ScreenToWorldPoint(position), Vector2.zero).collider;
            return collider == null ? null : collider.gameObject;
        }

        private static IEnumerable<GameObject> Drawn(IEnumerable<GameObject> objects) =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => Drawn(g.transform.children.Select(c => c.gameObject)).Prepend(g));

        private static bool Contains(RectTransform rect, Vector2 position, Vector3[] corners)
        {
            rect.GetWorldCorners(corners);
            return position.x >= Mathf.Min(corners[0].x, corners[2].x) && position.x <= Mathf.Max(corners[0].x, corners[2].x) &&
                   position.y >= Mathf.Min(corners[0].y, corners[2].y) && position.y <= Mathf.Max(corners[0].y, corners[2].y);
        }

        private static bool Raycastable(Transform transform)
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts) || t.GetComponents<GraphicRaycaster>().Any(r => !r.enabled)) return false;
            return true;
        }
    }
}
