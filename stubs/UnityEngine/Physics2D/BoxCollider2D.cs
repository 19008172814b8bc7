// Stand-in for UnityEngine.BoxCollider2D: a box of the given size.
namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Shape2D WorldShape(Vector2 center, Vector2 scale) => new Shape2D(center, size * scale * 0.5f, 0f);
    }
}
