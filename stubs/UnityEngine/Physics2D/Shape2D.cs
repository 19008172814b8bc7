// Stand-in helper for Physics2D (no engine counterpart): every collider as a rounded axis-aligned box.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The points within radius of a box (center ± half): a box has radius 0, a circle half 0, a capsule both.
    /// </summary>
    internal struct Shape2D
    {
        public Vector2 center;
        public Vector2 half;
        public float radius;

        public Shape2D(Vector2 center, Vector2 half, float radius) { this.center = center; this.half = half; this.radius = radius; }

        public Bounds Bounds(float z) => new Bounds(new Vector3(center.x, center.y, z), new Vector3(2f * (half.x + radius), 2f * (half.y + radius), 0f));

        /// <summary>
        /// Distance between the surfaces (negative: depth of overlap) and the unit normal pointing from b to a,
        /// along which a leaves b by the shortest way.
        /// </summary>
        public static float Separation(Shape2D a, Shape2D b, out Vector2 normal)
        {
            Vector2 d = a.center - b.center;
            float r = a.radius + b.radius;
            float gx = Math.Abs(d.x) - a.half.x - b.half.x, gy = Math.Abs(d.y) - a.half.y - b.half.y;
            float sx = d.x >= 0f ? 1f : -1f, sy = d.y >= 0f ? 1f : -1f;
            if (gx > 0f && gy > 0f)
            {
                float dist = Mathf.Sqrt(gx * gx + gy * gy);
                normal = new Vector2(sx * gx / dist, sy * gy / dist);
                return dist - r;
            }
            if (gx > 0f || (gy <= 0f && gx > gy)) { normal = new Vector2(sx, 0f); return gx - r; }
            normal = new Vector2(0f, sy);
            return gy - r;
        }

        /// <summary>
        /// Sweeps a circle of castRadius (0 for a ray) from origin along the unit direction up to maxDistance.
        /// Starting inside gives distance 0 and the normal opposite the direction.
        /// </summary>
        public bool Cast(Vector2 origin, Vector2 dir, float maxDistance, float castRadius, out float distance, out Vector2 normal)
        {
            distance = 0f;
            if (Separation(new Shape2D(origin, Vector2.zero, castRadius), this, out normal) < 0f)
            {
                normal = -dir;
                return true;
            }
            if (dir == Vector2.zero) return false;

            float r = radius + castRadius, tMin = 0f, tMax = maxDistance;
            int axis = -1;
            if (!Slab(origin.x, dir.x, center.x - half.x - r, center.x + half.x + r, 0, ref tMin, ref tMax, ref axis)) return false;
            if (!Slab(origin.y, dir.y, center.y - half.y - r, center.y + half.y + r, 1, ref tMin, ref tMax, ref axis)) return false;
            distance = tMin;
            normal = axis == 0 ? new Vector2(-Mathf.Sign(dir.x), 0f) : axis == 1 ? new Vector2(0f, -Mathf.Sign(dir.y)) : -dir;

            Vector2 p = origin + dir * distance, q = p - center;
            if (r > 0f && Math.Abs(q.x) > half.x && Math.Abs(q.y) > half.y)
            {
                // In a rounded corner: hit the corner's circle instead.
                Vector2 k = center + new Vector2(Mathf.Sign(q.x) * half.x, Mathf.Sign(q.y) * half.y);
                Vector2 m = origin - k;
                float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - r * r, disc = b * b - c;
                if (disc < 0f || (c > 0f && b > 0f)) return false;
                distance = Math.Max(0f, -b - Mathf.Sqrt(disc));
                if (distance > maxDistance) return false;
                normal = (origin + dir * distance - k).normalized;
            }
            return true;
        }

        static bool Slab(float o, float d, float lo, float hi, int index, ref float tMin, ref float tMax, ref int axis)
        {
            if (Math.Abs(d) < 1e-12f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tMin) { tMin = t1; axis = index; }
            if (t2 < tMax) tMax = t2;
            return tMin <= tMax;
        }
    }
}
