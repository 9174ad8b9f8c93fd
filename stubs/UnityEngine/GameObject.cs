// Stand-in for UnityEngine.GameObject: name, active state, tag, components, Find by name and by path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> Components = new List<Component>();
        [NonSerialized] private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, and CompareTag simply compares the strings. Unity throws
        /// when assigning a tag that is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform && Components.Count > 0) Components[0] = component;
            else if (component is Transform) Components.Insert(0, component);
            else Components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var require in type.GetCustomAttributes<RequireComponent>(true))
            foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                if (required != null && GetComponent(required) == null) AddComponent(required);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var old = transform;
                var replacement = (Transform)Activator.CreateInstance(type, true);
                replacement.TakeOver(old);
                Attach(replacement);
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(component);
            Attach(component);
            if (activeInHierarchy) Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Walk(includeInactive).SelectMany(t => t.gameObject.Components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// A message that no component handles is silently ignored here. In Unity, SendMessage and
        /// BroadcastMessage default to requiring a receiver and log an error when none exists.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var component in Components.ToArray()) Engine.Call(component, methodName, value);
        }

        public void BroadcastMessage(string methodName, object parameter = null)
        {
            foreach (var t in transform.Walk(false).ToArray())
                t.gameObject.SendMessage(methodName, parameter);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var roots = All.Where(g => g.activeInHierarchy && g.name == parts[0] && (!name.StartsWith("/") || g.transform.parent == null));
                foreach (var root in roots.ToArray())
                {
                    var found = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
    }
}
