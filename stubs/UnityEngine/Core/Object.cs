// Stand-in for UnityEngine.Object: engine-object lifetime (destroyed == null), Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] string m_Name = "";
        [NonSerialized] internal bool IsDestroyed;
        [NonSerialized] internal bool IsQueuedForDestroy;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        public override string ToString() => IsDestroyed ? "null" : name + " (" + GetType().FullName + ")";

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => base.GetHashCode();

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.IsDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.IsDestroyed;
            bool yNull = ReferenceEquals(y, null) || y.IsDestroyed;
            if (xNull && yNull)
                return ReferenceEquals(x, null) || ReferenceEquals(y, null) || ReferenceEquals(x, y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        // Happens at the end of the current frame (called between frames: at the start of the next one).
        public static void Destroy(Object obj)
        {
            if (!obj || obj.IsQueuedForDestroy)
                return;
            obj.IsQueuedForDestroy = true;
            EngineLoop.DestroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go)
                return;
            // The root of the object's hierarchy is kept here, whereas Unity applies
            // DontDestroyOnLoad only to root objects and gives a warning when passed a child.
            go.transform.Root.gameObject.DontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.Instantiate(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are searched, so a GameObject type argument finds nothing here,
            // unlike Unity, which also returns active GameObjects.
            foreach (Component c in FindComponents())
                if (c is T t)
                    return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Component c in FindComponents())
                if (c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        // Components of active scene objects (not prefab assets), in creation order.
        static IEnumerable<Component> FindComponents()
        {
            List<Component> all = EngineLoop.Components;
            for (int i = 0; i < all.Count; i++)
            {
                Component c = all[i];
                if (!c.IsDestroyed && c.gameObject.activeInHierarchy && !c.gameObject.IsAsset)
                    yield return c;
            }
        }
    }
}
