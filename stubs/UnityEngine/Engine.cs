// Stand-in for the Unity player loop: messages called by reflection (Awake, OnEnable, OnDisable, Start, Update, LateUpdate, OnDestroy), coroutines, pending destroys; Engine.RunFrame() runs one frame; Engine.LoadScene(roots) activates a scene's root objects together, then wakes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        public static readonly List<string> Errors = new List<string>();
        public static event Action<string> Logged;
        public static bool QuitRequested { get; internal set; }

        private static readonly Queue<Action> Deferred = new Queue<Action>();

        internal static void Defer(Action callback) => Deferred.Enqueue(callback);

        public static void RunFrame()
        {
            Time.Advance();
            for (var count = Deferred.Count; count > 0; count--) Deferred.Dequeue()();
            var behaviours = LiveBehaviours();
            foreach (var behaviour in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && b.isActiveAndEnabled)) Call(behaviour, "Update");
            foreach (var behaviour in behaviours.OfType<MonoBehaviour>().Where(b => b && b.gameObject.activeInHierarchy))
            foreach (var coroutine in behaviour.coroutines.ToArray())
                coroutine.Step();
            foreach (var behaviour in behaviours.Where(b => b.started && b.isActiveAndEnabled)) Call(behaviour, "LateUpdate");
            foreach (var pending in PendingDestroys.Where(p => p.time <= Time.time).ToArray())
            {
                PendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (var i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        public static void Reset()
        {
            foreach (var go in GameObject.All.ToArray())
            {
                go.destroyed = true;
                foreach (var component in go.Components) component.destroyed = true;
            }
            GameObject.All.Clear();
            PendingDestroys.Clear();
            Deferred.Clear();
            Errors.Clear();
            QuitRequested = false;
            Time.Reset();
            AddressableAssets.Addressables.Reset();
            Resetting?.Invoke();
        }

        internal static event Action Resetting;

        internal static void Log(string message, bool error)
        {
            if (error) Errors.Add(message);
            Logged?.Invoke(message);
        }

        private static List<Behaviour> LiveBehaviours() =>
            GameObject.All.ToArray().SelectMany(g => g.Components).OfType<Behaviour>().ToList();

        internal static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour) || behaviour.awoken) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
            if (behaviour.enabled && behaviour.gameObject != null && behaviour.gameObject.activeInHierarchy) Call(behaviour, "OnEnable");
        }

        public static void LoadScene(params GameObject[] roots)
        {
            foreach (var root in roots) root.SetActiveSilently(true);
            foreach (var root in roots) ActivationChanged(root, true);
        }

        internal static void ActivationChanged(GameObject root, bool active)
        {
            foreach (var transform in Affected(root.transform).ToArray())
            {
                foreach (var behaviour in transform.gameObject.Components.OfType<Behaviour>().ToArray())
                {
                    if (active && !behaviour.awoken) Wake(behaviour);
                    else if (behaviour.enabled && behaviour.awoken)
                    {
                        Call(behaviour, active ? "OnEnable" : "OnDisable");
                        // Only enabled, woken behaviours reach this call. A disabled MonoBehaviour
                        // keeps its coroutines, which RunFrame merely skips while the object is
                        // inactive and resumes on reactivation. Unity stops the coroutines of
                        // every MonoBehaviour on a deactivated object, enabled or not.
                        if (!active && behaviour is MonoBehaviour mono) mono.StopAllCoroutines();
                    }
                }
            }
        }

        private static IEnumerable<Transform> Affected(Transform root) =>
            root.children.Where(c => c.gameObject.activeSelf).SelectMany(Affected).Prepend(root);

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is null) return;
            PendingDestroys.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed) return;
            switch (target)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    var wasActive = go.activeInHierarchy;
                    foreach (var component in go.Components.ToArray())
                    {
                        if (component is Behaviour b && b.awoken)
                        {
                            if (wasActive && b.enabled) Call(b, "OnDisable");
                            Call(b, "OnDestroy");
                        }
                        if (component is MonoBehaviour mono) mono.StopAllCoroutines();
                        component.destroyed = true;
                    }
                    go.transform.parent?.children.Remove(go.transform);
                    go.destroyed = true;
                    GameObject.All.Remove(go);
                    break;
                case Transform transform:
                    DestroyNow(transform.gameObject);
                    break;
                case Component component:
                    if (component is Behaviour behaviour && behaviour.awoken)
                    {
                        if (behaviour.isActiveAndEnabled) Call(behaviour, "OnDisable");
                        Call(behaviour, "OnDestroy");
                    }
                    if (component is MonoBehaviour m) m.StopAllCoroutines();
                    component.gameObject.Components.Remove(component);
                    component.destroyed = true;
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        internal static void Call(object target, string method, object argument = null)
        {
            var info = Find(target.GetType(), method);
            if (info == null) return;
            var parameters = info.GetParameters();
            if (parameters.Length > 1 || (parameters.Length == 1 && argument == null && parameters[0].ParameterType.IsValueType)) return;
            try
            {
                var result = info.Invoke(target, parameters.Length == 0 ? null : new[] { argument });
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mono) mono.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
            return Methods[(type, name)] = found;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unlike Unity's real wall-clock value, this is the sum of fixed frame steps, so it does
        /// not advance between RunFrame calls.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Every frame advances by exactly this amount, scaled by timeScale for deltaTime. Unity
        /// measures each frame's actual duration instead.
        /// </summary>
        public static float frameDuration { get; set; } = 1f / 60f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = frameDuration;
            deltaTime = frameDuration * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = unscaledTime = deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
        }
    }
}
