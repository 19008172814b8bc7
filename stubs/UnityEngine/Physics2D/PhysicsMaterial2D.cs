// Stand-in for UnityEngine.PhysicsMaterial2D: an asset swapped on bodies; friction and bounce are not simulated.
namespace UnityEngine
{
    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }
}
