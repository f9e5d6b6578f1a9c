// Stand-in for the pointer handler interfaces of UnityEngine.EventSystems. Entry point for the
// host program acting as a person: a click on an object is OnPointerClick on its
// IPointerClickHandler components (Button, Toggle, InputField), which honour interactable as in
// Unity; hovering is OnPointerEnter/OnPointerExit on its IPointerEnterHandler/IPointerExitHandler
// components (EventTrigger and the project's own handlers).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
