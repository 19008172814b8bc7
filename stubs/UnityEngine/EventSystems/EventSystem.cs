// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection, select/deselect events, and the input module tick.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private bool m_SelectionGuard;

        static EventSystem()
        {
            EngineLoop.Resetting += s_EventSystems.Clear;
        }

        /// <summary>The first enabled EventSystem; setting moves an enabled one to the front.</summary>
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                // An EventSystem that is not in the list is ignored silently here, whereas Unity
                // logs an error for it.
                if (index <= 0) return;
                s_EventSystems.RemoveAt(index);
                s_EventSystems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected != null ? m_CurrentSelected : null; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        /// <summary>Calls OnDeselect on the old selection and OnSelect on the new one, at once.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;

            m_SelectionGuard = true;
            try
            {
                BaseEventData eventData = new BaseEventData(this);
                Execute<IDeselectHandler>(m_CurrentSelected, handler => handler.OnDeselect(eventData));
                m_CurrentSelected = selected;
                Execute<ISelectHandler>(m_CurrentSelected, handler => handler.OnSelect(eventData));
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>Sends an event to the active and enabled components of target that implement T.</summary>
        internal static void Execute<T>(GameObject target, System.Action<T> call) where T : class
        {
            if (target == null || !target.activeInHierarchy) return;
            List<T> handlers = new List<T>();
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                if (behaviour.isActiveAndEnabled && behaviour is T handler) handlers.Add(handler);
            }
            foreach (T handler in handlers) call(handler);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Only the first BaseInputModule is processed, with no UpdateModule tick and no
            // activation switch. Unity's EventSystem ticks every module and chooses the active one
            // through ShouldActivateModule.
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.IsActive()) module.Process();
        }
    }
}
