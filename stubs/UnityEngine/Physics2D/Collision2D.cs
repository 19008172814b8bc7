// Stand-in for UnityEngine.Collision2D: what OnCollision*2D receives; gameObject is the other body's object.
namespace UnityEngine
{
    public class Collision2D
    {
        internal Collision2D(Collider2D collider)
        {
            this.collider = collider;
            rigidbody = collider.attachedRigidbody;
        }

        internal Collider2D collider { get; }
        internal Rigidbody2D rigidbody { get; }

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }
}
