// Stand-in for UnityEngine.UI's selectables: Selectable (interactable, navigation, finding neighbours), Button (click and submit invoke onClick), Toggle, Slider and Scrollbar that hold their value and raise onValueChanged when it changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Selectables judge interactability from their own flag and ancestor canvas groups, find
    /// neighbours by scoring other selectables along a direction, and Button, Toggle and Slider
    /// turn clicks, submits and value changes into their UnityEvents.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public Animator animator => GetComponent<Animator>();

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Every ancestor's canvas groups are checked; unlike Unity, the walk does not stop at
            // a group set to ignore parent groups.
            for (var t = transform; t != null; t = t.parent)
            foreach (var group in t.GetComponents<CanvasGroup>())
                if (group.enabled && !group.interactable) return false;
            return true;
        }

        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var from = Point(this, dir);
            Selectable best = null;
            var bestScore = 0f;
            foreach (var other in FindObjectsOfType<Selectable>())
            {
                if (other == this || !other.isActiveAndEnabled || !other.IsInteractable() || other.navigation.mode == Navigation.Mode.None) continue;
                var offset = Point(other, Vector2.zero) - from;
                var dot = Vector3.Dot(dir, offset);
                if (dot <= 0 || dot / offset.sqrMagnitude <= bestScore) continue;
                bestScore = dot / offset.sqrMagnitude;
                best = other;
            }
            return best;
        }

        public virtual Selectable FindSelectableOnUp() => Neighbour(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);

        public virtual Selectable FindSelectableOnDown() => Neighbour(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        public virtual Selectable FindSelectableOnLeft() => Neighbour(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);

        public virtual Selectable FindSelectableOnRight() => Neighbour(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        private Selectable Neighbour(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir) =>
            navigation.mode == Navigation.Mode.Explicit ? explicitTarget : (navigation.mode & axis) != 0 ? FindSelectable(dir) : null;

        private static Vector3 Point(Selectable selectable, Vector2 dir)
        {
            if (!(selectable.transform is RectTransform rect)) return selectable.transform.position;
            var r = rect.rect;
            var edge = dir == Vector2.zero ? dir : dir / Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y)) * 0.5f;
            return rect.TransformPoint(r.center + Vector2.Scale(r.size, edge));
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();

        private void Flip()
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public float minValue;
        public float maxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            input = Mathf.Clamp(input, minValue, maxValue);
            if (m_Value == input) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            // The value is only clamped and stored here, while Unity's Scrollbar also raises
            // onValueChanged when it changes.
            set => m_Value = Mathf.Clamp01(value);
        }
    }
}
