// Stand-in for UnityEngine.ParticleSystem: only its presence is checked; no particles are simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component { }
}
