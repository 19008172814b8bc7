// Stand-in for UnityEngine.ParticleSystemRenderer: a Renderer (sorting order) for a particle system.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer { }
}
