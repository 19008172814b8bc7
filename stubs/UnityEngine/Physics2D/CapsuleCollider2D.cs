// Stand-in for UnityEngine.CapsuleCollider2D: a box of the given size with fully rounded ends.
using System;

namespace UnityEngine
{
    public sealed class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Shape2D WorldShape(Vector2 center, Vector2 scale)
        {
            Vector2 half = size * scale * 0.5f;
            float r = Math.Min(half.x, half.y);
            return new Shape2D(center, new Vector2(half.x - r, half.y - r), r);
        }
    }
}
