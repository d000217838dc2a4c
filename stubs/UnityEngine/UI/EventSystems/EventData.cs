// Stand-in for UnityEngine.EventSystems event data (BaseEventData, PointerEventData): plain values the host fills in.
namespace UnityEngine.EventSystems
{
    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public bool dragging { get; set; }
        // Unity reads it from the press raycast; here the host sets it (null = screen-space overlay canvas).
        public Camera pressEventCamera { get; set; }
    }
}
