// Stand-in for UnityEngine.ScriptableObject: data assets; Awake/OnEnable on creation, never updated.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        [NonSerialized] internal bool m_Enabled;

        public ScriptableObject() => EngineLoop.ScriptableObjects.Add(this);

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.Awaken();
            return instance;
        }

        internal void Awaken()
        {
            Messages.Call(this, Msg.Awake);
            if (IsDestroyed)
                return;
            m_Enabled = true;
            Messages.Call(this, Msg.OnEnable);
        }

        internal void Unload()
        {
            if (m_Enabled)
            {
                m_Enabled = false;
                Messages.Call(this, Msg.OnDisable);
            }
            Messages.Call(this, Msg.OnDestroy);
        }
    }
}
