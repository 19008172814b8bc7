// Stand-in for UnityEngine.Events.UnityEvent<T0>: runtime listeners plus the persistent calls, with one argument.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [System.NonSerialized] private List<UnityAction<T0>> m_Calls;

        /// <summary>
        /// As in the parameterless event, this stub has no RemoveListener, unlike Unity.
        /// </summary>
        public void AddListener(UnityAction<T0> call)
        {
            if (m_Calls == null) m_Calls = new List<UnityAction<T0>>();
            m_Calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            if (m_Calls == null) return;
            foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0);
        }
    }
}
