// Stand-in for Unity's UI (UnityEngine.UI), events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems): graphics keep what they are given, Button and Toggle answer pointer
// clicks, EventTrigger invokes its entries. There is no UI raycaster, so nothing is under the
// pointer. Only the members the scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public override string ToString() { return GetType().Name + " (" + ListenerCount + " listeners)"; }
        internal abstract int ListenerCount { get; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        internal override int ListenerCount { get { return listeners.Count; } }
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        internal override int ListenerCount { get { return listeners.Count; } }
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem; }
        internal EventSystem currentInputModule;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public sealed class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        /// <summary>No UI raycaster here: the pointer is never over a UI object.</summary>
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6 }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material materialValue;
        public Color color = Color.white;
        /// <summary>The default UI material unless one is set, as in Unity.</summary>
        public virtual Material material
        {
            get { return materialValue ?? (defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" })); }
            set { materialValue = value; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Unity's Selectable also becomes non-interactable inside a CanvasGroup whose interactable
        /// is off; this stub looks at no CanvasGroup.
        /// </summary>
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>Invokes onClick when the button is interactable and active.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is not read, so any click counts here, and Toggle below works the same
            // way; Unity's Button and Toggle react only to the left pointer button.
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool value = true;
        /// <summary>A new value invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>Sets the value without notifying, as a scene file's saved value does.</summary>
        public void SetIsOnWithoutNotify(bool v) { value = v; }
        /// <summary>Flips isOn when interactable and active.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) isOn = !isOn;
        }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Screen-space canvases: the rect's world position is its pixel position on screen; the
        /// result is in the rect's local space, around its pivot.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and the result is always true; Unity, given a camera, casts a ray
            // through it onto the rect's plane and returns false when the ray misses that plane.
            var l = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
    }
}
