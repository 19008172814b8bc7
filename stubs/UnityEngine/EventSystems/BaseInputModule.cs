// Stand-in for UnityEngine.EventSystems.BaseInputModule: the input module its EventSystem runs each frame.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public abstract void Process();
    }
}
