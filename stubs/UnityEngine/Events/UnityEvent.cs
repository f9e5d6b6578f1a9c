// Stand-in for UnityEngine.Events.UnityEventBase, UnityEvent and UnityEvent<T0>: lists of
// listeners added from code, called in the order they were added. Those listeners are not
// serialized, so a copy made by Instantiate starts without them, as in Unity. A listener added
// or removed while the event runs takes part from the next Invoke on. The persistent calls that
// the inspector wires (an object's method by name, with an int argument if it takes one) are
// serialized with the event, so a copy calls the copy's objects; they run first and
// RemoveAllListeners keeps them, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>Not a Unity runtime API: what the inspector (the editor's UnityEventTools) does when
        /// it wires a method of target, by name, to this event.</summary>
        public void AddPersistentListener(Object target, string methodName) { m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName }); }
        public void AddPersistentListener(Object target, string methodName, int argument)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_IntArgument = argument, m_HasArgument = true });
        }

        internal void InvokePersistent()
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                object[] arguments = call.m_HasArgument ? new object[] { call.m_IntArgument } : new object[0];
                var method = call.m_Target ? call.m_Target.GetType().GetMethod(call.m_MethodName, call.m_HasArgument ? new[] { typeof(int) } : Type.EmptyTypes) : null;
                if (method != null) method.Invoke(call.m_Target, arguments);
            }
        }
    }

    [Serializable]
    class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public int m_IntArgument;
        public bool m_HasArgument;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent();
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}
