// Stand-in for UnityEngine.ContactFilter2D: the filter of Physics2D.OverlapCircle (set as the inspector would).
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c) =>
            !c.isTrigger && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }
}
