// Stand-in for UnityEngine.GameObject: components, activation through the hierarchy, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> Components = new List<Component>();
        [NonSerialized] Transform m_Transform;
        [NonSerialized] bool m_ActiveSelf = true;
        [NonSerialized] internal bool IsAssetRoot;
        [NonSerialized] internal bool DontDestroy;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            Components.Add(m_Transform);
            EngineLoop.GameObjects.Add(this);
            EngineLoop.Components.Add(m_Transform);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept as the tag here, whereas Unity throws for a tag that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf)
                        return false;
                return true;
            }
        }

        // Prefab assets (EngineLoop.CreatePrefab) and everything under them get no lifecycle.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (t.gameObject.IsAssetRoot)
                        return true;
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || IsDestroyed)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy)
                EngineLoop.RefreshHierarchy(this);
        }

        internal void SetActiveRaw(bool value) => m_ActiveSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
                    ReplaceTransform();
                return m_Transform;
            }
            // Only the first type each RequireComponent names is added here; Unity also adds the
            // second and third types it can name.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            Component c = AddComponentRaw(type);
            c.RefreshState();
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            Components.Add(c);
            EngineLoop.Components.Add(c);
            return c;
        }

        void ReplaceTransform()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.localPosition = old.localPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.localScale = old.localScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
                child.m_Parent = rt;
            old.m_Children.Clear();
            old.IsDestroyed = true;
            m_Transform = rt;
            Components[0] = rt;
            int i = EngineLoop.Components.IndexOf(old);
            if (i >= 0)
                EngineLoop.Components[i] = rt;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
                if (c is T t)
                    return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in Components)
                if (c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        // The *InChildren / *InParent forms only look at active objects, as the engine does.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            foreach (GameObject g in ActiveSubtree())
            {
                T found = g.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy)
                foreach (GameObject g in ActiveSubtree())
                    foreach (Component c in g.Components)
                        if (c is T t)
                            found.Add(t);
            return found.ToArray();
        }

        // This object, then depth first in sibling order its descendants through active children.
        internal List<GameObject> ActiveSubtree()
        {
            var all = new List<GameObject>();
            AddActiveSubtree(all);
            return all;
        }

        void AddActiveSubtree(List<GameObject> all)
        {
            all.Add(this);
            foreach (Transform child in m_Transform.m_Children)
                if (child.gameObject.m_ActiveSelf)
                    child.gameObject.AddActiveSubtree(all);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Messages.Send(this, methodName, value, options, false);

        public void SendMessage(string methodName, SendMessageOptions options)
            => Messages.Send(this, methodName, null, options, false);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Messages.Send(this, methodName, parameter, options, true);

        public void BroadcastMessage(string methodName, SendMessageOptions options)
            => Messages.Send(this, methodName, null, options, true);
    }
}
