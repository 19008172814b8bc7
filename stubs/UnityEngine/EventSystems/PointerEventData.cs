// Stand-in for UnityEngine.EventSystems.PointerEventData: the data passed to pointer handlers.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
