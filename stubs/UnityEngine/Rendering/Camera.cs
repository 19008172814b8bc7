// Stand-in for UnityEngine.Camera: Camera.main and an orthographic screen/world mapping over the whole screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] private float m_OrthographicSize = 5f;

        static Camera()
        {
            EngineLoop.Resetting += s_Enabled.Clear;
        }

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in s_Enabled)
                {
                    if (camera != null && camera.isActiveAndEnabled) return camera;
                }
                return null;
            }
        }

        /// <summary>Half the view height in world units.</summary>
        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        private float unitsPerPixel
        {
            get { return 2f * m_OrthographicSize / pixelHeight; }
        }

        /// <summary>z of the result is the camera's z plus the given distance.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x - pixelWidth * 0.5f) * unitsPerPixel,
                               center.y + (position.y - pixelHeight * 0.5f) * unitsPerPixel,
                               center.z + position.z);
        }

        /// <summary>z of the result is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3((position.x - center.x) / unitsPerPixel + pixelWidth * 0.5f,
                               (position.y - center.y) / unitsPerPixel + pixelHeight * 0.5f,
                               position.z - center.z);
        }

        private void OnEnable()
        {
            s_Enabled.Add(this);
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }
}
