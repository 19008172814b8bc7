// Stand-in for UnityEngine.Canvas: the UI root with its camera, display and the factors its CanvasScaler sets.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera m_WorldCamera;
        [SerializeField] private int m_TargetDisplay;
        [System.NonSerialized] private float m_ScaleFactor = 1f;
        [System.NonSerialized] private float m_ReferencePixelsPerUnit = 100f;

        public Camera worldCamera
        {
            get { return m_WorldCamera; }
            set { m_WorldCamera = value; }
        }

        public int targetDisplay
        {
            get { return m_TargetDisplay; }
            set { m_TargetDisplay = value; }
        }

        /// <summary>
        /// The factors are only stored here and scale nothing, unlike Unity, where a screen-space
        /// canvas is scaled by scaleFactor.
        /// </summary>
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }
    }
}
