// Stand-in for UnityEngine.Bounds: an axis-aligned box (the type of Collider2D.bounds).
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 center { get; set; }
        /// <summary>
        /// Public in Unity, which also offers size, min and max.
        /// </summary>
        internal Vector3 extents { get; set; }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = center, e = extents;
            return new Vector3(Mathf.Clamp(point.x, c.x - e.x, c.x + e.x), Mathf.Clamp(point.y, c.y - e.y, c.y + e.y), Mathf.Clamp(point.z, c.z - e.z, c.z + e.z));
        }
    }
}
