// Stand-in for UnityEngine.EventSystems.AxisEventData: the data passed to move handlers.
namespace UnityEngine.EventSystems
{
    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;

        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
