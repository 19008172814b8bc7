// Stand-in for UnityEngine.Events.UnityEvent: runtime listeners plus the persistent calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        [System.NonSerialized] private List<UnityAction> m_Calls;

        /// <summary>
        /// Unity also has RemoveListener and RemoveAllListeners; this stub has neither.
        /// </summary>
        public void AddListener(UnityAction call)
        {
            if (m_Calls == null) m_Calls = new List<UnityAction>();
            m_Calls.Add(call);
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            if (m_Calls == null) return;
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }
}
