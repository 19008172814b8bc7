// Stand-in for UnityEngine.CircleCollider2D: a circle of the given radius.
using System;

namespace UnityEngine
{
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape(Vector2 center, Vector2 scale) => new Shape2D(center, Vector2.zero, radius * Math.Max(scale.x, scale.y));
    }
}
