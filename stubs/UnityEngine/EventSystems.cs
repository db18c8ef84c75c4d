// Stand-in for the Unity engine: the UI event system (pointer raycasts as a PhysicsRaycaster on Camera.main, event data, handler interfaces).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem inEventSystem) { }
    }

    /// <summary>pressEventCamera is settable here: the host sets the camera the press went through.</summary>
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
        public PointerEventData(EventSystem inEventSystem) : base(inEventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
    }

    /// <summary>current is the first live enabled EventSystem; when the scene has none, one is made (as the editor adds
    /// one with the UI). RaycastAll casts from Camera.main through the pointer (along its forward when orthographic), as a
    /// PhysicsRaycaster on it would.</summary>
    public class EventSystem : Behaviour
    {
        const int kMaxHits = 64;
        static List<EventSystem> sSystems = new List<EventSystem>();

        static EventSystem() { Engine.sReset += () => sSystems.Clear(); }

        public EventSystem() { sSystems.Add(this); }

        public static EventSystem current
        {
            get
            {
                sSystems.RemoveAll(s => s == null);
                foreach (EventSystem s in sSystems)
                    if (s.isLive && s.enabled) return s;
                return new GameObject("EventSystem").AddComponent<EventSystem>();
            }
        }

        /// <summary>Every collider along the ray (triggers too), nearest first.</summary>
        public void RaycastAll(PointerEventData inData, List<RaycastResult> inResults)
        {
            inResults.Clear();
            Camera aCamera = Camera.main;
            if (aCamera == null) return;
            Vector3 aNear = aCamera.ScreenToWorldPoint(new Vector3(inData.position.x, inData.position.y, aCamera.nearClipPlane));
            Vector3 aDir = aCamera.orthographic ? aCamera.transform.forward : (aNear - aCamera.transform.position).normalized;
            var aHits = new RaycastHit[kMaxHits];
            int aCount = Physics.RaycastNonAlloc(aNear, aDir, aHits, aCamera.farClipPlane - aCamera.nearClipPlane, -1, QueryTriggerInteraction.Collide);
            for (int i = 0; i < aCount; i++)
                inResults.Add(new RaycastResult { gameObject = aHits[i].collider.gameObject, distance = aHits[i].distance });
            inResults.Sort((a, b) => a.distance.CompareTo(b.distance));
        }
    }
}
