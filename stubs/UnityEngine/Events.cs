// Stand-in for UnityEngine.Events: UnityEvent and UnityAction; persistent listeners (a target object, a method name and a static argument, set up by the host as a scene would) are serialised and copied by Instantiate, listeners added by code are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public int intArgument;
        public bool boolArgument;

        internal static PersistentCall For(Delegate call) => new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name };

        internal void Invoke(object argument, bool dynamic)
        {
            if (!target) return;
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName).OrderByDescending(m => m.GetParameters().Length).First();
            var parameters = method.GetParameters();
            if (parameters.Length == 1 && !dynamic) argument = parameters[0].ParameterType == typeof(bool) ? boolArgument : (object)intArgument;
            method.Invoke(target, parameters.Length == 0 ? null : new[] { argument });
        }
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction> _listeners;

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public void AddPersistentListener(UnityAction call) => m_PersistentCalls.Add(PersistentCall.For(call));

        public void AddIntPersistentListener(UnityAction<int> call, int argument)
        {
            var persistent = PersistentCall.For(call);
            persistent.intArgument = argument;
            m_PersistentCalls.Add(persistent);
        }

        public void AddBoolPersistentListener(UnityAction<bool> call, bool argument)
        {
            var persistent = PersistentCall.For(call);
            persistent.boolArgument = argument;
            m_PersistentCalls.Add(persistent);
        }

        public void AddListener(UnityAction call) => (_listeners ??= new List<UnityAction>()).Add(call);

        public void RemoveListener(UnityAction call) => _listeners?.Remove(call);

        public void RemoveAllListeners() => _listeners?.Clear();

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(null, false);
            if (_listeners == null) return;
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction<T0>> _listeners;

        public void AddPersistentListener(UnityAction<T0> call) => m_PersistentCalls.Add(PersistentCall.For(call));

        public void AddListener(UnityAction<T0> call) => (_listeners ??= new List<UnityAction<T0>>()).Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners?.Remove(call);

        public void RemoveAllListeners() => _listeners?.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(arg0, true);
            if (_listeners == null) return;
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}
