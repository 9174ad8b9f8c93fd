// Stand-in for UnityEngine's assets and scene components: ScriptableObject, TextAsset, Sprite, Camera, Canvas, CanvasGroup, renderers, colliders, Animator. Nothing is drawn; each keeps the state the code sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = type.Name;
            Engine.Call(instance, "Awake");
            Engine.Call(instance, "OnEnable");
            return instance;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
        /// <summary>
        /// Gives the UTF-8 encoding of the stored text, so for a binary file it differs from the
        /// raw bytes Unity returns.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// Treats the camera as orthographic and unrotated and ignores rect. With orthographicSize
        /// 5 on a 1080-pixel-high screen, one world unit is 108 pixels.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var origin = transform.position;
            var unit = Screen.height / (2 * orthographicSize);
            return new Vector3((position.x - origin.x) * unit + Screen.width / 2f, (position.y - origin.y) * unit + Screen.height / 2f, position.z - origin.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var origin = transform.position;
            var unit = Screen.height / (2 * orthographicSize);
            return new Vector3((position.x - Screen.width / 2f) / unit + origin.x, (position.y - Screen.height / 2f) / unit + origin.y, position.z + origin.z);
        }

        /// <summary>
        /// Ignores the camera's rect, which Unity applies.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
        public bool pixelPerfect;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, value);
        }

        public void SetPositions(Vector3[] positions) => m_Positions = positions.ToArray();
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal override bool OverlapPoint(Vector2 point)
        {
            var scale = transform.lossyScale;
            var center = (Vector2)transform.position + Vector2.Scale(offset, scale);
            var half = Vector2.Scale(size, scale) / 2;
            return Mathf.Abs(point.x - center.x) <= Mathf.Abs(half.x) && Mathf.Abs(point.y - center.y) <= Mathf.Abs(half.y);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Ignores direction and returns the last enabled collider whose shape covers origin. Only
        /// BoxCollider2D can be hit, since the base OverlapPoint always returns false.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => new RaycastHit2D
        {
            collider = Object.FindObjectsOfType<Collider2D>().LastOrDefault(c => c.enabled && c.OverlapPoint(origin))
        };
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly HashSet<int> _triggers = new HashSet<int>();
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var value) && value;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// Triggers and bools are only stored. No controller runs, so a trigger is never consumed
        /// and no state changes.
        /// </summary>
        public void SetTrigger(int id) => _triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _triggers.Remove(id);
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
