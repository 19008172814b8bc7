// Stand-in for UnityEngine.ContactFilter2D: the filter of Physics2D.OverlapCircle (set as the inspector would).
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c) =>
            (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }
}
