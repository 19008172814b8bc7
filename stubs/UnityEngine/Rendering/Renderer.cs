// Stand-in for UnityEngine.Renderer: enabled flag, sorting, and the shared or per-renderer material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Material m_Material;
        [System.NonSerialized] private bool m_OwnsMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_OwnsMaterial = false; }
        }

        /// <summary>Reading it first makes this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name; Unity names the instance with an " (Instance)"
                // suffix.
                if (!m_OwnsMaterial && m_Material != null) m_Material = new Material(m_Material);
                m_OwnsMaterial = true;
                return m_Material;
            }
            set { m_Material = value; m_OwnsMaterial = true; }
        }
    }
}
