// Stand-in for UnityEngine.Events: UnityEvent and UnityAction; persistent listeners (a target object, a method name and the event's argument or a static one: an object reference, int, float, string or bool, set up by the host as a scene would) are serialised and copied by Instantiate, listeners added by code are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode
    {
        EventDefined,
        Void,
        Object,
        Int,
        Float,
        String,
        Bool
    }

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;

        internal static PersistentCall For(Delegate call, PersistentListenerMode mode) =>
            new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name, mode = mode };

        internal static PersistentCall For<T>(UnityAction<T> call, T argument)
        {
            var persistent = For(call, PersistentListenerMode.Object);
            switch (argument)
            {
                case int value:
                    persistent.mode = PersistentListenerMode.Int;
                    persistent.intArgument = value;
                    break;
                case float value:
                    persistent.mode = PersistentListenerMode.Float;
                    persistent.floatArgument = value;
                    break;
                case string value:
                    persistent.mode = PersistentListenerMode.String;
                    persistent.stringArgument = value;
                    break;
                case bool value:
                    persistent.mode = PersistentListenerMode.Bool;
                    persistent.boolArgument = value;
                    break;
                default:
                    persistent.objectArgument = argument as Object;
                    break;
            }
            return persistent;
        }

        /// <summary>
        /// This stub has no call state, so every persistent call with a live target runs, while
        /// Unity skips calls whose state is Off.
        /// </summary>
        internal void Invoke(object argument)
        {
            if (!target) return;
            var type = mode switch
            {
                PersistentListenerMode.Object => objectArgument ? objectArgument.GetType() : null,
                PersistentListenerMode.Int => typeof(int),
                PersistentListenerMode.Float => typeof(float),
                PersistentListenerMode.String => typeof(string),
                PersistentListenerMode.Bool => typeof(bool),
                _ => argument?.GetType()
            };
            if (mode != PersistentListenerMode.EventDefined)
                argument = mode switch
                {
                    PersistentListenerMode.Object => objectArgument,
                    PersistentListenerMode.Int => intArgument,
                    PersistentListenerMode.Float => floatArgument,
                    PersistentListenerMode.String => stringArgument,
                    PersistentListenerMode.Bool => boolArgument,
                    _ => null
                };
            // If no instance method of that name takes the expected parameters, First throws
            // InvalidOperationException here, where Unity leaves such a call out and still invokes
            // the other listeners.
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName)
                .First(m => mode == PersistentListenerMode.Void
                    ? m.GetParameters().Length == 0
                    : m.GetParameters().Length == 1 && (type == null || m.GetParameters()[0].ParameterType.IsAssignableFrom(type)));
            method.Invoke(target, mode == PersistentListenerMode.Void ? null : new[] { argument });
        }
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction> _listeners;

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public void AddPersistentListener(UnityAction call) => m_PersistentCalls.Add(PersistentCall.For(call, PersistentListenerMode.Void));

        public void AddPersistentListener<T>(UnityAction<T> call, T argument) => m_PersistentCalls.Add(PersistentCall.For(call, argument));

        public void AddListener(UnityAction call) => (_listeners ??= new List<UnityAction>()).Add(call);

        public void RemoveListener(UnityAction call) => _listeners?.Remove(call);

        public void RemoveAllListeners() => _listeners?.Clear();

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(null);
            if (_listeners == null) return;
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction<T0>> _listeners;

        public void AddPersistentListener(UnityAction<T0> call) => m_PersistentCalls.Add(PersistentCall.For(call, PersistentListenerMode.EventDefined));

        public void AddListener(UnityAction<T0> call) => (_listeners ??= new List<UnityAction<T0>>()).Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners?.Remove(call);

        public void RemoveAllListeners() => _listeners?.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(arg0);
            if (_listeners == null) return;
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}
