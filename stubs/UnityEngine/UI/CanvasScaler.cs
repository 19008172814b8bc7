// Stand-in for UnityEngine.UI.CanvasScaler: computes the canvas scale factor on enable and each frame, with overridable handlers.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0f;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;

        [System.NonSerialized] private Canvas m_Canvas;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            SetScaleFactor(1f);
            SetReferencePixelsPerUnit(100f);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            if (m_Canvas == null) return;
            // ConstantPhysicalSize falls to the constant-pixel branch here, and world-space or
            // nested canvases are not checked, unlike Unity, which handles each separately.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) HandleScaleWithScreenSize();
            else HandleConstantPixelSize();
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(m_ScaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            float width = Screen.width / m_ReferenceResolution.x, height = Screen.height / m_ReferenceResolution.y;
            float scaleFactor;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: scaleFactor = System.MathF.Min(width, height); break;
                case ScreenMatchMode.Shrink: scaleFactor = System.MathF.Max(width, height); break;
                default:
                    float logWidth = System.MathF.Log(width, 2f), logHeight = System.MathF.Log(height, 2f);
                    // Unlike Unity's Mathf.Lerp, this blend does not clamp the weight to 0..1.
                    scaleFactor = System.MathF.Pow(2f, logWidth + (logHeight - logWidth) * m_MatchWidthOrHeight);
                    break;
            }
            SetScaleFactor(scaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            if (m_Canvas != null) m_Canvas.scaleFactor = scaleFactor;
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }
}
