// Stand-in for UnityEngine.Collider2D: registers with Physics2D while enabled on an active object.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [NonSerialized] internal int id;

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Bounds bounds => WorldShape().Bounds(transform.position.z);

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        void OnEnable() => Physics2D.Register(this);
        void OnDisable() => Physics2D.Unregister(this);

        /// <summary>The shape in world space, given its size in world units (local size times the world scale).</summary>
        internal abstract Shape2D WorldShape(Vector2 center, Vector2 scale);

        internal Shape2D WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            Vector2 s = new Vector2(Math.Abs(scale.x), Math.Abs(scale.y));
            Vector3 local = offset * s;
            Vector2 center = transform.position + transform.rotation * local;
            Shape2D shape = WorldShape(center, s);
            // A rotated box is approximated by the box around it.
            Vector3 right = transform.rotation * Vector3.right;
            float cos = Math.Abs(right.x), sin = Math.Abs(right.y);
            if (sin > 1e-5f) shape.half = new Vector2(cos * shape.half.x + sin * shape.half.y, sin * shape.half.x + cos * shape.half.y);
            return shape;
        }
    }
}
