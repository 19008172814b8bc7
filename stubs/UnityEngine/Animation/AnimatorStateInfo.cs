// Stand-in for UnityEngine.AnimatorStateInfo: identifies the current state by the hash of its full path.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int m_FullPath;

        internal AnimatorStateInfo(int fullPathHash)
        {
            m_FullPath = fullPathHash;
        }

        public int fullPathHash
        {
            get { return m_FullPath; }
        }
    }
}
