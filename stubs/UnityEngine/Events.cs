// Stand-in for the Unity engine: UnityEvent with runtime listeners and serialized persistent calls,
// and the editor's UnityEventTools that adds persistent calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A serialized call: a method of a target object by name, with no argument or one int.
    /// </summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string methodName;
        [SerializeField] internal bool hasIntArgument;
        [SerializeField] internal int intArgument;

        internal void Invoke()
        {
            if (!target)
                return;
            Type[] parameters = hasIntArgument ? new[] { typeof(int) } : Type.EmptyTypes;
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);
            if (method == null)
            {
                Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + methodName);
                return;
            }
            Engine.Call(method, target, hasIntArgument ? new object[] { intArgument } : null);
        }
    }

    /// <summary>
    /// Holds the persistent calls that Instantiate copies.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void CopyPersistentCalls(UnityEventBase source, Dictionary<Object, Object> map)
        {
            m_PersistentCalls = source.m_PersistentCalls.Select(call => new PersistentCall
            {
                target = call.target && map.TryGetValue(call.target, out Object copy) ? copy : call.target,
                methodName = call.methodName,
                hasIntArgument = call.hasIntArgument,
                intArgument = call.intArgument
            }).ToList();
        }

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }
    }

    /// <summary>
    /// Invoke runs the persistent calls, then the runtime listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            // Removes only the first matching entry, unlike Unity, which removes every runtime
            // listener with the same target and method.
            m_listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.Invoke();
            foreach (UnityAction listener in m_listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Adds serialized calls to an event, as the inspector does.
    /// </summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { target = Target(call), methodName = call.Method.Name });
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { target = Target(call), methodName = call.Method.Name, hasIntArgument = true, intArgument = argument });
        }

        private static Object Target(Delegate call)
        {
            if (call.Target is Object target)
                return target;
            throw new System.ArgumentException("A persistent listener must be a method of a UnityEngine.Object.");
        }
    }
}
