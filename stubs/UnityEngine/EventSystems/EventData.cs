// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData: the data passed to
// the UI's event handlers. Nothing in the project reads it, so it carries no pointer state.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
