// Stand-in for UnityEngine.Ray2D: an origin and a normalized direction.
namespace UnityEngine
{
    public struct Ray2D
    {
        Vector2 dir;

        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector2 origin { get; set; }
        public Vector2 direction { get => dir; set => dir = value.normalized; }
    }
}
