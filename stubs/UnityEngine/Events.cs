// Stand-in for UnityEngine.Events: UnityEvent and UnityAction; persistent listeners (a target object and a method name, set up by the host as a scene would) are serialised and copied by Instantiate, listeners added by code are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;

        internal void Invoke(object argument)
        {
            if (!target) return;
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
        }
    }

    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction> _listeners;

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public void AddPersistentListener(UnityAction call) =>
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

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
        [NonSerialized] private List<UnityAction<T0>> _listeners;

        public void AddListener(UnityAction<T0> call) => (_listeners ??= new List<UnityAction<T0>>()).Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners?.Remove(call);

        public void RemoveAllListeners() => _listeners?.Clear();

        public void Invoke(T0 arg0)
        {
            if (_listeners == null) return;
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}
