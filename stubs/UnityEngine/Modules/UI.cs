// Stand-in for UnityEngine's UI module (Canvas) and UnityEngine.EventSystems: plain components, no raycasting UI.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        protected virtual void OnEnable() { if (current == null) current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public abstract class BaseInputModule : MonoBehaviour { }

    public abstract class PointerInputModule : BaseInputModule
    {
        PointerEventData touchData;

        /// <summary>
        /// Unlike Unity, which takes pressed from a Began phase and released from Ended or
        /// Canceled, per finger, this keeps one record: pressed only on the first call, released
        /// never.
        /// </summary>
        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            pressed = touchData == null;
            released = false;
            if (touchData == null) touchData = new PointerEventData { position = input.position };
            touchData.delta = pressed ? Vector2.zero : input.position - touchData.position;
            touchData.position = input.position;
            return touchData;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Unlike Unity, this runs no raycast and sends no pointer events to any object.
        /// </summary>
        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            if (pressed)
            {
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.eligibleForClick = true;
            }
            if (released) pointerEvent.eligibleForClick = false;
        }
    }
}
