/*
 * Turns a UI drag into a Y-axis rotation of a turntable: pointer down records the start point,
 * each drag frame recomputes the angle, and enabling resets it to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class TurntableController : MonoBehaviour
{
	[SerializeField] private RectTransform HandleRect;
	[SerializeField] private float speed = 1f;
	[SerializeField] private Transform turntable;

	private RectTransform rectTransform;
	private EventTrigger trigger;
	private float dragStartPoint;
	private float dragStartValue;
	private float value;

	private void Awake()
    {
		rectTransform = gameObject.GetComponent<RectTransform>();
		trigger = gameObject.AddComponent<EventTrigger>();

		EventTrigger.Entry entryDown = new EventTrigger.Entry();
		entryDown.eventID = EventTriggerType.PointerDown;
		entryDown.callback.AddListener((data) => { DragDelegate(true); });
		EventTrigger.Entry entryDrag = new EventTrigger.Entry();
		// Every drag frame updates the rotation.
		entryDrag.eventID = EventTriggerType.Drag;
		entryDrag.callback.AddListener((data) => { DragDelegate(false); });


		trigger.triggers.Add(entryDown);
		trigger.triggers.Add(entryDrag);
   }

	private void OnEnable()
    {
		// Resets the stored value and the rotation together so the next drag starts from zero.
		value = 0;
		turntable.localRotation = Quaternion.identity;
    }

	public void DragDelegate(bool _newDrag)
	{
		if( _newDrag)
        {
			dragStartPoint = Input.mousePosition.x/-Screen.width;//Must be divided by -width or the rotation is inversed on the turntable...
			dragStartValue = value;
        }
        else
        {
			// value is the drag in screen widths, leftward positive, added to the value held at
			// pointer down; with width 1000, dragging from x 200 to 700 gives -0.5, times speed in
			// degrees.
			value = Input.mousePosition.x / -Screen.width - dragStartPoint + dragStartValue;
			turntable.localRotation = Quaternion.Euler(new Vector3(0, value * speed, 0));
        } 

    }
}
