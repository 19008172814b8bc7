// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                RefreshState();
            }
        }

        public bool isActiveAndEnabled => m_Live;

        internal override bool EnabledFlag => m_Enabled;
    }
}
