// Stand-in for UnityEngine.Rigidbody2D: Physics2D.Simulate moves the object by velocity each fixed step.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each fixed step moves its object by velocity and spin and damps velocity by drag; unlike
    /// Unity, it applies no gravity, mass or forces.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        [NonSerialized] Vector2 linearVelocity;
        [NonSerialized] float spin;

        public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; }
        /// <summary>Degrees per second about z.</summary>
        public float angularVelocity { get => spin; set => spin = value; }
        public float drag { get; set; }
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public PhysicsMaterial2D sharedMaterial { get; set; }

        void OnEnable() => Physics2D.Register(this);
        void OnDisable() => Physics2D.Unregister(this);

        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Static) return;
            if (bodyType == RigidbodyType2D.Dynamic) linearVelocity *= 1f / (1f + dt * drag);
            if (spin != 0f) transform.rotation = Quaternion.Euler(0f, 0f, spin * dt) * transform.rotation;
            if (linearVelocity != Vector2.zero) transform.position += (Vector3)(linearVelocity * dt);
        }
    }
}
