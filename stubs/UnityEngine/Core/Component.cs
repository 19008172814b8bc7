// Stand-in for UnityEngine.Component: a part of a GameObject, with the lifecycle state the frame loop drives.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Live;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] MethodInfo[] m_Messages;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
                m_GameObject.name = value;
            else
                base.SetName(value);
        }

        internal MethodInfo[] MessageMethods => m_Messages ??= Messages.For(GetType());

        // Behaviours are live only while enabled; other components whenever their object is active.
        internal virtual bool EnabledFlag => true;

        // Called when the object stops being active in the hierarchy (MonoBehaviour stops its coroutines).
        internal virtual void OnHierarchyInactive() { }

        // Brings the component in line with its object's state: Awake once, then OnEnable/OnDisable on change.
        internal void RefreshState()
        {
            if (IsDestroyed || m_GameObject == null)
                return;
            bool active = m_GameObject.activeInHierarchy && !m_GameObject.IsAsset;
            if (!active)
            {
                OnHierarchyInactive();
            }
            else if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, Msg.Awake);
                if (IsDestroyed)
                    return;
                active = m_GameObject.activeInHierarchy && !m_GameObject.IsAsset;
            }
            SetLive(active && EnabledFlag);
        }

        // OnEnable or OnDisable when the component comes alive or stops being so.
        internal void SetLive(bool live)
        {
            if (live == m_Live)
                return;
            m_Live = live;
            Messages.Call(this, live ? Msg.OnEnable : Msg.OnDisable);
        }

        public bool CompareTag(string tag) => m_GameObject.tag == tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => m_GameObject.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options)
            => m_GameObject.SendMessage(methodName, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => m_GameObject.BroadcastMessage(methodName, parameter, options);

        public void BroadcastMessage(string methodName, SendMessageOptions options)
            => m_GameObject.BroadcastMessage(methodName, options);
    }
}
