// Stand-in for UnityEngine.Events.UnityEventBase: the persistent (inspector-wired) calls, kept as target and method name.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [System.Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Stand-in extra: wires the event as the inspector would (serialized, so Instantiate copies it).
        /// The method may be private; it takes the event's argument or no parameter.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            if (m_PersistentCalls == null) m_PersistentCalls = new List<PersistentCall>();
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        protected void InvokePersistent(object[] arguments)
        {
            if (m_PersistentCalls == null) return;
            object argument = arguments.Length == 0 ? null : arguments[0];
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                (MethodInfo method, bool withArg) = Messages.FindReceiver(call.target.GetType(), call.methodName, argument);
                if (method == null || (withArg && arguments.Length == 0))
                {
                    Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target.GetType().Name);
                    continue;
                }
                try { method.Invoke(call.target, withArg ? arguments : null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [System.Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }
}
