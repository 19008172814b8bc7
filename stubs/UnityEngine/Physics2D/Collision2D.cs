// Stand-in for UnityEngine.Collision2D: what OnCollision*2D receives; gameObject is the other body's object.
namespace UnityEngine
{
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            rigidbody = collider.attachedRigidbody;
            otherRigidbody = otherCollider.attachedRigidbody;
        }

        internal Collider2D collider { get; }
        internal Collider2D otherCollider { get; }
        internal Rigidbody2D rigidbody { get; }
        internal Rigidbody2D otherRigidbody { get; }

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }
}
