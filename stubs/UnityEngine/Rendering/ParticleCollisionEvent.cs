// Stand-in for UnityEngine.ParticleCollisionEvent: a particle collision record (only named as a list element type).
namespace UnityEngine
{
    public struct ParticleCollisionEvent { }
}
