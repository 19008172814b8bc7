// Stand-in for UnityEngine.Transform: local position/rotation/scale under a parent, children in sibling order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        // World position = parent's position + parent's rotation * (parent's scale ∘ localPosition).
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Scales are multiplied axis by axis. Under a rotated parent with non-uniform scale, this
        /// differs from Unity's lossyScale, which is taken from the skewed world matrix.
        /// </summary>
        internal Vector3 lossyScale => m_Parent == null ? m_LocalScale : Scale(m_Parent.lossyScale, m_LocalScale);

        internal Transform Root => m_Parent == null ? this : m_Parent.Root;

        Vector3 TransformPoint(Vector3 local) => position + rotation * Scale(lossyScale, local);

        Vector3 InverseTransformPoint(Vector3 world)
            => Divide(Quaternion.Inverse(rotation) * (world - position), lossyScale);

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        static Vector3 Divide(Vector3 a, Vector3 b)
            => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        // Moves under a new parent (as its last child); activation follows the new parent.
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (parent == m_Parent)
                return;
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot parent " + name + " under itself or one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy, wasAsset = gameObject.IsAsset;
            AttachRaw(parent);
            if (worldPositionStays)
            {
                m_LocalRotation = m_Parent == null ? worldRotation : Quaternion.Inverse(m_Parent.rotation) * worldRotation;
                m_LocalScale = m_Parent == null ? worldScale : Divide(worldScale, m_Parent.lossyScale);
                position = worldPosition;
            }
            if (wasActive != gameObject.activeInHierarchy || wasAsset != gameObject.IsAsset)
                EngineLoop.RefreshHierarchy(gameObject);
        }

        internal void AttachRaw(Transform parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>
        /// A root object gives 0 here, whereas Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // Root objects are left in place in this stub, whereas Unity reorders them among the
            // scene's roots.
            if (m_Parent == null)
                return;
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Direct children in sibling order (a snapshot, so the loop body may reparent them).
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
