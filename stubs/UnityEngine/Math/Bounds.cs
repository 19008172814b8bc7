// Stand-in for UnityEngine.Bounds: an axis-aligned box (the type of Collider2D.bounds).
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 center { get; set; }
        internal Vector3 extents { get; set; }
        internal Vector3 size => extents * 2f;
        internal Vector3 min => center - extents;
        internal Vector3 max => center + extents;

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
        }
    }
}
