// Stand-in for UnityEngine.EventSystems.BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
    public partial class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>Screen position of the pointer, in pixels from the bottom left.</summary>
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    /// <summary>A UI object hit by EventSystem.RaycastAll; topmost first.</summary>
    public partial struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }
}
