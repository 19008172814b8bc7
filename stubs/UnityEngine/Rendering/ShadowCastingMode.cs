// Stand-in for UnityEngine.Rendering.ShadowCastingMode: keeps the UnityEngine.Rendering namespace that src imports.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
