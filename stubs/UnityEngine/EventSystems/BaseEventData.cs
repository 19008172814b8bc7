// Stand-in for UnityEngine.EventSystems.BaseEventData: the data passed to UI event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem.currentSelectedGameObject; }
            set { m_EventSystem.SetSelectedGameObject(value); }
        }
    }
}
