// Stand-in for UnityEngine.UI.Selectable: interactable flag, Select(), the registry of enabled selectables and automatic navigation.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler
    {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Image m_Image;

        static Selectable()
        {
            EngineLoop.Resetting += s_Selectables.Clear;
        }

        /// <summary>The enabled selectables on active objects, in the order they were enabled.</summary>
        public static Selectable[] allSelectablesArray
        {
            get { return s_Selectables.ToArray(); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>The target graphic; defaults to the Image on the same object, as the editor sets it.</summary>
        public Image image
        {
            get { return m_Image != null ? m_Image : GetComponent<Image>(); }
            set { m_Image = value; }
        }

        public virtual bool IsInteractable()
        {
            // CanvasGroups are not consulted here; Unity's also needs every parent group to allow
            // interaction.
            return m_Interactable;
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting) return;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        /// <summary>The nearest interactable selectable in that world direction, scored as the engine's automatic navigation does.</summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            // Measures between transform centres; Unity starts from this rect's edge in that
            // direction and skips selectables whose navigation is None.
            Vector3 origin = transform.position;
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable other in s_Selectables)
            {
                if (other == this || other == null || !other.IsActive() || !other.IsInteractable()) continue;
                Vector3 position = other.transform.position;
                float x = position.x - origin.x, y = position.y - origin.y, z = position.z - origin.z;
                float dot = dir.x * x + dir.y * y + dir.z * z;
                if (dot <= 0f) continue;
                float score = dot / (x * x + y * y + z * z);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = FindSelectable(Direction(eventData.moveDir));
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        private static Vector3 Direction(MoveDirection moveDir)
        {
            switch (moveDir)
            {
                case MoveDirection.Left: return new Vector3(-1f, 0f, 0f);
                case MoveDirection.Right: return new Vector3(1f, 0f, 0f);
                case MoveDirection.Up: return new Vector3(0f, 1f, 0f);
                case MoveDirection.Down: return new Vector3(0f, -1f, 0f);
                default: return new Vector3(0f, 0f, 0f);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }
    }
}
