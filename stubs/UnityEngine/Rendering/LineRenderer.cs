// Stand-in for UnityEngine.LineRenderer: keeps its two (or more) positions.
namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        public void SetPosition(int index, Vector3 position)
        {
            // Grows for an out-of-range index; Unity rejects it.
            if (index >= m_Positions.Length) System.Array.Resize(ref m_Positions, index + 1);
            m_Positions[index] = position;
        }
    }
}
