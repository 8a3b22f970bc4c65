/*
 * Turns pointer drags and clicks on this RectTransform into a 2D value. Awake adds an EventTrigger
 * whose Drag and PointerClick entries both call UpdateSliderDelegate. That method locates the
 * mouse inside the rect, pins the handle there and raises OnValueChanged with the point scaled
 * into minRange to maxRange.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class Slider2D : MonoBehaviour
{
	[Serializable]
	public class OnValueChangedEvent : UnityEvent<Vector2>
	{
	};

	[SerializeField]
	private RectTransform HandleRect;
	[SerializeField]
	private Vector2 minRange = Vector2.zero;
	[SerializeField]
	private Vector2 maxRange = Vector2.one;

	public OnValueChangedEvent OnValueChanged;

	private RectTransform rectTransform;

	private EventTrigger trigger;

	/// <summary>
	/// The property is write-only: setting it raises OnValueChanged and stores nothing.
	/// </summary>
	public Vector2 value { set { OnValueChanged.Invoke(value); } }

	private bool dragging = true;

	void Awake()
	{
		rectTransform = gameObject.GetComponent<RectTransform>();

		trigger = gameObject.AddComponent<EventTrigger>();

		EventTrigger.Entry eventDrag = new EventTrigger.Entry();
		eventDrag.eventID = EventTriggerType.Drag;
		eventDrag.callback.AddListener((data) => { UpdateSliderDelegate((PointerEventData)data); });
		trigger.triggers.Add(eventDrag);

		EventTrigger.Entry eventPointerClick = new EventTrigger.Entry();
		eventPointerClick.eventID = EventTriggerType.PointerClick;
		eventPointerClick.callback.AddListener((data) => { UpdateSliderDelegate((PointerEventData)data); });
		trigger.triggers.Add(eventPointerClick);
	}

	/// <summary>
	/// Method to get the new 2D percentage based on the given touch position
	/// </summary>		
	public void UpdateSliderDelegate(PointerEventData eventData)
	{
		Vector2 localPoint;

		// The position comes from Input.mousePosition, not from eventData.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out localPoint);

		// The normalized point is clamped to 0..1 on each axis, so the value never leaves the
		// range.
		Vector2 normalizedPoint = Rect.PointToNormalized(rectTransform.rect, localPoint);

		if (HandleRect != null)
		{
			HandleRect.anchorMax = normalizedPoint;
			HandleRect.anchorMin = normalizedPoint;
			// Equal anchors plus a zero offset put the handle's pivot exactly on the point.
			HandleRect.anchoredPosition = Vector2.zero;
		}

		// With minRange (0,0) and maxRange (10,20), a normalized point of (0.25,0.5) gives the
		// value (2.5,10).
		this.value = new Vector2(normalizedPoint.x * (maxRange.x - minRange.x) + minRange.x, normalizedPoint.y * (maxRange.y - minRange.y) + minRange.y);
	}
}
